namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// Status of comparison between two FDUs
/// </summary>
public enum ComparisonStatus
{
    Match,           // Both FDUs identical
    Difference,      // Both FDUs exist but different
    /// <summary>
    /// Added and Removed are named from File 2's point of view relative to File 1.
    /// </summary>
    Added,          // Only in File 2
    Removed         // Only in File 1
}
