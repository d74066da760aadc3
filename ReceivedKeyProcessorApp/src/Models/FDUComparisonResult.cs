namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// The outcome of comparing two files FDU by FDU: the pairs that are not a match.
/// </summary>
public class FDUComparisonResult
{
    public int FDUCount1 { get; set; }
    public int FDUCount2 { get; set; }

    /// <summary>Every pair whose status is not Match, in file order.</summary>
    public List<AlignedFDUPair> Differences { get; set; } = new();

    public bool AreIdentical => Differences.Count == 0;
}

/// <summary>
/// The FDUs at the same position of two files. FDU1 is null for an FDU only in File 2 (Added),
/// FDU2 for one only in File 1 (Removed).
/// </summary>
public class AlignedFDUPair
{
    /// <summary>1-based position in the files.</summary>
    public int Index { get; set; }
    public FDU? FDU1 { get; set; }
    public FDU? FDU2 { get; set; }
    public ComparisonStatus Status { get; set; }
}
