/*
 * Contract for a protocol entry with a Name, an Alias and an integer Id.
 */
namespace ReceivedKeyProcessorApp.Core.Models
{
    public interface IProtocol
    {
        string Name { get; set; }
        int Id { get; set; }
        string Alias { get; set; }
    }
}
