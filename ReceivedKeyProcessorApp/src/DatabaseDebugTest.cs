/*
 * Runs a diagnostic pass over the SQLite database behind KeyContext and appends every finding to a
 * timestamped log file beside the application. RunCompleteDatabaseAnalysis checks connectivity and
 * lists tables, then row counts, the ShortTitle schema, sample ShortTitle rows, EF Core loading
 * and import-like table names, in that order. Each step after the first has its own try/catch, so
 * one failing step is logged and the later steps still run. HasMeaningfulData is a separate quick
 * check that reports whether any of three core tables holds rows. Both methods write through
 * LogToFile to the same static log path.
 */
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ReceivedKeyProcessorApp
{
    public class DatabaseDebugTest
    {
        /// <summary>
        /// Both methods share this path under the application base directory. Entries are only
        /// appended, so the file accumulates across runs.
        /// </summary>
        private static string _logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database_debug_test.log");

        public static async Task RunCompleteDatabaseAnalysis()
        {
            LogToFile("=== COMPLETE DATABASE ANALYSIS STARTED ===");

            try
            {
                // One context serves the whole analysis: its connection is used for the raw SQL
                // steps and its DbSets for the EF Core step. It is disposed when the method
                // returns.
                using var context = new KeyContext();
                
                // 1. Test basic connectivity
                LogToFile("1. TESTING DATABASE CONNECTION");
                var canConnect = context.Database.CanConnect();
                LogToFile($"Can connect: {canConnect}");
                
                // When the database is unreachable, the run ends here without writing the
                // COMPLETED marker.
                if (!canConnect)
                {
                    LogToFile("FATAL: Cannot connect to database");
                    return;
                }

                // 2. List all tables
                LogToFile("2. LISTING ALL DATABASE TABLES");
                var connection = context.Database.GetDbConnection();
                // The connection is opened explicitly because the raw commands below need an open
                // connection. It stays open through the EF Core queries in step 6.
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // This queries SQLite's catalog, so the step depends on the provider being
                    // SQLite.
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' ORDER BY name";
                    
                    // The reader is disposed at the end of this block, before the count commands
                    // reuse the connection.
                    using var reader = command.ExecuteReader();
                    LogToFile("Tables found:");
                    while (reader.Read())
                    {
                        var tableName = reader["name"].ToString();
                        LogToFile($"  - {tableName}");
                    }
                }

                // 3. Count all records in each table
                LogToFile("3. COUNTING RECORDS IN EACH TABLE");
                // This fixed list is checked independently of what step 2 found. A name that has
                // no table makes its COUNT fail, which is logged as an error for that table only.
                var tables = new[] { 
                    "ShortTitle", "Edition", "Segment", "Key", "MissionPlan", "Tier3Payload",
                    "MaterialTypes", "KeyTypes", "Classifications", "KeyUses", "KeyStatuses", "Ownerships"
                };

                foreach (var table in tables)
                {
                    try
                    {
                        using var countCommand = connection.CreateCommand();
                        countCommand.CommandText = $"SELECT COUNT(*) FROM {table}";
                        // Convert.ToInt32 turns the scalar COUNT(*) result into an int for
                        // logging.
                        var count = Convert.ToInt32(countCommand.ExecuteScalar());
                        LogToFile($"  {table}: {count} records");
                    }
                    catch (Exception ex)
                    {
                        LogToFile($"  {table}: ERROR - {ex.Message}");
                    }
                }

                // 4. Examine ShortTitle table specifically
                LogToFile("4. ANALYZING SHORTTITLE TABLE STRUCTURE");
                try
                {
                    using var structureCommand = connection.CreateCommand();
                    structureCommand.CommandText = "PRAGMA table_info(ShortTitle)";
                    using var structureReader = structureCommand.ExecuteReader();
                    
                    LogToFile("ShortTitle columns:");
                    while (structureReader.Read())
                    {
                        LogToFile($"  Column: {structureReader[1]}, Type: {structureReader[2]}, NotNull: {structureReader[3]}, Default: {structureReader[4]}");
                    }
                }
                catch (Exception ex)
                {
                    LogToFile($"Error analyzing ShortTitle structure: {ex.Message}");
                }

                // 5. Sample ShortTitle records (if any exist)
                LogToFile("5. SAMPLE SHORTTITLE RECORDS");
                try
                {
                    using var sampleCommand = connection.CreateCommand();
                    sampleCommand.CommandText = "SELECT * FROM ShortTitle LIMIT 5";
                    using var sampleReader = sampleCommand.ExecuteReader();
                    
                    // FieldCount is available before the first Read, so the column count is logged
                    // even when the table is empty.
                    var columnCount = sampleReader.FieldCount;
                    LogToFile($"ShortTitle has {columnCount} columns");
                    
                    if (sampleReader.HasRows)
                    {
                        while (sampleReader.Read())
                        {
                            LogToFile($"Sample ShortTitle record:");
                            // Every column of each sampled row is logged by name, up to the 5 rows
                            // allowed by LIMIT.
                            for (int i = 0; i < columnCount; i++)
                            {
                                var columnName = sampleReader.GetName(i);
                                var value = sampleReader[i];
                                LogToFile($"  {columnName}: {value}");
                            }
                        }
                    }
                    else
                    {
                        LogToFile("No ShortTitle records found!");
                    }
                }
                catch (Exception ex)
                {
                    LogToFile($"Error sampling ShortTitle records: {ex.Message}");
                }

                // 6. Test EF Core ShortTitle loading
                LogToFile("6. TESTING EF CORE SHORTTITLE LOADING");
                try
                {
                    // Simple load test
                    var simpleShortTitles = await context.ShortTitles.ToListAsync();
                    LogToFile($"EF Core simple load: {simpleShortTitles.Count} ShortTitles");
                    
                    // Test with includes
                    var shortTitlesWithIncludes = await context.ShortTitles
                        .Include(st => st.MaterialTypeNavigation)
                        .Include(st => st.Edition)
                        .ToListAsync();
                    // This count can be compared with the simple load above; a difference shows
                    // that the two Includes change which ShortTitle rows are returned.
                    LogToFile($"EF Core load with includes: {shortTitlesWithIncludes.Count} ShortTitles");
                    
                    if (simpleShortTitles.Any())
                    {
                        // The sample comes from the load without includes, so the navigation
                        // properties are not inspected.
                        var sample = simpleShortTitles.First();
                        LogToFile("Sample EF Core ShortTitle:");
                        LogToFile($"  ID: {sample.ShortTitleId}");
                        LogToFile($"  Title: {sample.NationalShortTitle}");
                        LogToFile($"  MaterialType: {sample.MaterialType}");
                    }
                }
                catch (Exception ex)
                {
                    LogToFile($"EF Core loading error: {ex.Message}");
                    // The stack trace is logged here because EF mapping failures are hard to place
                    // from the message alone.
                    LogToFile($"Stack trace: {ex.StackTrace}");
                }

                // 7. Check for XML import status
                LogToFile("7. CHECKING XML IMPORT STATUS");
                try
                {
                    using var importCheckCommand = connection.CreateCommand();
                    // Matches any table whose name contains "import" or "temp". If none match, the
                    // log line ends after the colon.
                    importCheckCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND (name LIKE '%import%' OR name LIKE '%temp%')";
                    using var importReader = importCheckCommand.ExecuteReader();
                    
                    var importTables = new List<string>();
                    while (importReader.Read())
                    {
                        // A null name is stored as an empty string, so string.Join never receives
                        // null.
                        importTables.Add(importReader["name"].ToString() ?? "");
                    }
                    LogToFile($"Import-related tables: {string.Join(", ", importTables)}");
                }
                catch (Exception ex)
                {
                    LogToFile($"Error checking import status: {ex.Message}");
                }

                // Closing is reached only after steps 2 to 7 have run. Step failures were caught
                // inside their own blocks.
                connection.Close();
                LogToFile("=== COMPLETE DATABASE ANALYSIS COMPLETED ===");
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-step handlers, such as context creation or
                // opening the connection.
                LogToFile($"FATAL ERROR in database analysis: {ex}");
                LogToFile($"Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Writes one line prefixed with local time to the millisecond, for example "[2024-01-05
        /// 09:15:02.347] message". Any I/O failure is swallowed, so logging never interrupts the
        /// analysis.
        /// </summary>
        private static void LogToFile(string message)
        {
            try
            {
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                var logEntry = $"[{timestamp}] {message}{Environment.NewLine}";
                File.AppendAllText(_logFile, logEntry);
            }
            catch
            {
                // Ignore logging errors
            }
        }

        /// <summary>
        /// Returns true if at least one of ShortTitles, Editions or Segments has a row. For
        /// example, counts 0, 0 and 3 give true. Any exception, such as a missing table or an
        /// unreachable database, returns false, so callers cannot tell an empty database from a
        /// failed check.
        /// </summary>
        public static async Task<bool> HasMeaningfulData()
        {
            try
            {
                using var context = new KeyContext();
                
                // Check if we have any meaningful data
                var shortTitleCount = await context.ShortTitles.CountAsync();
                // The three counts run one after another on the same context, since a single
                // context does not allow concurrent queries.
                var editionCount = await context.Editions.CountAsync(); 
                var segmentCount = await context.Segments.CountAsync();
                
                LogToFile($"Quick data check - ShortTitles: {shortTitleCount}, Editions: {editionCount}, Segments: {segmentCount}");
                
                return shortTitleCount > 0 || editionCount > 0 || segmentCount > 0;
            }
            catch (Exception ex)
            {
                LogToFile($"Error in quick data check: {ex.Message}");
                return false;
            }
        }
    }
}
