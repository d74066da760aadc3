namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// One location of a saved ECU configuration: a row of the JSON list in
/// EcuConfiguration.ConfigJson, not a table. ShortTitle, Edition and SegmentNumber name the key
/// when its stored selection no longer resolves.
/// </summary>
public class EcuConfigurationEntry
{
    public string Location { get; set; } = string.Empty;
    public int LocationNumber { get; set; }
    public string KeyType { get; set; } = string.Empty;
    public int? TemplateId { get; set; }
    public string TemplateName { get; set; } = string.Empty;
    public string? KeyJson { get; set; }
    public string? KekJson { get; set; }
    public string? WiiOverride { get; set; }
    public int? DecryptLocation { get; set; }
    public string? ShortTitle { get; set; }
    public string? Edition { get; set; }
    public int? SegmentNumber { get; set; }
}
