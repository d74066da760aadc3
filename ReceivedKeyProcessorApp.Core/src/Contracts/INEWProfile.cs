/*
 * Contract for a profile with a name, a numeric Id and an alias.
 */
namespace ReceivedKeyProcessorApp.Core.Contracts;

public interface INEWProfile
{
    string Name { get; set; }

    int Id { get; set; }

    string Alias { get; set; }
}
