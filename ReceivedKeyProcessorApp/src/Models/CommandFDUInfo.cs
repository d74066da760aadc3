namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// A command FDU as CommandFDUParser decodes it: the command, the document that defines it, and
/// its fields.
/// </summary>
public class CommandFDUInfo
{
    public byte CommandType { get; set; }
    public string CommandName { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public string? CrcText { get; set; }
    public bool IsProgramSpecific { get; set; }
    public string RawPayloadHex { get; set; } = string.Empty;
    public string RawPayloadAscii { get; set; } = string.Empty;
    public List<CommandField> Fields { get; set; } = new();
    public List<string> Warnings { get; set; } = new();
}

/// <summary>
/// One decoded field; BytePositions are indexes into the FDU data.
/// </summary>
public class CommandField
{
    public CommandField(string label, string value)
    {
        Label = label;
        Value = value;
    }

    public string Label { get; set; }
    public string Value { get; set; }
    public List<int> BytePositions { get; } = new();
}
