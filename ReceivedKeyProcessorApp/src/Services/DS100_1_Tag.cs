using System.Text.Json;

namespace ReceivedKeyProcessorApp.Services;

#region DS100-1 TAG DATA

/// <summary>
/// A parsed DS100-1 TAG message with all fields from the format 1 and format 0 tables.
/// </summary>
public class DS100_1_Tag
{
    public int     Ownership                { get; set; }   // 0-3 (2 bit)
    public bool    FormatType               { get; set; }   // 0=Format 0, 1=Format 1
    public bool    TextPresent              { get; set; }
    /// <summary>
    /// Kept apart from TextPresent so a set bit can be reported through TextIndicatorBit119Error
    /// instead of being read as text.
    /// </summary>
    public bool    TextIndicatorBit119       { get; set; }   // bit 119 of word 2 (0 in conformant traffic)
    public int     Caveat                   { get; set; }   // 0-3 (2 bit)
    /// <summary>
    /// Stored as long because the full unsigned 32-bit range, up to 4294967295, does not fit in
    /// int.
    /// </summary>
    public long    RegisterNumber           { get; set; }   // 0-4294967295
    public int     SegmentNumber            { get; set; }   // 0-511 (9 bit)
    public int     Use                      { get; set; }   // 0-31 (5 bit)
    public int     Classification           { get; set; }   // CLASSIF_Classification (0=U, 1=C, 2=S, 3=TS)
    public int     UseExpansion             { get; set; }   // 0-127 (7 bit)
    public int     ClassificationExpansion  { get; set; }   // 0-7 (3 bit)
    public byte    Parity                   { get; set; }   // 0-3 (2 bit)
    public string  ShortTitle               { get; set; } = "";
    public string  Edition                  { get; set; } = "";

    // Error fields: field validity (ranges, forbidden values, permitted values)
    public bool FormatTypeError { get; set; }
    /// <summary>
    /// Each flag here marks one field whose decoded value is out of range or forbidden; the value
    /// itself is still kept in its property.
    /// </summary>
    public bool TextIndicatorBit119Error { get; set; }
    public bool UseExpansionError { get; set; }
    public bool ClassificationExpansionError { get; set; }
    public bool ParityError { get; set; }

    // Field-level validation errors from format 1 range checks
    public List<DS100_1_FieldError> FieldErrors { get; set; } = new();
}
#endregion
