/*
 * Contract for a protocol, described by a name, a numeric Id and an alias.
 */
namespace ReceivedKeyProcessorApp.Core.Contracts;

public interface IProtocol
{
    string Name { get; set; }

    int Id { get; set; }

    string Alias { get; set; }
}
