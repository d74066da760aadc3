using System;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// Result of SINCGARS hopset generation: six common cell sets (L1-L6), L7, L8 and the
/// net set, with emission details.
/// </summary>
public sealed class HopsetGenerationResult
{
    /// <summary>
    /// The array length is fixed at six, and a null element means that common slot is not loaded.
    /// </summary>
    public byte[][] CommonSets { get; } = new byte[6][]; // six common cells (L1-L6); null = slot unused
    public byte[] L7 { get; set; }            // 64-byte cell set or null
    public byte[] L8 { get; set; }            // 64-byte cell set or null
    public byte[] NetSet { get; set; }        // net cell set

    // Emission details.
    public int ActiveCommonCount { get; set; }      // loaded common keys
    public bool L7Used { get; set; }                // position 7 used
    public bool L8Used { get; set; }                // position 8 used
    public int LockoutWordCount { get; set; }       // words in the lockout arrangement
    /// <summary>
    /// The default is an empty list, so readers can iterate without a null check unless a setter
    /// assigns null.
    /// </summary>
    public IReadOnlyList<SincgarsHopsetCodec.LockoutRun> Lockouts { get; set; } =
        Array.Empty<SincgarsHopsetCodec.LockoutRun>();
    public int UserBandCount { get; set; }          // USER sub-band sets
    public int BitmapRowCount { get; set; }         // bitmap rows emitted
}
