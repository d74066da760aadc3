namespace ReceivedKeyProcessorApp.Domain.Models;

/// <summary>
/// One field of a MIDS-JTRS or TR tag template, stored as a JSON list in MIDSJTRSTagTemplate.
/// </summary>
public class MIDSJTRSTemplateField
{
    public string FieldName { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public bool IsEditable { get; set; }
    public bool IsHardcoded { get; set; }
    public string Placeholder { get; set; } = string.Empty;
    public int MaxLength { get; set; }
    public string[] SpecialValues { get; set; } = Array.Empty<string>();

    public string DisplayValue => Value;
}
