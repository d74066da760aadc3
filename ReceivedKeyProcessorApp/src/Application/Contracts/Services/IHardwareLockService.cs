namespace ReceivedKeyProcessorApp.Application.Contracts.Services;

/// <summary>
/// Lets one page at a time own the fill device's COM port.
/// </summary>
public interface IHardwareLockService
{
    /// <summary>
    /// True when the lock was free or already held by <paramref name="requestingPage"/>.
    /// </summary>
    bool TryAcquireLock(string requestingPage);

    /// <summary>
    /// Frees the lock when <paramref name="releasingPage"/> holds it; otherwise does nothing.
    /// </summary>
    void ReleaseLock(string releasingPage);

    /// <summary>
    /// The page that holds the lock, or null when it is free.
    /// </summary>
    string? GetCurrentLockOwner();

    bool IsLocked();
}
