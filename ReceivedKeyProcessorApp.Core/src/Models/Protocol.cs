using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Models;
/// <summary>
/// Plain protocol item exposed through IProtocol.
/// </summary>
public class Protocol : IProtocol
{
    public string Name { get; set; }
    public int Id { get; set; }
    public string Alias { get; set; }
}
