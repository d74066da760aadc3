using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using log4net;
using log4net.Config;

using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Contracts.Views;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;
using ReceivedKeyProcessorApp.Views;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using System.Text;
using System.Runtime.ExceptionServices;

namespace ReceivedKeyProcessorApp;

// For more inforamtion about application lifecyle events see https://learn.microsoft.com/dotnet/framework/wpf/app-development/wpf-application-model
public partial class App : System.Windows.Application
{
    #region Fields

    /// <summary>
    /// This is null until OnStartup builds the host and again after OnExit disposes it. GetService
    /// dereferences it without a check, so it may only be called in between.
    /// </summary>
    private IHost? _host;

    #endregion

    #region Services

    /// <summary>
    /// Gets the service provider for dependency injection.
    /// </summary>
    /// <typeparam name="T">The type of service to retrieve.</typeparam>
    /// <returns>The requested service instance.</returns>
    public T? GetService<T>()
        where T : class
        => _host!.Services.GetService(typeof(T)) as T;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="App"/> class.
    /// </summary>
    public App()
    {
        // This sets the culture of the constructing UI thread, so parsing and formatting on it do
        // not follow the machine's regional settings.
        var culture = new System.Globalization.CultureInfo("en-US");
        System.Globalization.CultureInfo.CurrentCulture = culture;
        System.Globalization.CultureInfo.CurrentUICulture = culture;

        // Handlers are attached in the constructor, before Startup fires, so exceptions during
        // startup are also written to the temp log.
        SetupExceptionLogging();
    }

    #endregion

    #region Exception Handling

    /// <summary>
    /// Sets up global exception handling to catch and log unhandled exceptions.
    /// </summary>
    private void SetupExceptionLogging()
    {
        // Handle unhandled exceptions on the main AppDomain.
        AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
        {
            var exception = e.ExceptionObject as Exception;
            // ExceptionObject need not derive from Exception, so a placeholder is logged in that
            // case.
            LogException("AppDomain.UnhandledException", exception ?? new Exception("Unknown unhandled exception"), e.IsTerminating);
        };

        // Handle WPF dispatcher unhandled exceptions.
        DispatcherUnhandledException += (sender, e) =>
        {
            // This is logged as non-terminating because Handled is set below, which keeps the app
            // running.
            LogException("Dispatcher.UnhandledException", e.Exception, false);
            e.Handled = true; // Prevent the app from crashing.
        };

        // Log first-chance exceptions raised by the WPF assemblies.
        AppDomain.CurrentDomain.FirstChanceException += (sender, e) =>
        {
            // First-chance events fire for every throw, including exceptions that are later
            // caught. Only exceptions whose Source names a WPF assembly are logged, and a null
            // Source is skipped.
            if (e.Exception.Source?.Contains("WindowsBase") == true ||
                e.Exception.Source?.Contains("PresentationFramework") == true)
            {
                LogException("FirstChanceException", e.Exception, false);
            }
        };
    }

    /// <summary>
    /// Logs an exception to a debug file in the temp folder.
    /// </summary>
    /// <param name="context">The context in which the exception occurred.</param>
    /// <param name="exception">The exception that occurred.</param>
    /// <param name="isTerminating">Whether the exception is terminating the app.</param>
    private void LogException(string context, Exception exception, bool isTerminating)
    {
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        // The timestamp uses local time with milliseconds.
        var logMessage = $"[{timestamp}] {context}: {exception?.GetType().Name}: {exception?.Message}";

        // Write to temp file (always works, even in WPF).
        try
        {
            var tempLogPath = Path.Combine(Path.GetTempPath(), "ReceivedKeyProcessorApp_Debug.log");
            // Write failures are swallowed because this runs inside exception handlers, where a
            // second exception must not escape.
            File.AppendAllText(tempLogPath, $"{logMessage}{Environment.NewLine}{exception?.StackTrace}{Environment.NewLine}{Environment.NewLine}");
        }
        catch
        {
            // Ignore temp file errors.
        }
    }

