/*
 * Coordinates startup and upkeep of the key database. InitializeApplicationAsync runs three steps
 * in order: a connection and migration check on a fresh KeyContext, an optional reset, then
 * seeding driven by the environment through a separately configured DatabaseManagementService. A
 * failed health check, a failed seed report or any thrown exception ends the sequence with false
 * rather than an exception. QuickInitializeAsync tries the management service's quick path and
 * falls back to the full sequence without a reset. The health, diagnostics, backup, version and
 * compaction members are thin wrappers over the injected DatabaseManagementService and
 * DatabaseLifecycleService, which are held for the object's lifetime and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Services
{
    public class ApplicationStartupService
    {
        private readonly ILogger<ApplicationStartupService> _logger;
        private readonly DatabaseManagementService _databaseManagementService;
        private readonly DatabaseLifecycleService _databaseLifecycleService;
        private readonly IDatabaseSeedService _databaseSeedService;

        /// <summary>
        /// Each service argument is optional, and a null falls back to a new instance. seedLogger
        /// is used only to build the fallback seed service, which gets its own new KeyContext. With
        /// the registrations in RegisterServices the container can supply all three services, so
        /// the fallbacks apply when the class is constructed by hand.
        /// </summary>
        public ApplicationStartupService(
            ILogger<ApplicationStartupService> logger,
            ILogger<DatabaseSeedServiceInstance> seedLogger,
            DatabaseManagementService? databaseManagementService = null,
            DatabaseLifecycleService? databaseLifecycleService = null,
            IDatabaseSeedService? databaseSeedService = null)
        {
            _logger = logger;
            _databaseManagementService = databaseManagementService ?? new DatabaseManagementService(null);
            _databaseLifecycleService = databaseLifecycleService ?? new DatabaseLifecycleService();
            _databaseSeedService = databaseSeedService ?? new DatabaseSeedServiceInstance(seedLogger, new KeyContext());
        }

        /// <summary>
        /// Returns true only when the health check passes and seeding reports success. When
        /// forceReset is set, a reset runs between those two steps, so seeding follows the reset.
        /// Any exception, including one from the reset, is logged and turned into false, so callers
        /// never see it.
        /// </summary>
        public async Task<bool> InitializeApplicationAsync(bool forceReset = false)
        {
            try
            {
                // The health check runs before the reset and seeding because it may create the
                // database and apply migrations that both later steps depend on.
                _logger.LogInformation("Starting application initialization...");

                // Step 1: Ensure database health
                if (!await EnsureDatabaseHealthAsync())
                {
                    _logger.LogError("Database health check failed");
                    return false;
                }

                // Step 2: Handle force reset if requested
                if (forceReset)
                {
                    _logger.LogInformation("Performing forced database reset...");
                    // The result of ResetDatabaseAsync is not inspected; only an exception from it
                    // stops initialization.
                    await _databaseManagementService.ResetDatabaseAsync();
                }

                // Step 3: Initialize database with default data
                if (await InitializeDatabaseAsync())
                {
                    _logger.LogInformation("Application initialized successfully");
                    return true;
                }

                _logger.LogError("Application initialization failed");
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Critical error during application initialization");
                return false;
            }
        }

        /// <summary>
        /// Tries the management service's own quick path first, and on a false result runs the full
        /// sequence without a reset. Exceptions inside that full sequence are already caught there,
        /// so this catch only covers the quick attempt itself.
        /// </summary>
        public async Task<bool> QuickInitializeAsync()
        {
            try
            {
                _logger.LogInformation("Starting quick initialization...");

                if (await _databaseManagementService.QuickInitializeAsync())
                {
                    _logger.LogInformation("Quick initialization completed successfully");
                    return true;
                }

                _logger.LogWarning("Quick initialization failed, attempting full initialization...");
                return await InitializeApplicationAsync(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during quick initialization");
                return false;
            }
        }

        /// <summary>
        /// Seeding uses a new DatabaseManagementService built from the current environment rather
        /// than the injected one, so the injected instance's configuration plays no part here. For
        /// example, ASPNETCORE_ENVIRONMENT=Production gives Volume Large with IncludeTestData
        /// false, while Staging gives Medium with test data included. Every environment validates
        /// relationships and generates reports.
        /// </summary>
        private async Task<bool> InitializeDatabaseAsync()
        {
            try
            {
                _logger.LogInformation("Initializing database...");

                // Determine environment based on environment variables
                var environment = GetCurrentEnvironment();

                var seedService = new DatabaseManagementService(new DatabaseManagementService.DatabaseConfig
                {
                    Environment = environment,
                    Volume = GetDataVolumeForEnvironment(environment),
                    IncludeTestData = environment != DatabaseManagementService.EnvironmentMode.Production,
                    ValidateRelationships = true,
                    GenerateReports = true,
                    DataVersion = "1.0.0"
                });

                var report = await seedService.InitializeDatabaseAsync();

                if (report.Success)
                {
                    _logger.LogInformation($"Database initialized successfully in {report.Duration.TotalMilliseconds}ms");
                    _logger.LogInformation($"Environment: {report.Environment}, Records: Keys={report.KeysCount}, ShortTitles={report.ShortTitlesCount}, Editions={report.EditionsCount}");

                    // Log any warnings
                    if (report.Warnings.Count > 0)
                    {
                        foreach (var warning in report.Warnings)
                        {
                            _logger.LogWarning(warning);
                        }
                    }

                    return true;
                }

                // Warnings in a failed report are not logged; only its ErrorMessage is.
                _logger.LogError($"Database initialization failed: {report.ErrorMessage}");
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Database initialization failed");
                return false;
            }
        }

        /// <summary>
        /// Returns false rather than throwing when the database cannot be reached or queried. A
        /// failed first connection triggers one migration and one retry. Pending migrations are
        /// then applied, and counting Keys forces a real query, so a missing Keys table surfaces as
        /// an exception and lands in the catch.
        /// </summary>
        private async Task<bool> EnsureDatabaseHealthAsync()
        {
            try
            {
                _logger.LogInformation("Checking database health...");

                // Ensure database exists and is accessible
                using (var context = new KeyContext())
                {
                    // Test connection
                    if (!await context.Database.CanConnectAsync())
                    {
                        // Migrating creates the database when it does not exist yet
                        await context.Database.MigrateAsync();
                        if (!await context.Database.CanConnectAsync())
                        {
                            _logger.LogError("Cannot connect to database");
                            return false;
                        }
                    }

                    // Ensure migrations are applied
                    var pendingMigrations = context.Database.GetPendingMigrations();
                    if (pendingMigrations.Any())
                    {
                        await context.Database.MigrateAsync();
                    }

                    // Test basic data access
                    await context.Keys.CountAsync();
                }

                // Check database file exists and is accessible
                var dbPath = Path.Combine(AppContext.BaseDirectory, "keys.db");
                // The file check only logs: a missing keys.db in the base directory gives a
                // warning and never fails the check.
                if (!File.Exists(dbPath))
                {
                    _logger.LogWarning("Database file does not exist, will be created on first use");
                }
                else
                {
                    var fileInfo = new FileInfo(dbPath);
                    _logger.LogInformation($"Database file: {dbPath}, Size: {fileInfo.Length} bytes, Modified: {fileInfo.LastWriteTime}");
                }

                _logger.LogInformation("Database health check passed");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Database health check failed");
                return false;
            }
        }

        /// <summary>
        /// Builds a snapshot keyed by name that is returned even on error. Entries added before an
        /// exception stay in the dictionary, Status becomes Unhealthy, and the exception message is
        /// stored under Error. StartTime records the moment of this call.
        /// </summary>
        public async Task<Dictionary<string, object>> GetApplicationHealthAsync()
        {
            var health = new Dictionary<string, object>
            {
                ["ApplicationName"] = "ReceivedKeyProcessorApp",
                ["StartTime"] = DateTime.Now,
                ["Environment"] = GetCurrentEnvironment().ToString(),
                ["Version"] = "1.0.0"
            };

            try
            {
                // Database health
                var stats = await _databaseManagementService.GetDatabaseStatisticsAsync();
                health["Database"] = stats;

                // Database lifecycle
                var lifecycleHealth = await _databaseLifecycleService.GetDatabaseHealthAsync();
                health["Lifecycle"] = lifecycleHealth;

                // System info
                health["System"] = new Dictionary<string, object>
                {
                    ["OSVersion"] = Environment.OSVersion.ToString(),
                    ["ProcessorCount"] = Environment.ProcessorCount,
                    ["WorkingSet"] = Environment.WorkingSet,
                    ["Is64BitProcess"] = Environment.Is64BitProcess
                };

                health["Status"] = "Healthy";
            }
            catch (Exception ex)
            {
                health["Status"] = "Unhealthy";
                health["Error"] = ex.Message;
            }

            return health;
        }

        /// <summary>
        /// Reads ASPNETCORE_ENVIRONMENT case-insensitively through ToLower, and an unset, empty or
        /// unrecognised value yields Development. For example, "Staging" becomes "staging" and maps
        /// to Staging, while "QA" falls through to Development.
        /// </summary>
        private DatabaseManagementService.EnvironmentMode GetCurrentEnvironment()
        {
            // Check environment variables
            var envVar = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
            if (!string.IsNullOrEmpty(envVar))
            {
                return envVar.ToLower() switch
                {
                    "development" => DatabaseManagementService.EnvironmentMode.Development,
                    "testing" => DatabaseManagementService.EnvironmentMode.Testing,
                    "staging" => DatabaseManagementService.EnvironmentMode.Staging,
                    "production" => DatabaseManagementService.EnvironmentMode.Production,
                    _ => DatabaseManagementService.EnvironmentMode.Development
                };
            }

            // Default to development
            return DatabaseManagementService.EnvironmentMode.Development;
        }

        /// <summary>
        /// Development and any unlisted mode get Small, Testing and Staging share Medium, and only
        /// Production gets Large.
        /// </summary>
        private DatabaseManagementService.DataVolume GetDataVolumeForEnvironment(DatabaseManagementService.EnvironmentMode environment)
        {
            return environment switch
            {
                DatabaseManagementService.EnvironmentMode.Development => DatabaseManagementService.DataVolume.Small,
                DatabaseManagementService.EnvironmentMode.Testing => DatabaseManagementService.DataVolume.Medium,
                DatabaseManagementService.EnvironmentMode.Staging => DatabaseManagementService.DataVolume.Medium,
                DatabaseManagementService.EnvironmentMode.Production => DatabaseManagementService.DataVolume.Large,
                _ => DatabaseManagementService.DataVolume.Small
            };
        }

        /// <summary>
        /// Runs the same sequence as InitializeApplicationAsync, with a reset forced between the
        /// health check and seeding.
        /// </summary>
        public async Task<bool> ResetApplicationAsync()
        {
            _logger.LogInformation("Resetting application database...");
            return await InitializeApplicationAsync(forceReset: true);
        }

        /// <summary>
        /// This member and the ones below forward straight to the injected services with no logging
        /// or error handling of their own, so exceptions from those services reach the caller.
        /// </summary>
        public async Task<Dictionary<string, int>> GetDatabaseStatisticsAsync()
        {
            return await _databaseManagementService.GetDatabaseStatisticsAsync();
        }

        public async Task<bool> ValidateDatabaseIntegrityAsync()
        {
            return await _databaseManagementService.ValidateDatabaseIntegrityAsync();
        }

        public async Task<string?> CreateBackupAsync(string? description = null)
        {
            // The second argument to CreateBackupAsync is fixed at false here, so callers cannot
            // change it.
            return await _databaseLifecycleService.CreateBackupAsync(description, false);
        }

        public async Task<List<DatabaseLifecycleService.DatabaseBackup>> GetAvailableBackupsAsync()
        {
            return await _databaseLifecycleService.GetAvailableBackupsAsync();
        }

        public async Task<bool> RestoreFromBackupAsync(string backupId)
        {
            return await _databaseLifecycleService.RestoreFromBackupAsync(backupId);
        }

        public List<DatabaseLifecycleService.DatabaseVersion> GetVersionHistory()
        {
            return _databaseLifecycleService.GetVersionHistory();
        }

        public async Task<bool> ApplyVersionAsync(string version, string description, Func<Task<bool>> versionAction)
        {
            return await _databaseLifecycleService.ApplyVersionAsync(version, description, versionAction);
        }

        public async Task<bool> RollbackToVersionAsync(string version)
        {
            return await _databaseLifecycleService.RollbackToVersionAsync(version);
        }

        /// <summary>
        /// keepCount defaults to 10, and the returned count is passed back unchanged.
        /// </summary>
        public async Task<int> CleanupOldBackupsAsync(int keepCount = 10)
        {
            return await _databaseLifecycleService.CleanupOldBackupsAsync(keepCount);
        }

        public async Task<bool> CompactDatabaseAsync()
        {
            return await _databaseLifecycleService.CompactDatabaseAsync();
        }

        /// <summary>
        /// Registers all four types as singletons, so one instance of each is shared for the
        /// container's lifetime. The seed service is exposed only through IDatabaseSeedService.
        /// </summary>
        public static void RegisterServices(IServiceCollection services)
        {
            services.AddSingleton<ApplicationStartupService>();
            services.AddSingleton<DatabaseManagementService>();
            services.AddSingleton<DatabaseLifecycleService>();
            services.AddSingleton<IDatabaseSeedService, DatabaseSeedServiceInstance>();
        }

        // Utility methods for diagnostics and maintenance
        public async Task<Dictionary<string, object>> RunDiagnosticsAsync()
        {
            // Steps run in sequence and stop at the first exception, whose message goes under
            // Error while Status reads failed. Entries gathered before the failure are kept, and
            // Timestamp is set only on success. Problems inside GetApplicationHealthAsync are
            // caught there and show up as its own Unhealthy status rather than failing this
            // method.
            var diagnostics = new Dictionary<string, object>();

            try
            {
                // Application health
                diagnostics["Application"] = await GetApplicationHealthAsync();
                
                // Database statistics
                diagnostics["DatabaseStatistics"] = await GetDatabaseStatisticsAsync();
                
                // Database integrity
                diagnostics["DatabaseIntegrity"] = await ValidateDatabaseIntegrityAsync();
                
                // Version history
                diagnostics["VersionHistory"] = GetVersionHistory();
                
                // Available backups
                diagnostics["Backups"] = await GetAvailableBackupsAsync();
                
                // System info
                diagnostics["System"] = new Dictionary<string, object>
                {
                    ["AppDomain"] = AppDomain.CurrentDomain.FriendlyName,
                    ["BaseDirectory"] = AppContext.BaseDirectory,
                    ["CurrentDirectory"] = Directory.GetCurrentDirectory()
                };

                diagnostics["Timestamp"] = DateTime.Now;
                diagnostics["Status"] = "Diagnostics completed";
            }
            catch (Exception ex)
            {
                diagnostics["Status"] = "Diagnostics failed";
                diagnostics["Error"] = ex.Message;
            }

            return diagnostics;
        }

        // Test method to verify database is working correctly
        public async Task<bool> TestDatabaseOperationsAsync()
        {
            try
            {
                _logger.LogInformation("Testing database operations...");

                // Runs insert, read, update and delete in order against one context, saving after
                // each step so every step reaches the database. The update and the removal act on
                // the same tracked testKey instance that was inserted.
                using var context = new KeyContext();

                // Test writing (create a temp key, removed again below)
                var testKey = new Key
                {
                    IssueDate = DateTime.Now.ToString("yyyy-MM-dd")
                };
                
                await context.Keys.AddAsync(testKey);
                await context.SaveChangesAsync();

                // Test reading
                var keys = await context.Keys.ToListAsync();
                // Zero rows right after a saved insert fails the test.
                if (keys.Count == 0)
                {
                    _logger.LogWarning("No keys found in database after test insert");
                    return false;
                }
                
                // Test update
                testKey.IssueDate = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
                await context.SaveChangesAsync();
                
                // Test delete
                context.Keys.Remove(testKey);
                await context.SaveChangesAsync();

                _logger.LogInformation("Database operations test passed");
                return true;
            }
            catch (Exception ex)
            {
                // If any step after the insert throws, this path returns false without removing
                // the inserted test key.
                _logger.LogError(ex, "Database operations test failed");
                return false;
            }
        }
    }
}
