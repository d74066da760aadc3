using ReceivedKeyProcessorApp.Application.Contracts.Services;

namespace ReceivedKeyProcessorApp.Application.Services;

/// <summary>
/// Held as a singleton, so every page asks the same instance. A process-exit callback may release
/// the lock from another thread, hence the lock statement.
/// </summary>
public class HardwareLockService : IHardwareLockService
{
    private readonly object _sync = new();
    private string? _owner;

    public bool TryAcquireLock(string requestingPage)
    {
        lock (_sync)
        {
            if (_owner != null && _owner != requestingPage)
                return false;
            _owner = requestingPage;
            return true;
        }
    }

    public void ReleaseLock(string releasingPage)
    {
        lock (_sync)
        {
            if (_owner == releasingPage)
                _owner = null;
        }
    }

    public string? GetCurrentLockOwner()
    {
        lock (_sync)
            return _owner;
    }

    public bool IsLocked() => GetCurrentLockOwner() != null;
}
