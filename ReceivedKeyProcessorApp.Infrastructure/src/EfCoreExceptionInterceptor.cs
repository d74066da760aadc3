/*
 * Appends a plain-text trace of EF Core commands to a file: one entry before each non-query,
 * reader or scalar command runs, one after it returns, and a detailed entry when a command fails.
 * Each hook calls one of three private formatters and then returns the base interceptor's result
 * unchanged, so EF's execution and results are not altered. Each formatter builds one multi-line
 * entry and writes it with File.AppendAllText, which opens and closes the file on every call. A
 * write failure is passed to GlobalExceptionHandler rather than thrown into the EF command, and
 * failed commands are also recorded in the global log.
 */
using System;
using System.Data.Common;
using System.IO;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace ReceivedKeyProcessorApp
{
    /// <summary>
    /// Logs every command EF Core runs, with its text and parameter names, to
    /// ef_core_exceptions.log beside the executable. Despite the file name, this covers successful
    /// commands as well as failures.
    /// </summary>
    public class EfCoreExceptionInterceptor : DbCommandInterceptor
    {
        /// <summary>
        /// Resolved once per process from the application base directory; File.AppendAllText
        /// creates the file on the first write if it does not exist.
        /// </summary>
        private static readonly string _logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ef_core_exceptions.log");

        /// <summary>
        /// Returning the base result leaves EF's default in place, so the command still executes;
        /// LogCommand catches its own errors, so logging cannot stop the command.
        /// </summary>
        public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
        {
            LogCommand("NonQueryExecuting", command);
            return base.NonQueryExecuting(command, eventData, result);
        }

        public override int NonQueryExecuted(DbCommand command, CommandExecutedEventData eventData, int result)
        {
            // For a non-query the result is the affected row count, for example "Result: 3" after
            // an update that changed three rows.
            LogCommandResult("NonQueryExecuted", command, result);
            return base.NonQueryExecuted(command, eventData, result);
        }

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            LogCommand("ReaderExecuting", command);
            return base.ReaderExecuting(command, eventData, result);
        }

        public override DbDataReader ReaderExecuted(DbCommand command, CommandExecutedEventData eventData, DbDataReader result)
        {
            // Only the literal text DataReader is logged; the reader is returned untouched, so
            // none of its rows are consumed here and EF can still read them.
            LogCommandResult("ReaderExecuted", command, "DataReader");
            return base.ReaderExecuted(command, eventData, result);
        }

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            LogCommand("ScalarExecuting", command);
            return base.ScalarExecuting(command, eventData, result);
        }

        public override object? ScalarExecuted(DbCommand command, CommandExecutedEventData eventData, object? result)
        {
            // The scalar is formatted by interpolation; a null result leaves nothing after
            // "Result: ".
            LogCommandResult("ScalarExecuted", command, result);
            return base.ScalarExecuted(command, eventData, result);
        }

        public override void CommandFailed(DbCommand command, CommandErrorEventData eventData)
        {
            // The failure is logged first, then the call continues to the base interceptor.
            LogCommandError("CommandFailed", command, eventData.Exception);
            base.CommandFailed(command, eventData);
        }

        private void LogCommand(string operation, DbCommand command)
        {
            try
            {
                // Local time with millisecond precision, the same format GlobalExceptionHandler
                // uses, so entries in the two logs can be lined up.
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                var message = $"[{timestamp}] EF Core {operation}: {command.CommandText}{Environment.NewLine}";
                message += $"Parameters: {GetParameters(command)}{Environment.NewLine}";
                
                File.AppendAllText(_logFile, message);
            }
            catch (Exception ex)
            {
                // Any error here, such as the log file being held by another writer, goes to the
                // global log, so the EF command is never interrupted by logging.
                GlobalExceptionHandler.LogException("EF Core Logging Error for " + operation, ex);
            }
        }

        private void LogCommandResult(string operation, DbCommand command, object? result, Exception? exception = null)
        {
            try
            {
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                var message = $"[{timestamp}] EF Core {operation}: {command.CommandText}{Environment.NewLine}";
                message += $"Result: {result}{Environment.NewLine}";
                
                if (exception != null)
                {
                    message += $"Exception: {exception.Message}{Environment.NewLine}";
                }
                
                message += $"Parameters: {GetParameters(command)}{Environment.NewLine}";
                
                File.AppendAllText(_logFile, message);
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogException("EF Core Logging Error for " + operation, ex);
            }
        }

        private void LogCommandError(string operation, DbCommand command, Exception? exception)
        {
            try
            {
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                // The " - ERROR" marker and the trailing "---" separator set failure entries apart
                // from the before/after entries, which have no separator.
                var message = $"[{timestamp}] EF Core {operation} - ERROR: {command.CommandText}{Environment.NewLine}";
                message += $"Exception: {exception?.Message}{Environment.NewLine}";
                message += $"Exception Type: {exception?.GetType().Name}{Environment.NewLine}";
                
                if (exception?.StackTrace != null)
                {
                    message += $"Stack Trace: {exception.StackTrace}{Environment.NewLine}";
                }
                
                // Only the inner exception's message is written here; LogException below writes
                // the exception's full ToString text, which includes the inner chain.
                if (exception?.InnerException != null)
                {
                    message += $"Inner Exception: {exception.InnerException.Message}{Environment.NewLine}";
                }
                
                message += $"Parameters: {GetParameters(command)}{Environment.NewLine}";
                message += $"{Environment.NewLine}---{Environment.NewLine}";
                
                // If this append throws, the global call below is skipped and the catch records
                // the write failure instead.
                File.AppendAllText(_logFile, message);
                
                // Also log to global exception handler
                GlobalExceptionHandler.LogException("EF Core " + operation, exception!);
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.LogException("EF Core Logging Error for " + operation, ex);
            }
        }

        /// <summary>
        /// Only the parameter names are written; their values can include key material.
        /// </summary>
        private string GetParameters(DbCommand command)
        {
            // Returns "None" for a command without parameters, so every entry still ends with a
            // Parameters line.
            if (command.Parameters.Count == 0)
                return "None";
            
            var parameters = "";
            foreach (DbParameter param in command.Parameters)
            {
                // Produces text such as "@p0; @p1", with the trailing space trimmed below.
                parameters += $"{param.ParameterName}; ";
            }
            return parameters.TrimEnd();
        }
    }
}
