/*
 * Contract for an encryption entry carrying a Name and an integer Id.
 */
namespace ReceivedKeyProcessorApp.Core.Models
{
    public interface IEncryption
    {
        string Name { get; set; }
        int Id { get; set; }
    }
}
