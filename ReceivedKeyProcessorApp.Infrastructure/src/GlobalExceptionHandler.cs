/*
 * Keeps a process-wide append-only text log, global_exceptions.log beside the executable, for
 * exceptions and informational messages, and echoes each entry to the console. The static
 * constructor resolves the path and subscribes to the AppDomain unhandled-exception event and the
 * TaskScheduler unobserved-task event. That constructor runs on the first access to any member, so
 * these hooks are active only after something has logged a message or cleared the log. Each writer
 * catches its own failures and falls back to the console.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace ReceivedKeyProcessorApp
{
    public static class GlobalExceptionHandler
    {
        private static readonly string _logFile;

        static GlobalExceptionHandler()
        {
            _logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "global_exceptions.log");

            // Configure global exception handlers
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and need not be an Exception, so a placeholder
            // exception is logged when the cast yields null.
            var exception = e.ExceptionObject as Exception;
            LogException("UnhandledException", exception ?? new Exception("Unknown unhandled exception"));
        }

        private static void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            // Raised when a faulted task whose exception was never read is finalized; marking it
            // observed after logging tells the runtime the exception has been handled.
            LogException("UnobservedTaskException", e.Exception ?? new Exception("Unknown unobserved task exception"));
            e.SetObserved(); // Mark the exception as observed
        }

        public static void LogException(string source, Exception ex)
        {
            try
            {
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // When ex is null the message reads "Unknown exception" and the detail block below
                // is skipped.
                var message = $"[{timestamp}] {source}: {ex?.Message ?? "Unknown exception"}{Environment.NewLine}";
                
                if (ex != null)
                {
                    // ToString already includes the stack trace and inner exceptions; the labeled
                    // fields below repeat parts of it in a separate form.
                    message += $"Full Exception: {ex.ToString()}{Environment.NewLine}";
                    message += $"Source: {ex.Source}{Environment.NewLine}";
                    message += $"Stack Trace: {ex.StackTrace}{Environment.NewLine}";
                    
                    if (ex.InnerException != null)
                    {
                        message += $"Inner Exception: {ex.InnerException.Message}{Environment.NewLine}";
                        message += $"Inner Exception Stack: {ex.InnerException.StackTrace}{Environment.NewLine}";
                    }
                }
                
                message += $"{Environment.NewLine}---{Environment.NewLine}";
                
                File.AppendAllText(_logFile, message);
                
                // Also try to write to console if available
                Console.WriteLine($"GLOBAL EXCEPTION: {source} - {ex?.Message}");
            }
            catch (Exception logEx)
            {
                // If logging fails, at least try to write to console
                Console.WriteLine($"LOGGING ERROR: {logEx.Message}");
                Console.WriteLine($"ORIGINAL EXCEPTION: {source} - {ex?.Message}");
            }
        }

        public static void LogMessage(string message)
        {
            try
            {
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // Informational entries carry an INFO tag and no "---" separator, unlike exception
                // entries.
                var logMessage = $"[{timestamp}] INFO: {message}{Environment.NewLine}";
                
                File.AppendAllText(_logFile, logMessage);
                Console.WriteLine($"INFO: {message}");
            }
            catch (Exception ex)
            {
                // If logging fails, at least try to write to console
                Console.WriteLine($"LOG ERROR: {ex.Message} - Original message: {message}");
            }
        }
        
        public static void ClearLog()
        {
            try
            {
                // WriteAllText creates the file or truncates it, leaving only this header; the
                // header timestamp has second precision, while entries use milliseconds.
                File.WriteAllText(_logFile, $"=== LOG CLEARED AT {DateTime.Now:yyyy-MM-dd HH:mm:ss} ==={Environment.NewLine}{Environment.NewLine}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to clear log: {ex.Message}");
            }
        }
    }
}
