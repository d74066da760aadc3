namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// One choice of a tag field's dropdown: the code written into the field (for example "0x0C")
/// and the text shown for it.
/// </summary>
public class EnumOption
{
    public string Value { get; set; } = string.Empty;
    public string DisplayText { get; set; } = string.Empty;
}
