using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Models;
/// <summary>
/// Holds one key string with its numeric id for IRTXKey consumers.
/// </summary>
public class RTXKey : IRTXKey
{
    public string Key { get; set; }
    public int Id { get; set; }
}
