using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// Input to SINCGARS hopset generation.
/// </summary>
public sealed class HopsetGenerationInput
{
    /// <summary>Active hop channels.</summary>
    public required IReadOnlyList<int> Channels { get; init; }

    /// <summary>Target hopset definition.</summary>
    public HopsetTargetDefinition Target { get; init; }

    /// <summary>10-bit SINCGARS net ID.</summary>
    public int NetId { get; init; }

    /// <summary>Optional optimized-window first channel (remainder of the band locked out); -1 when unoptimized.</summary>
    public int WindowFirst { get; init; } = -1;

    /// <summary>Optional optimized-window last channel; -1 when unoptimized.</summary>
    public int WindowLast { get; init; } = -1;

    /// <summary>Hopset resource name.</summary>
    public string ResourceName { get; init; } = "";
}
