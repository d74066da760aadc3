/*
 * Contract for a comms activity service that starts a CommsActivitySession, reports its state and
 * process id, signals done or cancels it, and raises StateChanged.
 */
namespace ReceivedKeyProcessorApp.Contracts.Services;

public interface ICommsActivityService
{
    event EventHandler StateChanged;
    bool IsActive { get; }
    string Description { get; }
    bool CanSignalDone { get; }

    void Start(CommsActivitySession session);

    bool TrySignalDone();

    bool TryCancel();

    int? GetActiveProcessId();

    void ShutdownAll();
}