    /// <summary>
    /// Configures log4net logging framework.
    /// </summary>
    private static void ConfigureLog4net()
    {
        // On any failure log4net stays unconfigured and its messages are dropped; the app keeps
        // running.
        try
        {
            var appBase = Path.Combine(Path.GetTempPath(), "ReceivedKeyProcessorApp");
            Directory.CreateDirectory(appBase);

            var logFile = Path.Combine(appBase, "AppLog.log");
            var configFile = Path.Combine(appBase, "log4net.config");

            // Log file path with doubled backslashes
            var logFilePath = logFile.Replace("\\", "\\\\");

            // Create log4net config file
            var sb = new StringBuilder();
            sb.AppendLine("<log4net>");
            sb.AppendLine("  <appender name=\"RollingFile\" type=\"log4net.Appender.RollingFileAppender\">");
            sb.AppendLine($"    <file value=\"{logFilePath}\"/>");
            sb.AppendLine("    <appendToFile value=\"true\"/>");
            sb.AppendLine("    <rollingStyle value=\"Size\"/>");
            sb.AppendLine("    <maxSizeRollBackups value=\"5\"/>");
            // Rolling at 10 MB with 5 backups keeps at most six files, about 60 MB in total.
            sb.AppendLine("    <maximumFileSize value=\"10MB\"/>");
            sb.AppendLine("    <staticLogFileName value=\"true\"/>");
            sb.AppendLine("    <layout type=\"log4net.Layout.PatternLayout\">");
            sb.AppendLine("      <conversionPattern value=\"%date{yyyy-MM-dd HH:mm:ss} [%level] %logger - %message%newline\"/>");
            sb.AppendLine("    </layout>");
            sb.AppendLine("  </appender>");
            sb.AppendLine("  <root>");
            sb.AppendLine("    <level value=\"DEBUG\"/>");
            sb.AppendLine("    <appender-ref ref=\"RollingFile\"/>");
            sb.AppendLine("  </root>");
            sb.AppendLine("</log4net>");

            // The config file is rewritten on every start, so hand edits last only until the next
            // launch. ConfigureAndWatch reloads edits made while the app runs.
            File.WriteAllText(configFile, sb.ToString());

            // Configure log4net
            XmlConfigurator.ConfigureAndWatch(new FileInfo(configFile));

            // Log startup
            var logger = LogManager.GetLogger("Startup");
            logger.Info("log4net configured successfully. Log file: " + logFile);
        }
        catch (Exception)
        {
            // Silently fail - logging setup shouldn't crash the app
        }
    }
    #endregion

    #region Application Lifecycle

    /// <summary>
    /// Handles application startup.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The startup event args.</param>
    private async void OnStartup(object sender, StartupEventArgs e)
    {
        // Configure log4net.
        ConfigureLog4net();

        GlobalExceptionHandler.ClearLog();
        GlobalExceptionHandler.LogMessage("=== APPLICATION STARTING ===");

        // Check for --third-party command-line argument
        if (e.Args.Length > 0)
        {
            // Only the first argument is checked. Both spellings are accepted, and all arguments
            // are still passed to the host builder otherwise.
            var arg = e.Args[0];
            if (arg == "--third-party" || arg == "/third-party")
            {
                PrintThirdPartyComponents();
                // Shutdown happens before the host is built, so OnExit finds _host null and skips
                // the service shutdown and host stop.
                Shutdown();
                return;
            }
        }

        // When no directory can be derived from the entry assembly location, the working directory
        // is used instead.
        var appLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()?.Location) ?? Directory.GetCurrentDirectory();
        // The host is built before the database check but started only after it, so hosted
        // services run against a database that has already been migrated.
        _host = Host.CreateDefaultBuilder(e.Args)
            .ConfigureAppConfiguration(c =>
            {
                // Configuration files are resolved from the executable's directory, not from the
                // working directory.
                c.SetBasePath(appLocation);
            })
            .ConfigureServices(ConfigureServices)
            .Build();

