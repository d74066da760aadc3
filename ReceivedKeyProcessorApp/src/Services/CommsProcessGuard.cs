namespace ReceivedKeyProcessorApp.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Windows;

    /// <summary>
    /// Detects leftover EKMS2.exe / load.exe processes from a previous session that may still be
    /// holding the COM port.  They are identified by process name and by starting before the
    /// current process, so freshly launched work is never matched.
    /// </summary>
    public static class CommsProcessGuard
    {
        private static readonly string[] CommsProcessNames = { "EKMS2", "load" };

        /// <summary>
        /// Processes (EKMS2.exe / load.exe) that started before the current process and are still
        /// running - candidates left behind by a previous session.  load.exe is matched only when it
        /// was loaded from the application directory; a same-named executable from an unrelated
        /// application must never be touched.  The caller owns the returned processes and must
        /// dispose them.  <paramref name="excludeProcessId"/> skips one known child process.
        /// <paramref name="ownStartTimeOverride"/> is a test hook for the current process start time -
        /// Process.GetCurrentProcess().StartTime can throw in non-interactive sessions.
        /// </summary>
        public static List<Process> FindStaleCommsProcesses(int? excludeProcessId = null, DateTime? ownStartTimeOverride = null)
        {
            var stale = new List<Process>();
            var currentProcessId = Environment.ProcessId;
            DateTime ownStart;
            try
            {
                // The override wins even when the real start time is readable; without it, a
                // failure falls back to DateTime.MinValue, which makes the start-time check reject
                // every process.
                ownStart = ownStartTimeOverride ?? Process.GetCurrentProcess().StartTime;
            }
            catch
            {
                ownStart = ownStartTimeOverride ?? DateTime.MinValue;
            }

            // Every Process returned here is either added to the result or disposed on each path,
            // including when a property throws.
            foreach (var name in CommsProcessNames)
            {
                foreach (var process in Process.GetProcessesByName(name))
                {
                    try
                    {
                        // Skip (and dispose) the current process, the excluded child and exited processes.
                        if ((process.Id == currentProcessId) ||
                            ((excludeProcessId != null) && (process.Id == excludeProcessId.Value)) ||
                            process.HasExited)
                        {
                            process.Dispose();
                            continue;
                        }

                        // Only processes that started before us are leftovers of a previous session.
                        if (process.StartTime >= ownStart)
                        {
                            process.Dispose();
                            continue;
                        }

                        // load.exe is a generic name: only the copy in the application directory counts.
                        if ((name == "load") && !IsLoadExeFromAppDirectory(process))
                        {
                            process.Dispose();
                            continue;
                        }

                        stale.Add(process); // hand ownership to the caller
                    }
                    catch
                    {
                        try { process.Dispose(); } catch { }
                    }
                }
            }

            return stale;
        }

        private static bool IsLoadExeFromAppDirectory(Process process)
        {
            try
            {
                // Reading MainModule can throw for processes of another bitness or higher
                // privilege; those are treated as not ours.
                var moduleName = process.MainModule?.FileName;
                // This is a plain prefix test on the base directory path, so executables in
                // subfolders of the application directory also match.
                return !string.IsNullOrEmpty(moduleName) &&
                    moduleName.StartsWith(AppContext.BaseDirectory, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Offers the user to end leftover comms processes.
        /// Returns true when stale processes were found (and therefore the user was prompted).
        /// </summary>
        public static bool OfferCleanup(IReadOnlyList<Process> stale, string context)
        {
            // Null and empty lists return false without prompting, so callers can pass the finder
            // result straight in.
            if ((stale == null) || (stale.Count == 0))
            {
                return false;
            }

            var sb = new StringBuilder();
            sb.AppendLine($"{DescribeList(stale)} from a previous session appears to be running and may be holding the COM port ({context}):");
            foreach (var process in stale)
            {
                // Process properties are read again here; the process may have exited since it was
                // found, and only the start time is guarded.
                sb.AppendLine($"  {process.ProcessName}.exe (PID {process.Id}, started {SafeStartTime(process)})");
            }

            sb.AppendLine();
            sb.AppendLine("End it now?  This is recommended if the COM port seems stuck or the device is not available.");

            // Yes is the default button, so pressing Enter ends the listed processes.
            var choice = MessageBox.Show(sb.ToString(), "COM Port In Use", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);
            if (choice == MessageBoxResult.Yes)
            {
                foreach (var process in stale)
                {
                    try
                    {
                        if (!process.HasExited)
                        {
                            process.Kill(true);
                        }
                    }
                    catch
                    {
                        // Best effort - the caller reports failures through the normal COM port error paths.
                    }
                }
            }

            // Returns true whether the user chose Yes or No, because the result means only that a
            // prompt was shown.
            return true;
        }

        private static string DescribeList(IReadOnlyList<Process> stale)
        {
            // A sorted, case-insensitive set lists each name once, e.g. three processes give
            // "EKMS2.exe and load.exe".
            var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var process in stale)
            {
                names.Add(process.ProcessName + ".exe");
            }

            return string.Join(" and ", names);
        }

        private static string SafeStartTime(Process process)
        {
            try
            {
                return process.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch
            {
                return "unknown time";
            }
        }
    }
}
