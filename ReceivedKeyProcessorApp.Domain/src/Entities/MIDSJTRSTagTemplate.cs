namespace ReceivedKeyProcessorApp.Domain.Entities;

/// <summary>
/// A MIDS-JTRS or TR tag template (TemplateKind "MIDS" or "TR"); its fields are JSON lists of
/// MIDSJTRSTemplateField. KeyContext configures the table.
/// </summary>
public class MIDSJTRSTagTemplate
{
    public int TemplateId { get; set; }
    public string TemplateName { get; set; } = string.Empty;
    public string TemplateKind { get; set; } = "MIDS";
    public string Description { get; set; } = string.Empty;
    public string ControlTagFieldsJson { get; set; } = string.Empty;
    public string ExtensionTagFieldsJson { get; set; } = string.Empty;
    public string LastUsedValuesJson { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public DateTime? LastUsedAt { get; set; }
}
