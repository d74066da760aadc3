/*
 * Contract for a key entry that pairs a Key string with a numeric Id.
 */
namespace ReceivedKeyProcessorApp.Core.Contracts;

public interface IL3HKey
{
    string Key { get; set; }
    int Id { get; set; }
}
