using System.Diagnostics;
using System.Threading;

namespace ReceivedKeyProcessorApp.Contracts.Services;

/// <summary>
/// Description and cancellation details for a spawned comms utility.
/// </summary>
public class CommsActivitySession
{
    /// <summary>
    /// Never null; defaults to an empty string when not set.
    /// </summary>
    public string Description { get; init; } = "";
    public Process? Process { get; init; }
    public EventWaitHandle? StopEvent { get; init; }
    public Action? CompletedCallback { get; init; }
}
