using ReceivedKeyProcessorApp.Core.Contracts;

namespace ReceivedKeyProcessorApp.Core.Models;

/// <summary>
/// Plain profile item used to fill selection lists through INEWProfile.
/// </summary>
public class NEWProfile : INEWProfile
{
    public string Name { get; set; }
    public int Id { get; set; }
    public string Alias { get; set; }
}
