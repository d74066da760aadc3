/*
 * Tracks at most one external process at a time as the active COM port activity, held in a single
 * lock-guarded field. Start records the session, logs it, raises StateChanged and starts a
 * background watcher that waits for the process to exit. When the process exits, the watcher
 * clears the session only if it is still the current one, then runs its completion callback.
 * TrySignalDone sets the session's stop event and TryCancel kills its process tree. ShutdownAll
 * detaches the session, signals it, waits for the process, then kills it if needed and runs the
 * callback.
 */
namespace ReceivedKeyProcessorApp.Services
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using ReceivedKeyProcessorApp.Contracts.Services;

    public class CommsActivityService : ICommsActivityService
    {
        private const string LogFilePath = "RKPA_CommsActivity.log";
        /// <summary>
        /// The lock only guards reads and writes of _current; logging, events, Set, Kill and
        /// callbacks run outside it.
        /// </summary>
        private readonly object _lock = new();
        /// <summary>
        /// Null means no activity. A new Start overwrites this without stopping the previous
        /// session's process.
        /// </summary>
        private CommsActivitySession _current;

        /// <summary>Raised when a session starts or ends.</summary>
        public event EventHandler StateChanged;

        public bool IsActive
        {
            get
            {
                lock (_lock)
                {
                    return _current != null;
                }
            }
        }

        public string Description
        {
            get
            {
                lock (_lock)
                {
                    return _current?.Description;
                }
            }
        }

        public bool CanSignalDone
        {
            get
            {
                lock (_lock)
                {
                    return _current?.StopEvent != null;
                }
            }
        }

        public void Start(CommsActivitySession session)
        {
            // A null session or one without a process is silently ignored, so no event is raised.
            if (session?.Process == null)
            {
                return;
            }
            lock (_lock)
            {
                _current = session;
            }

            Log($"Activity started: {session.Description} (PID {SafeProcessId(session.Process)})");
            RaiseStateChanged();
            // Fire-and-forget, so Start returns without waiting for the process.
            _ = Task.Run(() => WatchAsync(session));
        }

        private async Task WatchAsync(CommsActivitySession session)
        {
            try
            {
                await session.Process.WaitForExitAsync().ConfigureAwait(false);
            }
            catch
            {
                // ignored - the process may already be gone
            }

            bool endedNow;
            lock (_lock)
            {
                // The reference check stops a stale watcher from clearing a newer session set by a
                // later Start. It also skips the callback when ShutdownAll has already taken the
                // session, because ShutdownAll invokes the callback itself.
                endedNow = ReferenceEquals(_current, session);
                if (endedNow)
                {
                    _current = null;
                }
            }

            if (endedNow)
            {
                Log($"Activity ended: {session.Description}");
                RaiseStateChanged();
                try
                {
                    session.CompletedCallback?.Invoke();
                }
                catch (Exception ex)
                {
                    Log($"Activity completion callback failed: {ex.Message}");
                }
            }
        }

        public bool TrySignalDone()
        {
            EventWaitHandle stopEvent;
            lock (_lock)
            {
                // Copy the handle under the lock and call Set outside it.
                stopEvent = _current?.StopEvent;
            }

            if (stopEvent == null)
            {
                return false;
            }

            try
            {
                stopEvent.Set();
                Log("Done signaled for the active COM port activity");
                return true;
            }
            catch (ObjectDisposedException)
            {
                // The handle may be disposed between the read and Set; this is reported as not
                // signaled rather than thrown.
                return false;
            }
        }

        public bool TryCancel()
        {
            Process process;
            lock (_lock)
            {
                process = _current?.Process;
            }

            if (process == null)
            {
                return false;
            }

            try
            {
                // An already exited process yields false. Kill(true) also ends the process's child
                // processes.
                if (!process.HasExited)
                {
                    process.Kill(true);
                    Log("Cancel: killed the active COM port activity process tree");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log($"Cancel failed: {ex.Message}");
            }

            return false;
        }

        public int? GetActiveProcessId()
        {
            Process process;
            lock (_lock)
            {
                process = _current?.Process;
                if (process == null)
                {
                    return default;
                }

                try
                {
                    // An exited but not yet cleared session also yields null, the same result as
                    // having no session at all.
                    return process.HasExited ? (int?)null : process.Id;
                }
                catch
                {
                    return default;
                }
            }
        }

        public void ShutdownAll()
        {
            CommsActivitySession session;
            lock (_lock)
            {
                session = _current;
                // Clearing the field first makes the watcher's reference check fail, so the
                // callback runs here only once.
                _current = null;
            }

            if (session == null)
            {
                return;
            }

            Log($"Application exit: ending activity '{session.Description}'");
            RaiseStateChanged();
            try
            {
                session.StopEvent?.Set();
            }
            catch
            {
                // ignored
            }

            try
            {
                // The process gets up to 4000 ms to exit after the stop signal before its tree is
                // killed.
                if (!session.Process.HasExited && !session.Process.WaitForExit(4000))
                {
                    try
                    {
                        session.Process.Kill(true);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // ignored
            }

            try
            {
                session.CompletedCallback?.Invoke();
            }
            catch
            {
                // ignored
            }
        }

        private void RaiseStateChanged()
        {
            try
            {
                // Handlers run on the caller's thread, which is a thread-pool thread when the
                // watcher raises the event.
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
                // ignored
            }
        }

        private static int? SafeProcessId(Process process)
        {
            try
            {
                return process.Id;
            }
            catch
            {
                return default;
            }
        }

        private static void Log(string message)
        {
            try
            {
                var logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}{Environment.NewLine}";
                // Each message is appended to a fixed file name in the user's temp directory,
                // opening the file on every call.
                File.AppendAllText(Path.Combine(Path.GetTempPath(), LogFilePath), logEntry);
            }
            catch
            {
                // Don't let logging failures affect the application.
            }
        }
    }
}
