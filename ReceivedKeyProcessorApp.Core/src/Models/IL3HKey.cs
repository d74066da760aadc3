/*
 * Contract for an IL3HKey entry: a string Key paired with an integer Id.
 */
namespace ReceivedKeyProcessorApp.Core.Models
{
    public interface IL3HKey
    {
        string Key { get; set; }
        int Id { get; set; }
    }
}
