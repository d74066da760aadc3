/*
 * Contract for an encryption choice, holding a display name and a numeric Id.
 */
namespace ReceivedKeyProcessorApp.Core.Contracts;

public interface IEncryption
{
    string Name { get; set; }

    int Id { get; set; }
}
