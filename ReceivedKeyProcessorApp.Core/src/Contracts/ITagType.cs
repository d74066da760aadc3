/*
 * Contract for a tag type that carries only a settable name.
 */
namespace ReceivedKeyProcessorApp.Core.Contracts;

public interface ITagType
{
    string Name { get; set; }
}
