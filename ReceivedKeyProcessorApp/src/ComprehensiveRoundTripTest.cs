/*
 * Runs an ordered, logged health check of the key database and returns whether it passed. It
 * connects through a KeyContext, runs a raw SQLite catalog query and counts rows in each table set
 * it uses. It then calls DatabaseClearingTest to empty the main tables, reseeds through
 * DatabaseSeedService, confirms the main tables hold rows again and loads short titles with their
 * material types. One KeyContext serves every step here, while the clearing step opens its own.
 * Results go through LogMessage or LogException to a log file beside the executable, the console
 * and GlobalExceptionHandler, and the first hard failure returns false.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp
{
    /// <summary>
    /// Static and stateless apart from the log path, so repeated runs append to the same log file.
    /// </summary>
    public static class ComprehensiveRoundTripTest
    {
        /// <summary>
        /// Resolved once from the application's base directory, so the log sits next to the
        /// executable whatever the working directory is; it is only ever appended to, never
        /// truncated here.
        /// </summary>
        private static readonly string _logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "comprehensive_test.log");

        /// <summary>
        /// Returns true only if every hard-failing step passes in order, and any such failure
        /// returns false at once, so later steps such as clearing and reseeding are skipped.
        /// Because step 4 deletes rows from the main tables, running this changes stored data.
        /// </summary>
        public static async Task<bool> RunComprehensiveTest()
        {
            try
            {
                LogMessage("=== COMPREHENSIVE ROUND-TRIP TEST STARTED ===");

                // Test 1: Database Connection
                LogMessage("Test 1: Database Connection");
                // Disposed when the method returns. The counts read through it after the clearing
                // step are fresh database queries, so they reflect the deletions made through the
                // other context.
                using var context = new KeyContext();

                // Test actual database connection first
                try
                {
                    // A false result and an exception both end the run here, before any query is
                    // attempted.
                    bool canConnect = context.Database.CanConnect();
                    LogMessage($"✓ Database connection: {canConnect}");

                    if (!canConnect)
                    {
                        LogMessage("✗ Database connection failed");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LogException("Database Connection Test", ex);
                    return false;
                }

                // Test 2: Basic Database Query (without EF Core)
                LogMessage("Test 2: Basic Query - Count Tables");
                try
                {
                    // Not disposed here because the context owns it; it is opened for the raw
                    // command and closed again afterwards.
                    var connection = context.Database.GetDbConnection();
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // sqlite_master is SQLite's schema catalog, so this step assumes a SQLite
                        // database, and the count covers every table in the file, mapped or not.
                        command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table'";
                        var tableCount = command.ExecuteScalar();
                        LogMessage($"✓ Tables found: {tableCount}");
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    LogException("Basic Query Test", ex);
                    return false;
                }

                // Test 3: EF Core Context - Try to access tables
                LogMessage("Test 3: EF Core Context - Access All Tables");
                // Each lookup table is probed in its own try block. A failed count triggers
                // CreateAllLookupTablesManually and a recount. Even if that also fails, the run
                // continues, so a missing lookup table never fails the test by itself.
                try
                {
                    // Test MaterialTypes table specifically
                    var materialTypeCount = await context.MaterialTypes.CountAsync();
                    LogMessage($"✓ MaterialTypes accessible: {materialTypeCount}");
                }
                catch (Exception ex)
                {
                    LogMessage($"✗ MaterialTypes not accessible: {ex.Message}");
                    
                    // Try to create lookup tables manually if they don't exist
                    try
                    {
                        // Each later lookup block that fails calls this again, so it can run up to
                        // six times in one run.
                        await DatabaseDiagnostic.CreateAllLookupTablesManually(context);
                        var materialTypeCount = await context.MaterialTypes.CountAsync();
                        LogMessage($"✓ MaterialTypes accessible after manual creation: {materialTypeCount}");
                    }
                    catch (Exception exx)
                    {
                        LogMessage($"✗ Failed to create lookup tables: {exx.Message}");
                    }
                }

                // Test KeyTypes table specifically
                try
                {
                    var keyTypeCount = await context.KeyTypes.CountAsync();
                    LogMessage($"✓ KeyTypes accessible: {keyTypeCount}");
                }
                catch (Exception ex)
                {
                    LogMessage($"✗ KeyTypes not accessible: {ex.Message}");
                    
                    // Try to create lookup tables manually if they don't exist
                    try
                    {
                        await DatabaseDiagnostic.CreateAllLookupTablesManually(context);
                        var keyTypeCount = await context.KeyTypes.CountAsync();
                        LogMessage($"✓ KeyTypes accessible after manual creation: {keyTypeCount}");
                    }
                    catch (Exception exx)
                    {
                        LogMessage($"✗ Failed to create KeyTypes table: {exx.Message}");
                    }
                }

                // Test Classifications table specifically
                try
                {
                    var classificationCount = await context.Classifications.CountAsync();
                    LogMessage($"✓ Classifications accessible: {classificationCount}");
                }
                catch (Exception ex)
                {
                    LogMessage($"✗ Classifications not accessible: {ex.Message}");
                    
                    // Try to create lookup tables manually if they don't exist
                    try
                    {
                        await DatabaseDiagnostic.CreateAllLookupTablesManually(context);
                        var classificationCount = await context.Classifications.CountAsync();
                        LogMessage($"✓ Classifications accessible after manual creation: {classificationCount}");
                    }
                    catch (Exception exx)
                    {
                        LogMessage($"✗ Failed to create Classifications table: {exx.Message}");
                    }
                }

                // Test KeyUses table specifically
                try
                {
                    var keyUseCount = await context.KeyUses.CountAsync();
                    LogMessage($"✓ KeyUses accessible: {keyUseCount}");
                }
                catch (Exception ex)
                {
                    LogMessage($"✗ KeyUses not accessible: {ex.Message}");
                    
                    // Try to create lookup tables manually if they don't exist
                    try
                    {
                        await DatabaseDiagnostic.CreateAllLookupTablesManually(context);
                        var keyUseCount = await context.KeyUses.CountAsync();
                        LogMessage($"✓ KeyUses accessible after manual creation: {keyUseCount}");
                    }
                    catch (Exception exx)
                    {
                        LogMessage($"✗ Failed to create KeyUses table: {exx.Message}");
                    }
                }

                // Test KeyStatuses table specifically
                try
                {
                    var keyStatusCount = await context.KeyStatuses.CountAsync();
                    LogMessage($"✓ KeyStatuses accessible: {keyStatusCount}");
                }
                catch (Exception ex)
                {
                    LogMessage($"✗ KeyStatuses not accessible: {ex.Message}");
                    
                    // Try to create lookup tables manually if they don't exist
                    try
                    {
                        await DatabaseDiagnostic.CreateAllLookupTablesManually(context);
                        var keyStatusCount = await context.KeyStatuses.CountAsync();
                        LogMessage($"✓ KeyStatuses accessible after manual creation: {keyStatusCount}");
                    }
                    catch (Exception exx)
                    {
                        LogMessage($"✗ Failed to create KeyStatuses table: {exx.Message}");
                    }
                }

                // Test Ownerships table specifically
                try
                {
                    var ownershipCount = await context.Ownerships.CountAsync();
                    LogMessage($"✓ Ownerships accessible: {ownershipCount}");
                }
                catch (Exception ex)
                {
                    LogMessage($"✗ Ownerships not accessible: {ex.Message}");
                    
                    // Try to create lookup tables manually if they don't exist
                    try
                    {
                        await DatabaseDiagnostic.CreateAllLookupTablesManually(context);
                        var ownershipCount = await context.Ownerships.CountAsync();
                        LogMessage($"✓ Ownerships accessible after manual creation: {ownershipCount}");
                    }
                    catch (Exception exx)
                    {
                        LogMessage($"✗ Failed to create Ownerships table: {exx.Message}");
                    }
                }

                // Unlike the lookup probes, these six tables have no recovery path, and the first
                // failed count ends the run with false.
                try
                {
                    var shortTitleCount = await context.ShortTitles.CountAsync();
                    LogMessage($"✓ ShortTitles accessible: {shortTitleCount}");

                    var keyCount = await context.Keys.CountAsync();
                    LogMessage($"✓ Keys accessible: {keyCount}");

                    var editionCount = await context.Editions.CountAsync();
                    LogMessage($"✓ Editions accessible: {editionCount}");

                    var segmentCount = await context.Segments.CountAsync();
                    LogMessage($"✓ Segments accessible: {segmentCount}");

                    var tier3PayloadCount = await context.Tier3Payloads.CountAsync();
                    LogMessage($"✓ Tier3Payloads accessible: {tier3PayloadCount}");

                    var missionPlanCount = await context.MissionPlans.CountAsync();
                    LogMessage($"✓ MissionPlans accessible: {missionPlanCount}");
                }
                catch (Exception ex)
                {
                    LogException("EF Core Context Test", ex);
                    return false;
                }

                // Test 4: Database Clearing
                LogMessage("Test 4: Database Clearing");
                try
                {
                    // Runs on its own KeyContext and reports its errors by returning false. Either
                    // failure form stops the run here, so reseeding and verification only happen
                    // after a successful clear.
                    var clearTestResult = await DatabaseClearingTest.TestDatabaseClearing();
                    LogMessage($"✓ Database clearing test: {(clearTestResult ? "PASSED" : "FAILED")}");

                    if (!clearTestResult)
                    {
                        LogMessage("✗ Database clearing test failed");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LogException("Database Clearing Test", ex);
                    return false;
                }

                // Test 5: Re-seed database after clearing
                LogMessage("Test 5: Re-seed after clearing");
                try
                {
                    // Synchronous and not checked directly; the next step judges its effect by
                    // counting rows.
                    DatabaseSeedService.SeedDatabaseIfEmpty();
                    LogMessage("✓ Sample data re-seeded successfully");
                }
                catch (Exception ex)
                {
                    LogException("Re-seed Test", ex);
                    return false;
                }

                // Test 6: Verify data after re-seeding
                LogMessage("Test 6: Verify data after re-seeding");
                try
                {
                    var shortTitleCount = await context.ShortTitles.CountAsync();
                    var keysCount = await context.Keys.CountAsync();
                    var editionsCount = await context.Editions.CountAsync();
                    var segmentsCount = await context.Segments.CountAsync();
                    var tier3PayloadCount = await context.Tier3Payloads.CountAsync();

                    LogMessage($"✓ After re-seeding - ShortTitles: {shortTitleCount}, Keys: {keysCount}, Editions: {editionsCount}, Segments: {segmentsCount}, Tier3Payloads: {tier3PayloadCount}");

                    // All five main tables must hold at least one row. For example, counts 3, 3,
                    // 5, 8, 0 fail because Tier3Payloads is empty. MissionPlans and the lookup
                    // tables are not checked at this stage.
                    if (shortTitleCount == 0 || keysCount == 0 || editionsCount == 0 || segmentsCount == 0 || tier3PayloadCount == 0)
                    {
                        LogMessage("✗ Some tables are empty after re-seeding");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LogException("Verify After Re-seed Test", ex);
                    return false;
                }

                // Test 7: Test hierarchical view data loading
                LogMessage("Test 7: Test Hierarchical View Data Loading");
                try
                {
                    // Load data similar to HierarchicalView with explicit navigation property configuration
                    var allShortTitles = await context.ShortTitles
                        .Include(st => st.MaterialTypeNavigation)
                        .ToListAsync();

                    LogMessage($"✓ Hierarchical data loaded: {allShortTitles.Count} short titles with relationships");

                    // Test a few specific relationships
                    foreach (var shortTitle in allShortTitles.Take(3))
                    {
                        // Take(3) limits this to at most three lines. The null-conditional prints
                        // an empty name instead of throwing when a short title has no material
                        // type.
                        LogMessage($"✓ ShortTitle: {shortTitle.NationalShortTitle}, MaterialType: {shortTitle.MaterialTypeNavigation?.Name}");
                    }
                }
                catch (Exception ex)
                {
                    LogException("Hierarchical View Data Loading Test", ex);
                    return false;
                }

                LogMessage("=== COMPREHENSIVE ROUND-TRIP TEST COMPLETED SUCCESSFULLY ===");
                return true;
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the per-step try blocks, such as constructing
                // the KeyContext.
                LogException("Comprehensive Test Failure", ex);
                return false;
            }
        }

        /// <summary>
        /// Appends a millisecond-timestamped line to the test log, then echoes it to the console
        /// and the global log. The file write comes first, so if it throws, both echoes are skipped
        /// and only the LOG ERROR console line appears. Errors never reach the caller.
        /// </summary>
        private static void LogMessage(string message)
        {
            try
            {
                var logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}{Environment.NewLine}";
                File.AppendAllText(_logFile, logMessage);

                // Also write to console for immediate visibility
                Console.WriteLine($"COMPREHENSIVE TEST: {message}");

                // Also make sure it goes to the main log
                GlobalExceptionHandler.LogMessage($"COMPREHENSIVE TEST: {message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"LOG ERROR: {ex.Message} - Original message: {message}");
            }
        }

        /// <summary>
        /// Builds one block per exception: a header line, then the full text, source, stack trace
        /// and one level of inner exception, ended by a --- separator. Deeper inner exceptions
        /// appear only inside the ToString text. A null exception still writes a header reading
        /// Unknown exception, but it is not forwarded to GlobalExceptionHandler. Failures while
        /// logging end in a single console line.
        /// </summary>
        private static void LogException(string source, Exception ex)
        {
            try
            {
                string logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {source}: {ex?.Message ?? "Unknown exception"}{Environment.NewLine}";
                if (ex != null)
                {
                    logMessage += $"Full Exception: {ex.ToString()}{Environment.NewLine}";
                    logMessage += $"Source: {ex.Source}{Environment.NewLine}";
                    logMessage += $"Stack Trace: {ex.StackTrace}{Environment.NewLine}";
                    if (ex.InnerException != null)
                    {
                        logMessage += $"Inner Exception: {ex.InnerException.Message}{Environment.NewLine}";
                        logMessage += $"Inner Exception Stack: {ex.InnerException.StackTrace}{Environment.NewLine}";
                    }
                }
                logMessage += Environment.NewLine + "---" + Environment.NewLine;
                File.AppendAllText(_logFile, logMessage);

                // Also write to console for immediate visibility
                Console.WriteLine($"COMPREHENSIVE TEST ERROR: {source} - {ex?.Message}");

                // Also make sure it goes to the main log
                if (ex != null)
                {
                    GlobalExceptionHandler.LogException($"COMPREHENSIVE TEST: {source}", ex);
                }
            }
            catch (Exception logEx)
            {
                Console.WriteLine($"LOG ERROR: {logEx.Message} - Original exception: {source} - {ex?.Message}");
            }
        }
    }
}