        try
        {
            // A database moved on the Database page is saved in the settings and opened from the
            // next start on, so KeyContext points at it before anything below opens the file.
            var savedDatabasePath = GetService<ISettingsService>()?.LoadSettings().DatabasePath;
            if (!string.IsNullOrEmpty(savedDatabasePath))
                KeyContext.CustomDatabasePath = savedDatabasePath;

            // This is built outside the container with a null argument and runs before
            // CheckForDatabase, so a pending deletion happens before the file is opened or
            // migrated. It is a separate instance from the singleton registered in
            // ConfigureServices.
            var dbManagement = new Services.DatabaseManagementService(null);
            if (dbManagement.ProcessPendingDatabaseDeletion())
            {
                GlobalExceptionHandler.LogMessage("Pending database deletion processed successfully");
            }
            CheckForDatabase();
            GlobalExceptionHandler.LogMessage("Database check completed successfully");
        }
        catch (Exception ex)
        {
            GlobalExceptionHandler.LogException("CheckForDatabase", ex);
            // The error is also written to the log4net file named in the message box below.
            log4net.LogManager.GetLogger("CheckForDatabase").Error("Database initialization failed", ex);

            var dbPath = Global.KeysDatabase;
            // The %TEMP% path shown matches the folder ConfigureLog4net writes to. After this box,
            // startup continues and the host is still started.
            MessageBox.Show(
                $"The application failed to initialize its database.\n\n" +
                $"Database path:\n  {dbPath}\n\n" +
                $"Error:\n  {ex.Message}\n\n" +
                $"Check the log file for details:\n  %TEMP%\\ReceivedKeyProcessorApp\\AppLog.log\n\n" +
                $"The application will continue but database features will not work.",
                "Database Initialization Failed",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }

        // This is async void, so an exception after the await is raised on the dispatcher and
        // reaches the DispatcherUnhandledException handler rather than a caller.
        await _host.StartAsync();
    }

    /// <summary>
    /// Handles application exit.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The exit event args.</param>
    private void OnExit(object sender, ExitEventArgs e)
    {
        GlobalExceptionHandler.LogMessage("=== APPLICATION EXITING ===");

        try
        {
            // Shut down all communication devices to release hardware.
            if (_host != null)
            {
                // Devices are released while the container is still alive, before StopAsync and
                // Dispose tear the services down.
                GetService<ICommsActivityService>()?.ShutdownAll();
            }

            // Ensure database is properly disposed
            GlobalExceptionHandler.LogMessage("Ensuring database is properly saved...");

            // If we have a host, gracefully stop it to trigger proper disposal
            if (_host != null)
            {
                // The wait is synchronous so the host and its singletons are disposed before the
                // Exit handler returns and the process ends.
                _host.StopAsync().GetAwaiter().GetResult();
                _host.Dispose();
                // Clearing the field makes later null checks skip the disposed host.
                _host = null;
            }

            GlobalExceptionHandler.LogMessage("Database save completed successfully");
        }
        catch (Exception ex)
        {
            GlobalExceptionHandler.LogException("OnExit", ex);
        }
        finally
        {
            GlobalExceptionHandler.LogMessage("=== APPLICATION EXIT COMPLETED ===");
        }
    }

