using System;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// Summary of a persisted SOI edition (without the compressed image).
/// </summary>
public sealed class SoiEditionSummary
{
    public int      Id            { get; init; }
    public string   Name          { get; init; } = string.Empty;
    public string   Edition       { get; init; } = string.Empty;
    public int      TpStart       { get; init; }
    public int      TpEnd         { get; init; }
    public int      Classification{ get; init; }
    public DateTime UpdatedAt     { get; init; }
}

/// <summary>
/// Summary of a persisted SOI loadset (without the crypto material).
/// </summary>
public sealed class SoiLoadsetSummary
{
    public int      Id        { get; init; }
    public string   Name      { get; init; } = string.Empty;
    public DateTime UpdatedAt { get; init; }
}