    /// <summary>
    /// Handles dispatcher unhandled exceptions.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The exception event args.</param>
    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
    }

    #endregion

    #region Database Initialization

    /// <summary>
    /// Result of a database schema validation.
    /// </summary>
    private record SchemaValidationResult(bool IsValid, Dictionary<string, List<string>> MissingColumns, string DbPath);

    /// <summary>
    /// Validates that the database schema matches the expected schema.
    /// Compares the live SQLite schema (via PRAGMA table_info) against a list of required columns.
    /// </summary>
    /// <param name="db">The KeyContext instance to validate.</param>
    /// <returns>A SchemaValidationResult indicating whether the schema is valid.</returns>
    private static SchemaValidationResult ValidateDatabaseSchema(KeyContext db)
    {
        // Expected columns that must exist in each table (key = table name, value = required column names).
        var expectedColumns = new Dictionary<string, List<string>>
        {
            ["Segment"] = new List<string>
            {
                "ContentType", "SystemInfoBind", "Size",
                "EncryptorShortTitle", "EncryptorEdition", "EncryptorRegister", "EncryptorTextID",
                "SegmentName", "SegmentType", "SegmentHash",
            },
            ["ShortTitle"] = new List<string>
            {
                "NationalShortTitle", "MaterialType", "KeyId", "KeySetId",
            },
            ["Edition"] = new List<string>
            {
                "EditionName", "Classification", "KeyUse", "NATOOwnership", "ALC", "CaveatId",
            },
            ["MissionPlan"] = new List<string>
            {
                "MissionName", "Description", "EquipmentProfile",
            },
            ["WII"] = new List<string>
            {
                "Value", "Description",
            },
            ["MissionPlanGroup"] = new List<string>
            {
                "MissionPlanId", "BTEKShortTitle", "WKEKShortTitle",
                "KS0ShortTitle", "WKEKEdition", "WiiId", "WiiValues", "CvllValues",
            },
            ["Tier3Payload"] = new List<string>
            {
                "KeyId", "Version", "Timestamp", "Origin", "Destination",
            },
            ["KeySet"] = new List<string>
            {
                "EkmsUID", "LeUID", "KeySetName", "IssueDate", "TRITransactionNumber", "Tier2PayloadId",
            },
        };

        var missingColumns = new Dictionary<string, List<string>>();
        var dbConnection = db.Database.GetDbConnection();
        // The connection is opened only when it is closed, so one already opened by Migrate is
        // reused.
        if (dbConnection.State != System.Data.ConnectionState.Open)
            dbConnection.Open();

        foreach (var (tableName, requiredColumns) in expectedColumns)
        {
            using var cmd = dbConnection.CreateCommand();
            cmd.CommandText = "PRAGMA table_info(" + tableName + ")";
            var actualColumns = new List<string>();
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var colName = reader.GetString(1);
                    actualColumns.Add(colName);
                }
            }

            // The match ignores case, and extra columns in the live table are ignored; only absent
            // columns count.
            var missing = requiredColumns
                .Where(c => !actualColumns.Contains(c, StringComparer.OrdinalIgnoreCase))
                .ToList();
            if (missing.Count > 0)
                missingColumns[tableName] = missing;
        }

        // DbPath is read from Global.KeysDatabase, not from the connection being validated.
        var dbPath = Global.KeysDatabase;
        return new SchemaValidationResult(
            IsValid: missingColumns.Count == 0,
            MissingColumns: missingColumns,
            DbPath: dbPath);
    }

    /// <summary>
    /// Handles schema mismatch (outdated database) by prompting the user.
    /// </summary>
    /// <param name="validation">The schema validation result.</param>
    private static void HandleSchemaMismatch(SchemaValidationResult validation)
    {
        // This produces one indented line per table, e.g. "  WII: Value, Description".
        var missingSummary = string.Join("\n", validation.MissingColumns.Select(kv =>
            "  " + kv.Key + ": " + string.Join(", ", kv.Value)));

        var result = MessageBox.Show(
            $"The application database is from an older version and is missing required columns.\n\n" +
            $"Database location:\n  {validation.DbPath}\n\n" +
            $"Missing columns:\n{missingSummary}\n\n" +
            $"What would you like to do?",
            "Outdated Database Detected",
            MessageBoxButton.YesNoCancel,
            MessageBoxImage.Warning);

        if (result == MessageBoxResult.Yes)
        {
            // Option A: Reset migration history so all migrations re-run (additive ones apply cleanly)
            using var dbFix = new KeyContext();
            dbFix.Database.ExecuteSqlRaw("DELETE FROM __EFMigrationsHistory");
            // Any exception from this re-migration propagates to the caller's retry loop.
            dbFix.Database.Migrate();
        }
        else if (result == MessageBoxResult.No)
        {
            // Option B: Back up, delete and recreate
            var backupPath = validation.DbPath + ".old." + DateTime.Now.ToString("yyyyMMddHHmmss");
            // The backup name is the database path plus ".old." plus a 14-digit local
            // yyyyMMddHHmmss stamp. Two backups in the same second share a name, and overwrite
            // replaces the earlier one.
            Directory.CreateDirectory(Path.GetDirectoryName(backupPath)!);
            if (File.Exists(validation.DbPath))
                File.Copy(validation.DbPath, backupPath, overwrite: true);

            // The WAL and SHM files are removed with the main file so the recreated database does
            // not start beside journal files left from the old one.
            File.Delete(validation.DbPath);
            var walPath = validation.DbPath + "-wal";
            var shmPath = validation.DbPath + "-shm";
            if (File.Exists(walPath)) File.Delete(walPath);
            if (File.Exists(shmPath)) File.Delete(shmPath);

            KeyContext.CustomDatabasePath = string.Empty;
            using var dbRecreate = new KeyContext();
            dbRecreate.Database.Migrate();
        }
        else
        {
            // Cancel aborts startup of the database. OnStartup catches this, shows the failure
            // box, and still starts the host.
            throw new InvalidOperationException(
                $"Database schema is outdated and requires an update. " +
                $"Database: {validation.DbPath}. Please restart the application and choose to fix or recreate the database.");
        }
    }

    /// <summary>
    /// Checks for database existence and applies migrations.
    /// </summary>
    private static void CheckForDatabase()
    {
        // Clear pooled connections before opening to ensure clean connection state
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

        // Ensure database directory exists
        var dbDir = Path.GetDirectoryName(Global.KeysDatabase);
        // The directory is created only when the database path has a directory part.
        if (!string.IsNullOrEmpty(dbDir) && !Directory.Exists(dbDir))
        {
            Directory.CreateDirectory(dbDir);
        }

        // For WAL mode databases, checkpoint and clean up orphaned files so SQLite can create a fresh database.
        // This handles the case where a previous process was so busy the database didn't have time to create yet
        // (the next process sees database file + SHM/WAL files but can't read the actual database).
        try
        {
            var walPath = Global.KeysDatabase + "-wal";
            var shmPath = Global.KeysDatabase + "-shm";

            // If WAL file exists, attempt to checkpoint it first
            if (System.IO.File.Exists(walPath))
            {
                try
                {
                    using (var context = new KeyContext())
                    {
                        // A TRUNCATE checkpoint copies the WAL into the main file and truncates
                        // the WAL to zero bytes. A failure here does not stop the cleanup below.
                        context.Database.ExecuteSqlRaw("PRAGMA wal_checkpoint(TRUNCATE)");
                    }
                }
                catch
                {
                    // If checkpoint fails, database might be orphaned - continue to cleanup
                }
            }

            // Clean up orphaned database files if the database file doesn't exist or is inaccessible
            if ((System.IO.File.Exists(walPath) || System.IO.File.Exists(shmPath)) &&
                !System.IO.File.Exists(Global.KeysDatabase))
            {
                // Database file missing but WAL/SHM exist - these are orphaned from a crashed process
                if (System.IO.File.Exists(walPath))
                    System.IO.File.Delete(walPath);
                // Orphaned files are removed only when the main database file is absent, so
                // journals that belong to an existing database are kept.
                if (System.IO.File.Exists(shmPath))
                    System.IO.File.Delete(shmPath);
            }
        }
        catch
        {
            // If cleanup fails, continue - SQLite will handle it during migrations
        }

        // Check whether the database file exists before attempting migration.
        var preMigrateFileExists = System.IO.File.Exists(Global.KeysDatabase);

        // Retry migration with increasing delay for transient lock issues.
        for (var attempt = 0; attempt < 3; attempt++)
        {
            // A new context is created for each attempt, so a failed attempt's connection is
            // disposed before the pool is cleared in the finally block.
            using var migrationContext = new KeyContext();

            try
            {
                migrationContext.Database.Migrate();

                var validation = ValidateDatabaseSchema(migrationContext);
                // Exceptions thrown by HandleSchemaMismatch, including the one raised on Cancel,
                // pass through the same catch filters as Migrate. A lock error there is retried,
                // and any other error propagates.
                if (!validation.IsValid)
                    HandleSchemaMismatch(validation);

                // Each seeder is isolated, so one failure neither blocks the others nor counts as
                // a failed migration. Seeding runs only after the schema has been validated or
                // repaired.
                try { MidsJtrsTemplateCatalog.SeedMissingTemplates(migrationContext); } catch (Exception) { }
                try { Services.DatabaseSeedService.EnsureAnPrc161Templates(); } catch (Exception) { }

                // Seed TR tag templates
                try { TrTagTemplateCatalog.SeedMissingTemplates(migrationContext); } catch (Exception) { }
                try { Services.DatabaseSeedService.EnsureDefaultWIIs(); } catch (Exception) { }

                return; // Success.
            }
            catch (Microsoft.Data.Sqlite.SqliteException ex) when (ex.SqliteErrorCode == 1) // SQLITE_ERROR "no such table"
            {
                // SQLITE_ERROR (code 1) is not retried. It leaves the loop and falls through to
                // the recovery path below, which rewrites the migration history and recreates the
                // file only when it holds no user data.
                break;
            }
            catch (Microsoft.Data.Sqlite.SqliteException ex) when (ex.SqliteErrorCode == 5 || ex.SqliteErrorCode == 6) // SQLITE_BUSY or SQLITE_LOCKED.
            {
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                if (attempt < 2)
                {
                    // The delay grows with each attempt: 300 ms after the first failure and 600 ms
                    // after the second. The third busy or locked failure rethrows, so at most 900
                    // ms is spent waiting.
                    Thread.Sleep(300 * (attempt + 1));
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex) when (ex.Message.Contains("being used by another process") || ex.Message.Contains("database is locked"))
            {
                // This matches by message text, so it catches lock errors raised as IO or other
                // non-Sqlite exceptions, such as a file held open by another process. It uses the
                // same backoff as the branch above.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                if (attempt < 2)
                {
                    Thread.Sleep(300 * (attempt + 1));
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                // Any other exception means the database is in a bad state - propagate it.
                throw;
            }
            finally
            {
                // Critical: Clear connection pool after each attempt to release file locks.
                // This prevents subsequent migration attempts from being blocked by
                // connections still held in the pool.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            }
        }

        // If we get here, the database exists but has no schema.
        Thread.Sleep(200); // Give file system time to settle.

        // This path is reached only after the loop breaks on SQLITE_ERROR, because every other
        // outcome returns or throws.
        using (var retryContext = new KeyContext())
        {
            try
            {
                // The history is wiped and migrations re-run only when EF reports pending
                // migrations. With none pending, or on any exception, control falls through to the
                // emptiness check.
                var pendingList = retryContext.Database.GetPendingMigrations().ToList();
                if (pendingList.Any())
                {
                    // Emptying __EFMigrationsHistory makes the next Migrate re-run every migration
                    // against the tables that already exist.
                    retryContext.Database.ExecuteSqlRaw("DELETE FROM __EFMigrationsHistory");
                    retryContext.Database.Migrate();

                    var validation = ValidateDatabaseSchema(retryContext);
                    if (!validation.IsValid)
                        HandleSchemaMismatch(validation);
                    return; // Success.
                }
            }
            catch (Exception) { }
            finally
            {
                // Critical: Clear connection pool to release file lock before file operations.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            }
        }

        // Give file system time to settle after closing connection.
        Thread.Sleep(200);

        // Check for user data before deciding to recreate.
        if (preMigrateFileExists)
        {
            using var checkContext = new KeyContext();
            // IsDatabaseEmpty returns false when any count fails, so an unreadable database is
            // treated as holding user data. It is never deleted here and ends at the exception
            // below.
            var hasUserData = !IsDatabaseEmpty(checkContext);
            if (!hasUserData)
            {
                // No user data - safe to recreate.
                File.Delete(Global.KeysDatabase);

                // Also delete WAL and SHM files
                var walPath = Global.KeysDatabase + "-wal";
                var shmPath = Global.KeysDatabase + "-shm";
                // The WAL and SHM files are deleted with the main file so the fresh database below
                // is not paired with leftover journals.
                if (File.Exists(walPath))
                    File.Delete(walPath);
                if (File.Exists(shmPath))
                    File.Delete(shmPath);

                // Reset custom database path so it uses the default location
                KeyContext.CustomDatabasePath = string.Empty;

                // Now use Migrate to properly create the database with all tables.
                using var finalContext = new KeyContext();
                // Migrate creates the file and applies every migration from the start.
                finalContext.Database.Migrate();

                return; // Success.
            }
        }

        // Database exists with user data but couldn't be migrated.
        // This should NOT happen in normal operation - it means something went wrong with the migration.
        // Throw an exception to alert the developer/admin rather than silently deleting user data.
        throw new InvalidOperationException(
            "Database schema migration failed and the database contains user data. " +
            "Please backup your database and contact support, or delete the database file to start fresh.");
    }

    /// <summary>
    /// Checks if the database has no user data (empty tables).
    /// </summary>
    /// <param name="db">The KeyContext instance to verify.</param>
    /// <returns>True if the database is empty, false otherwise.</returns>
    private static bool IsDatabaseEmpty(KeyContext db)
    {
        try
        {
            // One count query runs per set, and evaluation stops at the first non-empty one. Any
            // query failure returns false, meaning the database is treated as holding data.
            return db.Keys.Count() == 0 &&
                   db.ShortTitles.Count() == 0 &&
                   db.Editions.Count() == 0 &&
                   db.Segments.Count() == 0 &&
                   db.Tier3Payloads.Count() == 0 &&
                   db.MissionPlans.Count() == 0 &&
                   db.MissionPlanGroups.Count() == 0 &&
                   db.KMIDs.Count() == 0 &&
                   db.BenignFillMessages.Count() == 0 &&
                   db.KeySets.Count() == 0 &&
                   db.EditionCaveats.Count() == 0 &&
                   db.KMIDCaveats.Count() == 0 &&
                   db.MIDSJTRS.Count() == 0 &&
                   db.MIDSJTRSTagTemplates.Count() == 0 &&
                   db.ApplicationSettings.Count() == 0;
        }
        catch (Exception) { return false; }
    }

    #endregion

    #region Service Registration

    /// <summary>
    /// Configures services for dependency injection.
    /// </summary>
    /// <param name="context">The host builder context.</param>
    /// <param name="services">The service collection to configure.</param>
    private void ConfigureServices(HostBuilderContext context, IServiceCollection services)
    {
        // Services
        services.AddHostedService<ApplicationHostService>();

        // Core Services.
        services.AddSingleton<ReceivedKeyProcessorApp.Core.Contracts.Services.IFileService, ReceivedKeyProcessorApp.Core.Services.FileService>();

        // Application Services.
        services.AddSingleton<ReceivedKeyProcessorApp.Application.Contracts.Services.IFileService, ReceivedKeyProcessorApp.Application.Services.FileService>();

        // The two IFileService registrations above are distinct interfaces from the Core and
        // Application namespaces, so neither replaces the other.
        services.AddSingleton<IPersistAndRestoreService, PersistAndRestoreService>();
        services.AddSingleton<IPageService, PageService>();
        services.AddSingleton<INavigationService, NavigationService>();

        // Core Services.
        services.AddSingleton<ReceivedKeyProcessorApp.Core.Contracts.Services.IProtocolService, ReceivedKeyProcessorApp.Core.Services.ProtocolService>();
        services.AddSingleton<ReceivedKeyProcessorApp.Core.Contracts.Services.ITaskService, ReceivedKeyProcessorApp.Core.Services.TaskService>();
        services.AddSingleton<ReceivedKeyProcessorApp.Core.Contracts.Services.IBaudRateService, ReceivedKeyProcessorApp.Core.Services.BaudRateService>();
        services.AddSingleton<ReceivedKeyProcessorApp.Core.Contracts.Services.ITagTypeService, ReceivedKeyProcessorApp.Core.Services.TagTypeService>();
        services.AddSingleton<ReceivedKeyProcessorApp.Core.Contracts.Services.INEWProfileService, ReceivedKeyProcessorApp.Core.Services.NEWProfileService>();
        services.AddSingleton<ReceivedKeyProcessorApp.Core.Contracts.Services.IL3HKeyService, ReceivedKeyProcessorApp.Core.Services.ZALROZAKeyService>();
        services.AddSingleton<ReceivedKeyProcessorApp.Core.Contracts.Services.IRTXKeyService, ReceivedKeyProcessorApp.Core.Services.RTXKeyService>();
        services.AddSingleton<ReceivedKeyProcessorApp.Core.Contracts.Services.IEncryptionService, ReceivedKeyProcessorApp.Core.Services.EncryptionService>();
        services.AddSingleton<ReceivedKeyProcessorApp.Application.Contracts.Services.IEKMS2Service, ReceivedKeyProcessorApp.Application.Services.EKMS2Service>();

        // Application Services (8727 parsing + listbox results + hardware lock).
        services.AddSingleton<ReceivedKeyProcessorApp.Application.Contracts.Services.I8727ParsingService, Services.Parsing8727Service>();
        services.AddSingleton<ReceivedKeyProcessorApp.Application.Contracts.Services.IListboxResultService, Application.Services.ListboxResultService>();
        services.AddSingleton<ReceivedKeyProcessorApp.Application.Contracts.Services.IHardwareLockService, Application.Services.HardwareLockService>();

        // This is the single instance that OnExit resolves to call ShutdownAll.
        services.AddSingleton<ICommsActivityService, CommsActivityService>();
        services.AddSingleton<IMainOutputLogService, MainOutputLogService>();
        services.AddSingleton<IFDUViewerStateService, FDUViewerStateService>();

        // FDU services.
        services.AddSingleton<Services.EquipmentIdLookup>();
        services.AddSingleton<Services.BinaryTagParser>();
        services.AddSingleton<Services.BinaryTagDetectionEngine>();
        services.AddSingleton<IFDUViewerService, FDUViewerService>();
        services.AddSingleton<Services.FDUExportService>();

        // Load Exe service.
        services.AddSingleton<Services.LoadExeService>();

        // MIDS/JTRS tag services.
        services.AddSingleton<Services.MIDS_JTRS_TagDecoder>();
        services.AddSingleton<Services.MIDSJTRSTagValidityService>();
        services.AddSingleton<Services.MIDSJTRSTagTemplateService>();
        services.AddSingleton<Services.MIDSJTRSTagTemplateImportExportService>();
        services.AddSingleton<Services.TrTagTemplateService>();
        services.AddSingleton<Services.TrTagTemplateImportExportService>();
        services.AddSingleton<Services.PlaceholderResolutionService>();
        services.AddSingleton<Services.MIDSJTRSTagGenerationService>();

        services.AddSingleton<ISettingsService, SettingsService>();

        // Views and ViewModels.
        services.AddTransient<IShellWindow, ShellWindow>();
        // Views and view models are transient, so each resolve returns a new instance. Singletons
        // hold the shared state.
        services.AddTransient<ShellViewModel>();

        services.AddTransient<MainViewModel>();
        services.AddTransient<MainPage>();

        services.AddTransient<MissionPlanViewModel>();
        services.AddTransient<MissionPlanPage>();

        services.AddTransient<DatabaseViewModel>();
        services.AddTransient<DatabasePage>();
        // The container's instance is separate from the one OnStartup constructs by hand before
        // the host starts.
        services.AddSingleton<Services.DatabaseManagementService>();

        services.AddTransient<FDUViewerViewModel>();
        services.AddTransient<FDUViewerPage>();

        services.AddTransient<TestKeyGenerationViewModel>();
        services.AddTransient<TestKeyGenerationPage>();

        services.AddTransient<SendKeysViewModel>();
        services.AddTransient<SendKeysPage>();

        services.AddTransient<UPhilRoundTripViewModel>();
        services.AddTransient<UPhilRoundTripPage>();

        // ECU Manager services.
        services.AddSingleton<Services.EcuManagerService>();
        services.AddSingleton<Services.Soi.TskService>();
        services.AddSingleton<Services.Soi.SoiDatabaseService>();
        services.AddSingleton<Services.Soi.FrequencyResourceService>();
        services.AddSingleton<Services.Soi.EpShareGroupService>();
        services.AddSingleton<Services.Soi.MwodService>();
        services.AddTransient<EcuManagerViewModel>();
        services.AddTransient<EcuManagerPage>();

        services.AddTransient<SoiManagerViewModel>();
        services.AddTransient<SoiManagerPage>();

        services.AddTransient<LogViewerViewModel>();
        services.AddTransient<LogViewerPage>();

        services.AddSingleton<IThemeService, ThemeService>();

        services.AddTransient<SettingsViewModel>();
        services.AddTransient<SettingsPage>();

        services.AddTransient<MIDSJTRSTagTemplateViewModel>();
        services.AddTransient<MIDSJTRSTagTemplateEditorViewModel>();

        services.AddTransient<TrTagTemplateViewModel>();
        services.AddTransient<TrTagTemplateEditorViewModel>();

        services.AddTransient<FillKeyToEcuViewModel>();

        // Configuration.
        services.Configure<ReceivedKeyProcessorApp.Models.AppConfig>(context.Configuration.GetSection(nameof(ReceivedKeyProcessorApp.Models.AppConfig)));
    }

    #endregion

    #region CLI Commands

    /// <summary>
    /// This only writes to the console. It touches neither the database nor the host.
    /// </summary>
    private static void PrintThirdPartyComponents()
    {
        // The table is the one the third-party window shows.
        var components = new ThirdPartyViewModel().Components;

        Console.WriteLine("Third-Party Open-Source Components:");
        Console.WriteLine(new string('-', 100));
        // This prints a line of 99 spaces: 30 + 10 + 14 + 30 + 15.
        Console.WriteLine($"{new string(' ',30)}{new string(' ',10)}{new string(' ',14)}{new string(' ',30)}{new string(' ',15)}");
        // A row is 30 + 10 + 14 + 30 + 15 characters plus four single-space separators, 103 in
        // total. The dashed rules are 100 characters long.
        Console.WriteLine($"{"Package",-30} {"Version",-10} {"License",-14} {"Author",-30} {"Country",-15}");
        Console.WriteLine(new string('-', 100));

        foreach ( var component in components )
        {
            // Values longer than their column width are not truncated and push the later columns
            // to the right.
            Console.WriteLine($"{component.Package,-30} {component.Version,-10} {component.License,-14} {component.Author,-30} {component.Country,-15}");
        }

        Console.WriteLine(new string('-', 100));
        // The total is taken from the list length, so it follows any entries added or removed
        // there.
        Console.WriteLine($"Total: {components.Count} packages");
    }

    #endregion
}
