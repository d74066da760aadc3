/*
 * Seeds, clears, checks, backs up, restores and deletes the SQLite key database that KeyContext
 * opens. InitializeDatabaseAsync runs a fixed chain: resolve the path, connect and migrate, clear
 * the tables outside Production, seed Keys, then ShortTitles, Editions and Segments, add optional
 * test or production rows, validate, and write a text report. Each step records its counts,
 * warnings or results on one shared DatabaseReport and opens its own KeyContext, so later steps
 * see earlier rows only through the database. Deletion runs at once after pooled connections are
 * released, or later through a startup flag file or a watcher process started before the
 * application exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Comprehensive database management service for seeding, cleaning, and validating database operations
    /// </summary>
    public class DatabaseManagementService
    {
        /// <summary>
        /// Settings read by every seeding step; never null, because the constructor substitutes a
        /// default DatabaseConfig when none is given.
        /// </summary>
        private readonly DatabaseConfig _config;
        /// <summary>
        /// Every generated value in this class comes from this process-wide generator, so two runs
        /// never produce the same data and no seed can be set to repeat one.
        /// </summary>
        private readonly Random _random;
        
        /// <summary>
        /// Flag file name for marking database deletion
        /// </summary>
        private const string DELETE_FLAG_FILE = "database_delete_pending.flag";
        
        /// <summary>
        /// Watcher executable name
        /// </summary>
        private const string WATCHER_EXE_NAME = "DatabaseCleanupWatcher.exe";

        /// <summary>
        /// Passing null gives the defaults declared on DatabaseConfig: Development environment,
        /// Small volume, test data, validation and reports all on.
        /// </summary>
        public DatabaseManagementService(DatabaseConfig? config = null)
        {
            _config = config ?? new DatabaseConfig();
            _random = Random.Shared;
        }

        /// <summary>
        /// Full database initialization - clears existing data and seeds with test data
        /// </summary>
        public async Task<DatabaseReport> InitializeDatabaseAsync()
        {
            // Built before the try so that a failing run still returns its start time, environment
            // and version to the caller.
            var report = new DatabaseReport
            {
                StartTime = DateTime.Now,
                Environment = _config.Environment,
                DataVersion = _config.DataVersion
            };

            // Only connectivity and seeding failures reach the catch below, since clearing and
            // validation turn their own errors into warnings. Seeding saves table by table without
            // a surrounding transaction, so rows saved before a failure stay in the database.
            try
            {
                // Step 1: Get database path and ensure directory exists
                report.DatabasePath = GetDatabasePath();
                
                // Step 2: Check database and handle migrations
                await EnsureDatabaseConnectivityAsync(report);
                
                // Step 3: Clear existing data (except in production environment)
                if (_config.Environment != EnvironmentMode.Production)
                {
                    // In Production the existing rows are kept and the seeded rows are added on
                    // top of them, so later counts include the old data.
                    await ClearDatabaseAsync(report);
                }

                // Step 4: Seed core data based on configuration
                await SeedCoreDataAsync(report);

                // Step 5: Seed additional data
                await SeedAdditionalDataAsync(report);

                // Step 6: Validate data integrity
                if (_config.ValidateRelationships)
                {
                    // Validation only appends lines and warnings to the report; it never sets
                    // Success to false.
                    await ValidateDataIntegrityAsync(report);
                }

                // EndTime is set here as well as after the catch so that the Duration printed in
                // the report file covers the seeding; the later assignment moves it slightly
                // forward for the returned object.
                report.Success = true;
                report.EndTime = DateTime.Now;

                // Step 7: Generate database report
                if (_config.GenerateReports)
                {
                    // Reached only on the success path, so a failed run returns its report without
                    // writing a file.
                    GenerateDatabaseReport(report);
                }
            }
            catch (Exception ex)
            {
                // For a connectivity failure the message carries the "Database connectivity
                // failed:" prefix added by EnsureDatabaseConnectivityAsync.
                report.Success = false;
                report.ErrorMessage = ex.Message;
            }

            // Set for both outcomes, so Duration is valid on failed reports too.
            report.EndTime = DateTime.Now;
            return report;
        }

        /// <summary>
        /// Quick initialization for development - minimal setup
        /// </summary>
        public async Task<bool> QuickInitializeAsync()
        {
            // Any exception, including a failed migration or seed, is reduced to false with no
            // detail kept.
            try
            {
                using var context = new KeyContext();
                
                // Apply any pending migrations
                if (context.Database.GetPendingMigrations().Any())
                {
                    // Migration runs only when EF reports pending migrations, so an up-to-date
                    // database is left untouched.
                    await context.Database.MigrateAsync();
                }
                
                // Check if we should seed data
                if (!await context.Keys.AnyAsync())
                {
                    // Seeding is decided by the Keys table alone; a database with keys but no
                    // short titles or editions is not reseeded.
                    await SeedMinimalDataAsync(context);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Prepares the database file's folder, confirms a connection, applies pending migrations,
        /// and runs a count on Keys as a probe that the table exists. Any failure is rethrown as
        /// one exception whose message is prefixed with "Database connectivity failed:" and whose
        /// inner exception is the original, which stops InitializeDatabaseAsync.
        /// </summary>
        private async Task EnsureDatabaseConnectivityAsync(DatabaseReport report)
        {
            try
            {
                // Ensure database directory exists
                var dbPath = GetDatabasePath();
                // For a bare file name such as the "keys.db" fallback the directory name is empty,
                // and the check below skips CreateDirectory, which would throw on an empty path.
                var dbDirectory = Path.GetDirectoryName(dbPath);
                if (!string.IsNullOrEmpty(dbDirectory) && !Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }
                
                // Disposed at the end of the try, before the next step opens its own context.
                using var context = new KeyContext();
                
                // Can we connect?
                if (!await context.Database.CanConnectAsync())
                    throw new Exception("Cannot connect to database");

                // Are there pending migrations?
                if (context.Database.GetPendingMigrations().Any())
                {
                    // Runs before the count below, so a fresh database gets its tables before the
                    // Keys table is queried.
                    await context.Database.MigrateAsync();
                }

                // Basic connectivity test
                await context.Keys.CountAsync();
            }
            catch (Exception ex)
            {
                // The original exception stays reachable as the inner exception.
                throw new Exception($"Database connectivity failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get the database path KeyContext uses: its override, else the local application data folder
        /// </summary>
        protected virtual string GetDatabasePath()
        {
            // The file KeyContext opens: its override when set (a moved database), else the default.
            if (!string.IsNullOrEmpty(KeyContext.CustomDatabasePath))
                return KeyContext.CustomDatabasePath;

            // Resolving the default path has a side effect: the application folder under
            // LocalApplicationData is created if absent. If that folder can't be read or created,
            // the relative "keys.db" below is returned instead and resolves against the current
            // working directory.
            try
            {
                // Try to get the application's local data folder
                var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ReceivedKeyProcessorApp");
                
                // Ensure the directory exists
                if (!Directory.Exists(appDataFolder))
                {
                    Directory.CreateDirectory(appDataFolder);
                }
                
                // Gives <LocalApplicationData>/ReceivedKeyProcessorApp/keys.db, the same folder
                // ProcessPendingDatabaseDeletion searches for its flag file.
                return Path.Combine(appDataFolder, "keys.db");
            }
            catch
            {
                // Fallback to local directory if we can't access LocalApplicationData
                return "keys.db";
            }
        }

        /// <summary>
        /// Empties the six tables on one context with foreign key checks switched off, then runs
        /// VACUUM to shrink the file. Any failure, such as a table missing before migrations, is
        /// recorded as a warning rather than thrown; ResetDatabaseAsync relies on that warning to
        /// report failure.
        /// </summary>
        private async Task ClearDatabaseAsync(DatabaseReport report)
        {
            try
            {
                using var context = new KeyContext();
                
                // Use SQLite-specific database clearing commands
                await context.Database.ExecuteSqlRawAsync("PRAGMA foreign_keys = OFF");
                
                // Clear tables in reverse dependency order manually
                await context.Database.ExecuteSqlRawAsync("DELETE FROM Segments");
                // Children go before parents, matching the links the seeding sets: Segments point
                // at Editions, Editions at ShortTitles, ShortTitles at Keys.
                await context.Database.ExecuteSqlRawAsync("DELETE FROM Editions");
                await context.Database.ExecuteSqlRawAsync("DELETE FROM ShortTitles");
                // Keys is emptied only after ShortTitles, which hold its ids.
                await context.Database.ExecuteSqlRawAsync("DELETE FROM Keys");
                await context.Database.ExecuteSqlRawAsync("DELETE FROM MissionPlans");
                await context.Database.ExecuteSqlRawAsync("DELETE FROM Tier3Payloads");
                // If any earlier statement throws, this line and VACUUM are skipped and execution
                // jumps to the catch.
                await context.Database.ExecuteSqlRawAsync("PRAGMA foreign_keys = ON");
                
                // Compact the database file
                await context.Database.ExecuteSqlRawAsync("VACUUM");
                
            }
            catch (Exception ex)
            {
                // InitializeDatabaseAsync still continues after this, so seeding then adds to
                // whatever rows survived.
                report.Warnings.Add($"Database clearing failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Each of the four tables receives the same number of rows, recordCount, so the random
        /// parent picks in the generators never face an empty list; a CustomRecordCount of zero or
        /// less yields four empty lists. Exceptions propagate to InitializeDatabaseAsync.
        /// </summary>
        private async Task SeedCoreDataAsync(DatabaseReport report)
        {
            // With the default Small volume this is somewhere from 100 to 499.
            var recordCount = GetRecordCountForVolume();
            
            // One context serves all four saves, so the entities saved earlier stay tracked and
            // their ids stay filled in for the later generators.
            using var context = new KeyContext();
            
            // Seed Keys first
            var keys = GenerateKeys(recordCount);
            await context.Keys.AddRangeAsync(keys);
            // Saving before generating short titles matters: when keys get database-generated ids,
            // each Key's KeyId is only filled in after this save, and GenerateShortTitles copies
            // it into KeyId.
            await context.SaveChangesAsync();
            // Counts what this step generated, not the table total, which can be higher in
            // Production.
            report.KeysCount = keys.Count;
            
            // Seed ShortTitles with proper navigation properties
            var shortTitles = GenerateShortTitles(keys, recordCount);
            await context.ShortTitles.AddRangeAsync(shortTitles);
            // Like the save above, this one fills each ShortTitleId before GenerateEditions copies
            // it.
            await context.SaveChangesAsync();
            report.ShortTitlesCount = shortTitles.Count;

            // Seed Editions with proper relationships
            var editions = GenerateEditions(shortTitles, recordCount);
            await context.Editions.AddRangeAsync(editions);
            // Fills each EditionId before GenerateSegments copies it.
            await context.SaveChangesAsync();
            report.EditionsCount = editions.Count;

            // Seed Segments with proper relationships
            var segments = GenerateSegments(editions, recordCount);
            await context.Segments.AddRangeAsync(segments);
            await context.SaveChangesAsync();
            report.SegmentsCount = segments.Count;
        }

        /// <summary>
        /// The two branches are independent: a Production run with IncludeTestData left at its
        /// default of true gets both the test rows and the production rows.
        /// </summary>
        private async Task SeedAdditionalDataAsync(DatabaseReport report)
        {
            if (_config.IncludeTestData)
            {
                // Add additional test data
                await SeedTestDataAsync(report);
            }

            // Add environment-specific data
            if (_config.Environment == EnvironmentMode.Production)
            {
                await SeedProductionDataAsync(report);
            }
        }

        /// <summary>
        /// Adds 10 mission plans and 5 payloads; neither is linked to the key tables, so they need
        /// nothing seeded before them.
        /// </summary>
        private async Task SeedTestDataAsync(DatabaseReport report)
        {
            using var context = new KeyContext();
            
            // Seed MissionPlans as test data
            var missionPlans = GenerateMissionPlans(10);
            await context.MissionPlans.AddRangeAsync(missionPlans);
            await context.SaveChangesAsync();
            // Stores how many rows this step generated, not the table total.
            report.MissionPlansCount = missionPlans.Count;
            
            // Seed Tier3Payloads as test data
            var payloads = GenerateTier3Payloads(5);
            await context.Tier3Payloads.AddRangeAsync(payloads);
            await context.SaveChangesAsync();
            report.Tier3PayloadsCount = payloads.Count;
            
        }

        #region Data Generation Methods


        /// <summary>
        /// Each Key gets only an issue date. The base is two years before now and the offset is 0
        /// to 729 days, since Next's upper bound is exclusive, so dates fall within the last two
        /// years and never after today.
        /// </summary>
        private List<Key> GenerateKeys(int count)
        {
            var keys = new List<Key>();
            // Read once, so every key in the batch shares the same base time.
            var baseDate = DateTime.Now.AddYears(-2);

            for (int i = 0; i < count; i++)
            {
                keys.Add(new Key
                {
                    IssueDate = baseDate.AddDays(_random.Next(0, 730)).ToString("yyyy-MM-dd")
                });
            }

            return keys;
        }

        /// <summary>
        /// Parents and templates are drawn with replacement, so with 100 rows some keys get several
        /// short titles and others none, and template names repeat. MaterialType is 1 to 5. Both
        /// the navigation and KeyId are set; KeyId is only meaningful if the keys were saved first.
        /// </summary>
        private List<ShortTitle> GenerateShortTitles(List<Key> keys, int count)
        {
            var shortTitles = new List<ShortTitle>();
            var templates = GetShortTitleTemplates();

            for (int i = 0; i < count; i++)
            {
                // Select random template and key
                var template = templates[_random.Next(templates.Count)];
                // keys must be non-empty here; SeedCoreDataAsync guarantees this by using the same
                // count for both lists.
                var key = keys[_random.Next(keys.Count)];
                
                shortTitles.Add(new ShortTitle
                {
                    NationalShortTitle = template,
                    MaterialType = _random.Next(1, 6),
                    Key = key,
                    KeyId = key.KeyId
                });
            }

            return shortTitles;
        }

        /// <summary>
        /// Every field is drawn independently: ALC 1–9, Classification 0–5, NATOOwnership 1–4,
        /// KeyUse 1–3, crypto duration 30–179 days. SupersessionDuration is drawn separately from
        /// the 30–364 day gap used for SupersessionDate, so the two need not agree. Register falls
        /// between 1,000,000,000 and int.MaxValue − 1, so it always has ten digits.
        /// </summary>
        private List<Edition> GenerateEditions(List<ShortTitle> shortTitles, int count)
        {
            var editions = new List<Edition>();
            var editionNames = GetEditionNames();

            for (int i = 0; i < count; i++)
            {
                var shortTitle = shortTitles[_random.Next(shortTitles.Count)];
                // Effective dates lie from today back to 364 days ago.
                var effectiveDate = DateTime.Now.AddDays(-_random.Next(0, 365));
                // Picking from this array gives the same range as Next(0, 6): 0 to 5.
                var classificationValues = new[] { 0, 1, 2, 3, 4, 5 };
                
                editions.Add(new Edition
                {
                    EditionName = editionNames[_random.Next(editionNames.Count)],
                    ALC = _random.Next(1, 10),
                    Classification = classificationValues[_random.Next(classificationValues.Length)],
                    NATOOwnership = _random.Next(1, 5),
                    KeyUse = _random.Next(1, 4),
                    EffectiveDate = effectiveDate.ToString("yyyy-MM-dd"),
                    SupersessionDate = effectiveDate.AddDays(_random.Next(30, 365)).ToString("yyyy-MM-dd"),
                    SupersessionDuration = _random.Next(30, 365).ToString(),
                    SupersessionUnits = 0, // Days
                    CryptoDuration = _random.Next(30, 180).ToString(),
                    CryptoUnits = 0, // Days
                    Register = _random.Next(1000000000, int.MaxValue),
                    ShortTitle = shortTitle,
                    ShortTitleId = shortTitle.ShortTitleId
                });
            }

            return editions;
        }

        /// <summary>
        /// Segments pick a random edition each, with replacement. UID is 1000–9998, so at larger
        /// volumes duplicate UIDs are likely. Effective dates lie up to 364 days back and
        /// expiration dates 1–364 days ahead, so every segment is current when created.
        /// EncryptedKeySize is drawn on its own and does not match the length of EncryptedKey.
        /// </summary>
        private List<Segment> GenerateSegments(List<Edition> editions, int count)
        {
            var segments = new List<Segment>();

            for (int i = 0; i < count; i++)
            {
                var edition = editions[_random.Next(editions.Count)];
                
                // TextID uses the loop index with at least four digits: i = 7 gives "TEXT_0007",
                // while i = 12345 gives "TEXT_12345", since D4 pads but never truncates.
                segments.Add(new Segment
                {
                    UID = _random.Next(1000, 9999),
                    KeySource = _random.Next(1, 100),
                    KeyStatus = _random.Next(1, 10),
                    KeyType = _random.Next(1, 20),
                    Number = _random.Next(1, 1000),
                    SegmentEffectiveDate = DateTime.Now.AddDays(-_random.Next(0, 365)).ToString("yyyy-MM-dd"),
                    SegmentExpirationDate = DateTime.Now.AddDays(_random.Next(1, 365)).ToString("yyyy-MM-dd"),
                    TextID = $"TEXT_{i:D4}",
                    EncryptorSegment = _random.Next(1, 10),
                    EncryptedKeySize = _random.Next(128, 2048),
                    EncryptedKey = GenerateRandomEncryptedKey(),
                    ContentEncoding = "UTF-8",
                    EncryptionType = _random.Next(1, 5),
                    SegmentHash = GenerateRandomSegmentHash(),
                    Edition = edition,
                    EditionId = edition.EditionId
                });
            }

            return segments;
        }

        // Helper methods

        private int GetRecordCountForVolume()
        {
            // Upper bounds are exclusive: Minimal gives 10–49, Small 100–499, Medium 1000–4999,
            // Large 10000–19999. Custom passes CustomRecordCount through unchanged, and any enum
            // value not listed falls back to 100.
            return _config.Volume switch
            {
                DataVolume.Minimal => _random.Next(10, 50),
                DataVolume.Small => _random.Next(100, 500),
                DataVolume.Medium => _random.Next(1000, 5000),
                DataVolume.Large => _random.Next(10000, 20000),
                DataVolume.Custom => _config.CustomRecordCount,
                _ => 100
            };
        }


        /// <summary>
        /// A fresh 15-entry list is built on each call; callers index into it with
        /// Next(templates.Count).
        /// </summary>
        private List<string> GetShortTitleTemplates()
        {
            return new List<string>
            {
                "TACTICAL COMMUNICATIONS SYSTEM",
                "STRATEGIC OPERATIONS PROTOCOL",
                "SUPPORT SYSTEMS INFRASTRUCTURE",
                "SECURITY ENCRYPTION MODULE",
                "NETWORK MANAGEMENT INTERFACE",
                "DATA PROCESSING UNIT",
                "COMMAND AND CONTROL",
                "INTELLIGENCE GATHERING",
                "SURVEILLANCE SYSTEM",
                "LOGISTICS TRACKING",
                "MAINTENANCE SCHEDULING",
                "TRAINING SIMULATION",
                "DOCUMENTATION MANAGEMENT",
                "QUALITY ASSURANCE",
                "COMPLIANCE MONITORING"
            };
        }

        /// <summary>
        /// A fresh 16-entry list per call, indexed randomly by GenerateEditions.
        /// </summary>
        private List<string> GetEditionNames()
        {
            return new List<string>
            {
                "EDITION ALPHA",
                "EDITION BRAVO",
                "EDITION CHARLIE",
                "EDITION DELTA",
                "EDITION ECHO",
                "EDITION FOXTROT",
                "EDITION GOLF",
                "EDITION HOTEL",
                "VERSION 1.0",
                "VERSION 2.0",
                "VERSION 3.0",
                "VERSION 4.0",
                "RELEASE A",
                "RELEASE B",
                "RELEASE C",
                "RELEASE D"
            };
        }

        /// <summary>
        /// Makes 32 to 255 random bytes and returns them as Base64, whose length is 4 × ceil(n /
        /// 3): 32 bytes give 44 characters, 255 bytes give 340. The bytes come from Random, not
        /// from a cryptographic generator.
        /// </summary>
        private string GenerateRandomEncryptedKey()
        {
            var keyBytes = new byte[_random.Next(32, 256)];
            _random.NextBytes(keyBytes);
            return Convert.ToBase64String(keyBytes);
        }

        /// <summary>
        /// 32 random bytes, not computed from any segment content.
        /// </summary>
        private byte[] GenerateRandomSegmentHash()
        {
            var hashBytes = new byte[32];
            _random.NextBytes(hashBytes);
            return hashBytes;
        }

        /// <summary>
        /// Writes one Key, one ShortTitle and one Edition with fixed values and no segments. Each
        /// is saved before the next is built so that its generated id can be copied into the
        /// child's foreign key field.
        /// </summary>
        private async Task SeedMinimalDataAsync(KeyContext context)
        {
            // Create a basic key for development first
            var key = new Key
            {
                IssueDate = DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd")
            };
            // The key is dated 30 days ago.
            await context.Keys.AddAsync(key);
            await context.SaveChangesAsync();
            
            // Create a basic short title with the key
            var shortTitle = new ShortTitle
            {
                NationalShortTitle = "DEVELOPMENT TEST DATA",
                MaterialType = 1,
                Key = key,
                KeyId = key.KeyId
            };
            await context.ShortTitles.AddAsync(shortTitle);
            await context.SaveChangesAsync();

            // Create a basic edition with the short title
            var edition = new Edition
            {
                EditionName = "TEST EDITION",
                ALC = 1,
                Classification = 1,
                NATOOwnership = 1,
                KeyUse = 1,
                EffectiveDate = DateTime.Now.ToString("yyyy-MM-dd"),
                SupersessionDate = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd"),
                SupersessionDuration = "30",
                SupersessionUnits = 0, // Days
                CryptoDuration = "30",
                CryptoUnits = 0, // Days
                Register = 1234567890,
                ShortTitle = shortTitle,
                ShortTitleId = shortTitle.ShortTitleId
            };
            await context.Editions.AddAsync(edition);
            // The edition's effective date is today and its supersession date is 30 days ahead,
            // matching the "30" duration strings.
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Writes the four core table counts into the report, counts short titles whose KeyId
        /// matches no key and editions whose ShortTitleId matches no short title, and loads one
        /// short title with its Edition and Key as an access test. The counts are not compared with
        /// the seeded counts. Any query failure becomes a single warning.
        /// </summary>
        private async Task ValidateDataIntegrityAsync(DatabaseReport report)
        {
            try
            {
                using var context = new KeyContext();
                
                // Check record counts
                var keyCount = await context.Keys.CountAsync();
                var shortTitleCount = await context.ShortTitles.CountAsync();
                var editionCount = await context.Editions.CountAsync();
                var segmentCount = await context.Segments.CountAsync();

                report.ValidationResults.Add($"Keys: {keyCount}");
                report.ValidationResults.Add($"ShortTitles: {shortTitleCount}");
                report.ValidationResults.Add($"Editions: {editionCount}");
                report.ValidationResults.Add($"Segments: {segmentCount}");

                // Check for orphaned records
                var orphanedShortTitles = await context.ShortTitles.Where(st => !context.Keys.Any(k => k.KeyId == st.KeyId)).CountAsync();
                if (orphanedShortTitles > 0)
                    report.Warnings.Add($"Found {orphanedShortTitles} orphaned short titles");

                var orphanedEditions = await context.Editions.Where(e => !context.ShortTitles.Any(st => st.ShortTitleId == e.ShortTitleId)).CountAsync();
                if (orphanedEditions > 0)
                    report.Warnings.Add($"Found {orphanedEditions} orphaned editions");

                // Test basic data access
                var testData = await context.ShortTitles
                    .Include(st => st.Edition)
                    .Include(st => st.Key)
                    .FirstOrDefaultAsync();
                
                if (testData != null)
                    report.ValidationResults.Add("Data access test: SUCCESS");
                else
                    report.Warnings.Add("Data access test: FAILED - no data returned");
            }
            catch (Exception ex)
            {
                report.Warnings.Add($"Validation failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds a plain-text summary from the report and writes it next to the executable.
        /// Duration uses the EndTime set just before this call.
        /// </summary>
        private void GenerateDatabaseReport(DatabaseReport report)
        {
            // Validation results and warnings are joined with "\n" whatever the platform's line
            // ending; empty lists leave blank sections.
            var reportContent = $@"
Database Management Report
=======================
Environment: {report.Environment}
Data Version: {report.DataVersion}
Database Path: {report.DatabasePath}
Start Time: {report.StartTime:yyyy-MM-dd HH:mm:ss}
End Time: {report.EndTime:yyyy-MM-dd HH:mm:ss}
Duration: {report.Duration.TotalMilliseconds}ms
Success: {report.Success}

Records Created:
- Keys: {report.KeysCount}
- ShortTitles: {report.ShortTitlesCount}
- Editions: {report.EditionsCount}
- Segments: {report.SegmentsCount}
- MissionPlans: {report.MissionPlansCount}
- Tier3Payloads: {report.Tier3PayloadsCount}

Validation Results:
{string.Join("\n", report.ValidationResults)}

Warnings:
{string.Join("\n", report.Warnings)}

{
    (report.Success 
        ? "DATABASE INITIALIZATION COMPLETED SUCCESSFULLY" 
        : $"DATABASE INITIALIZATION FAILED: {report.ErrorMessage}")
}
";

            try
            {
                // The name carries a timestamp to the second in the form yyyyMMdd_HHmmss, so two
                // runs within the same second write to the same file, and WriteAllText overwrites
                // it. A read-only application folder makes the write fail silently.
                var reportPath = Path.Combine(AppContext.BaseDirectory, $"database_report_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                File.WriteAllText(reportPath, reportContent);
            }
            catch (Exception)
            {
                // Report generation is optional
            }
        }

        /// <summary>
        /// Mission names repeat because they are drawn from 12 entries, while EquipmentProfile is
        /// unique per batch: i = 0 gives "EQUIPMENT_000" and i = 42 gives "EQUIPMENT_042".
        /// </summary>
        private List<MissionPlan> GenerateMissionPlans(int count)
        {
            var missionPlans = new List<MissionPlan>();
            var missionNames = GetMissionNames();

            for (int i = 0; i < count; i++)
            {
                missionPlans.Add(new MissionPlan
                {
                    MissionName = missionNames[_random.Next(missionNames.Count)],
                    EquipmentProfile = $"EQUIPMENT_{i:D3}"
                });
            }

            return missionPlans;
        }

        private List<string> GetMissionNames()
        {
            return new List<string>
            {
                "OPERATION ALPHA",
                "OPERATION BRAVO",
                "OPERATION CHARLIE",
                "OPERATION DELTA",
                "MISSION ONE",
                "MISSION TWO",
                "MISSION THREE",
                "MISSION FOUR",
                "PROJECT A",
                "PROJECT B",
                "PROJECT C",
                "PROJECT D"
            };
        }

        /// <summary>
        /// Version is NextDouble × 4 + 1, a value in [1, 5), rounded to two places; a draw of 0.5
        /// gives 3.0, and draws of 0.99875 or more round up to 5.00. Timestamps lie within the last
        /// 1440 minutes, that is, one day, in local time with no offset.
        /// </summary>
        private List<Tier3Payload> GenerateTier3Payloads(int count)
        {
            var payloads = new List<Tier3Payload>();

            for (int i = 0; i < count; i++)
            {
                payloads.Add(new Tier3Payload
                {
                    Version = Math.Round(_random.NextDouble() * 4 + 1, 2),
                    Timestamp = DateTime.Now.AddMinutes(-_random.Next(0, 1440)).ToString("yyyy-MM-ddTHH:mm:ss"),
                    Origin = GetRandomOrigin(),
                    Destination = GetRandomDestination()
                });
            }

            return payloads;
        }

        /// <summary>
        /// One of five fixed names, chosen uniformly; the array is rebuilt on each call.
        /// </summary>
        private string GetRandomOrigin()
        {
            var origins = new[] { "SYSTEM", "USER", "API", "BATCH", "SCHEDULED" };
            return origins[_random.Next(origins.Length)];
        }

        /// <summary>
        /// One of five fixed names, chosen uniformly, like GetRandomOrigin.
        /// </summary>
        private string GetRandomDestination()
        {
            var destinations = new[] { "DATABASE", "FILE", "NETWORK", "CACHE", "BACKUP" };
            return destinations[_random.Next(destinations.Length)];
        }


        /// <summary>
        /// Adds 500 keys and 1000 short titles only. None of these counts are written to the
        /// report, so KeysCount and ShortTitlesCount reflect just the core seeding.
        /// </summary>
        private async Task SeedProductionDataAsync(DatabaseReport report)
        {
            // Additional production-specific data
            using var context = new KeyContext();
            
            // Saved before the short titles are generated so the keys' ids are filled in for the
            // KeyId copies below.
            var productionKeys = GenerateProductionKeys(500);
            await context.Keys.AddRangeAsync(productionKeys);
            await context.SaveChangesAsync();
            
            var productionShortTitles = GenerateProductionShortTitles(productionKeys, 1000);
            await context.ShortTitles.AddRangeAsync(productionShortTitles);
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Issue dates reach back up to 1824 days, about five years, from now.
        /// </summary>
        private List<Key> GenerateProductionKeys(int count)
        {
            var keys = new List<Key>();
            var baseDate = DateTime.Now;

            for (int i = 0; i < count; i++)
            {
                keys.Add(new Key
                {
                    IssueDate = baseDate.AddDays(-_random.Next(0, 1825)).ToString("yyyy-MM-dd")
                });
            }

            return keys;
        }

        /// <summary>
        /// Follows the same pattern as GenerateShortTitles: random key and template with
        /// replacement, MaterialType 1–5. With 1000 titles over 500 keys, each key averages two
        /// titles.
        /// </summary>
        private List<ShortTitle> GenerateProductionShortTitles(List<Key> keys, int count)
        {
            var shortTitles = new List<ShortTitle>();
            var templates = GetProductionShortTitleTemplates();

            for (int i = 0; i < count; i++)
            {
                var template = templates[_random.Next(templates.Count)];
                var key = keys[_random.Next(keys.Count)];
                
                shortTitles.Add(new ShortTitle
                {
                    NationalShortTitle = template,
                    MaterialType = _random.Next(1, 6),
                    Key = key,
                    KeyId = key.KeyId
                });
            }

            return shortTitles;
        }

        /// <summary>
        /// A separate 15-entry list from GetShortTitleTemplates, used only for the production rows.
        /// </summary>
        private List<string> GetProductionShortTitleTemplates()
        {
            return new List<string>
            {
                "GLOBAL COMMUNICATIONS SYSTEM",
                "NATIONAL SECURITY PROTOCOL",
                "DEFENSE NETWORK INFRASTRUCTURE",
                "INTELLIGENCE ANALYSIS PLATFORM",
                "TACTICAL OPERATIONS CENTER",
                "STRATEGIC COMMAND INTERFACE",
                "LOGISTICS MANAGEMENT SYSTEM",
                "MAINTENANCE TRACKING PLATFORM",
                "TRAINING SIMULATION ENVIRONMENT",
                "DOCUMENTATION CONTROL SYSTEM",
                "QUALITY ASSURANCE FRAMEWORK",
                "COMPLIANCE MONITORING TOOL",
                "RISK ASSESSMENT PLATFORM",
                "PERFORMANCE ANALYSIS SYSTEM",
                "SECURITY AUDIT FRAMEWORK"
            };
        }

        /// <summary>
        /// Public method to reset database (can be called from XAML or other components)
        /// </summary>
        public async Task<bool> ResetDatabaseAsync()
        {
            // Clears the tables whatever the configured environment, Production included. True
            // only when ClearDatabaseAsync added no warning.
            try
            {
                // A throwaway report, used only to collect the warning that signals a failed
                // clear.
                var report = new DatabaseReport { StartTime = DateTime.Now };
                await ClearDatabaseAsync(report);
                // ClearDatabaseAsync records a failed clear as a warning instead of throwing.
                return report.Warnings.Count == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets database statistics for reporting
        /// </summary>
        public async Task<Dictionary<string, int>> GetDatabaseStatisticsAsync()
        {
            // Counts are added in order, so a failure part-way returns the entries gathered so
            // far; if the MissionPlans table is missing, the dictionary holds just the first four.
            // Callers can't assume all six keys are present.
            var stats = new Dictionary<string, int>();
            
            try
            {
                using var context = new KeyContext();
                
                stats["Keys"] = await context.Keys.CountAsync();
                stats["ShortTitles"] = await context.ShortTitles.CountAsync();
                stats["Editions"] = await context.Editions.CountAsync();
                stats["Segments"] = await context.Segments.CountAsync();
                stats["MissionPlans"] = await context.MissionPlans.CountAsync();
                stats["Tier3Payloads"] = await context.Tier3Payloads.CountAsync();
            }
            catch (Exception)
            {
            }
            
            return stats;
        }

        /// <summary>
        /// Validates database integrity and returns true if valid
        /// </summary>
        public async Task<bool> ValidateDatabaseIntegrityAsync()
        {
            // True when the database connects and three count queries succeed; the counts are not
            // inspected, so an empty database passes. False on no connection or any exception,
            // such as a missing table.
            try
            {
                using var context = new KeyContext();
                
                // Check if database is accessible
                if (!await context.Database.CanConnectAsync())
                    return false;
                
                // Basic integrity checks
                var keyCount = await context.Keys.CountAsync();
                var shortTitleCount = await context.ShortTitles.CountAsync();
                var editionCount = await context.Editions.CountAsync();
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a backup of the current database
        /// </summary>
        public async Task<bool> BackupDatabaseAsync(string backupPath)
        {
            // Nothing is awaited, so the copy runs synchronously on the caller's thread. False
            // when the live database file doesn't exist or any step throws.
            try
            {
                var dbPath = GetDatabasePath();
                if (!File.Exists(dbPath))
                    return false;
                
                // A bare file name gives an empty directory, which means the current working
                // directory and is not created.
                var backupDir = Path.GetDirectoryName(backupPath);
                if (!string.IsNullOrEmpty(backupDir) && !Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                }
                
                // An existing backup is replaced.
                Infrastructure.Services.DatabaseDedupService.CopyDatabaseFile(dbPath, backupPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a backup with timestamp in the Backups directory
        /// </summary>
        public async Task<string?> BackupDatabaseWithTimestampAsync(string? backupDirectory = null)
        {
            // Copies the live database to keys_backup_<yyyyMMdd_HHmmss>.db in backupDirectory, or
            // else in a Backups folder next to the database, and returns the new path. Returns
            // null when the database file is missing or anything fails.
            try
            {
                var dbPath = GetDatabasePath();
                if (!File.Exists(dbPath))
                    return null;
                
                // Create backups directory if it doesn't exist
                var baseDir = Path.GetDirectoryName(dbPath) ?? "";
                var backupDir = Path.Combine(baseDir, "Backups");
                // Only null selects the default; an empty string is used as given, and creating a
                // directory from it throws, which ends in the null return.
                var targetDir = backupDirectory ?? backupDir;
                
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }
                
                // Generate timestamped filename
                var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                var backupFileName = $"keys_backup_{timestamp}.db";
                var backupPath = Path.Combine(targetDir, backupFileName);
                
                // Copy the database to backup location
                Infrastructure.Services.DatabaseDedupService.CopyDatabaseFile(dbPath, backupPath);
                
                return backupPath;
            }
            catch (Exception)
            {
                // Backup is optional, don't fail the operation
                return null;
            }
        }

        /// <summary>
        /// Securely deletes the current database by overwriting it before removal
        /// </summary>
        public async Task<bool> SecureDeleteDatabaseAsync()
        {
            // Targets whatever GetDatabasePath resolves, including KeyContext's override.
            return await SecureDeleteDatabaseAsync(GetDatabasePath());
        }

        /// <summary>
        /// Marks a database file for secure deletion on next application startup.
        /// </summary>
        public bool MarkDatabaseForDeletion(string dbPath)
        {
            // The flag is written next to the database and holds its full path as text.
            // ProcessPendingDatabaseDeletion reads the flag only from the default
            // LocalApplicationData folder, so the two meet when the database lives there. Writing
            // overwrites any earlier flag, so each folder holds one pending path at a time.
            try
            {
                // Create/overwrite the flag file with the database path
                var flagFilePath = Path.Combine(Path.GetDirectoryName(dbPath) ?? "", DELETE_FLAG_FILE);
                File.WriteAllText(flagFilePath, dbPath);
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Launches the watcher process that deletes the database, then exits the application
        /// </summary>
        public bool MarkDatabaseForDeletionAndShutdown(string dbPath)
        {
            // Hands deletion to a separate executable and terminates this process. Returns false
            // without exiting when the path is empty, the file is missing, no watcher is found, or
            // the watcher fails to start or exits within a second.
            try
            {
                if (string.IsNullOrEmpty(dbPath))
                {
                    return false;
                }
                
                // Check if database file exists
                if (!File.Exists(dbPath))
                {
                    return false;
                }
                
                // Get current process ID to pass to watcher
                var currentProcessId = Process.GetCurrentProcess().Id;
                
                // Find the watcher executable
                var watcherExePath = FindWatcherExecutable();
                if (string.IsNullOrEmpty(watcherExePath))
                {
                    return false;
                }
                
                // Launch watcher process with both database path and main PID
                var watcherProcessInfo = new ProcessStartInfo
                {
                    FileName = watcherExePath,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // ArgumentList passes each value as one argument, so a path containing spaces is
                // not split.
                watcherProcessInfo.ArgumentList.Add(dbPath);
                watcherProcessInfo.ArgumentList.Add(currentProcessId.ToString());
                
                // Process.Start can return null, which the check below treats as failure.
                var watcherProcess = Process.Start(watcherProcessInfo);
                
                // Wait a moment for watcher to initialize
                Thread.Sleep(1000);
                
                // Check if watcher is running
                if (watcherProcess == null || watcherProcess.HasExited)
                {
                    try { watcherProcess?.Kill(); } catch { }
                    return false;
                }
                
                // Exit main application
                Environment.Exit(0);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Finds the watcher executable in the expected location
        /// </summary>
        private string? FindWatcherExecutable()
        {
            // Tries four candidate paths in a fixed order and returns the first that exists:
            // beside the application, in a win-x64 subfolder, higher up the directory tree, and in
            // the watcher project's Debug build output. Returns null if none exists or a path call
            // throws.
            try
            {
                // Primary location: same directory as main app (for single-file deployment)
                var appDir = AppContext.BaseDirectory;
                var watcherPath = Path.Combine(appDir, WATCHER_EXE_NAME);
                
                if (File.Exists(watcherPath))
                {
                    return watcherPath;
                }
                
                // Alternative location: win-x64 subdirectory (for publish output)
                watcherPath = Path.Combine(appDir, "win-x64", WATCHER_EXE_NAME);
                if (File.Exists(watcherPath))
                {
                    return watcherPath;
                }
                
                // Search up the directory tree for published output locations
                var rootDir = Directory.GetParent(appDir)?.Parent?.Parent?.FullName;
                if (!string.IsNullOrEmpty(rootDir))
                {
                    // Check for single-file watcher in other possible locations
                    watcherPath = Path.Combine(rootDir, WATCHER_EXE_NAME);
                    if (File.Exists(watcherPath))
                    {
                        return watcherPath;
                    }
                }
                
                // Check build output directory for local testing
                var buildDir = Path.GetFullPath(Path.Combine(appDir, "..", "..", ".."));
                watcherPath = Path.Combine(buildDir, "DatabaseCleanupWatcher", "bin", "Debug", "net8.0", "win-x64", WATCHER_EXE_NAME);
                if (File.Exists(watcherPath))
                {
                    return watcherPath;
                }
                
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks for pending database deletion and performs it.
        /// Should be called at application startup before database initialization.
        /// </summary>
        public bool ProcessPendingDatabaseDeletion()
        {
            // Returns true only when a flagged file was found and PerformSecureDelete succeeded. A
            // flag that is empty or names a file that no longer exists is removed and yields
            // false. It runs without closing connections, so it depends on being called before any
            // KeyContext opens the file.
            try
            {
                // Look for the flag file in AppData
                var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ReceivedKeyProcessorApp");
                // Only this folder is checked, whatever folder MarkDatabaseForDeletion wrote its
                // flag into.
                var flagFilePath = Path.Combine(appDataFolder, DELETE_FLAG_FILE);
                
                if (!File.Exists(flagFilePath))
                {
                    return false;
                }
                
                // Read the database path from flag file
                var dbPath = File.ReadAllText(flagFilePath);
                
                // Validate the path
                if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
                {
                    // Removing the stale flag stops the same check from repeating on every
                    // startup.
                    File.Delete(flagFilePath);
                    return false;
                }
                
                // Perform secure deletion
                var result = PerformSecureDelete(dbPath);
                
                // Clean up flag file regardless of deletion result
                if (File.Exists(flagFilePath))
                {
                    // The flag goes even when the deletion failed, so a failed deletion is not
                    // retried on the next startup.
                    File.Delete(flagFilePath);
                }
                
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Performs the actual secure deletion of a database file.
        /// </summary>
        private bool PerformSecureDelete(string dbPath)
        {
            // The synchronous counterpart of SecureDeleteDatabaseAsync, without the
            // connection-closing step. False if the file is missing or any write or delete throws,
            // for example when another handle still holds it.
            try
            {
                if (!File.Exists(dbPath))
                    return false;
                
                // First, overwrite the file with zeros to prevent data recovery
                using (var stream = new FileStream(dbPath, FileMode.Open, FileAccess.Write))
                {
                    // The length is read once, before the passes; FileMode.Open does not truncate,
                    // so each pass overwrites exactly the original bytes.
                    var fileInfo = new FileInfo(dbPath);
                    var zeroBuffer = new byte[65536];
                    
                    // Multiple passes with zeros
                    for (int passes = 3, pass = 0; pass < passes; pass++)
                    {
                        stream.Seek(0, SeekOrigin.Begin);
                        long remaining = fileInfo.Length;
                        
                        while (remaining > 0)
                        {
                            // A 150,000-byte file is written as 65,536, then 65,536, then 18,928
                            // bytes on each pass, which brings remaining to zero.
                            int toWrite = (int)Math.Min(zeroBuffer.Length, remaining);
                            stream.Write(zeroBuffer, 0, toWrite);
                            remaining -= toWrite;
                        }
                        
                        // Flush() hands the buffered bytes to the operating system; it does not
                        // request that they be written through to the physical disk.
                        stream.Flush();
                        
                        // Small delay between passes
                        Thread.Sleep(10);
                    }
                }
                
                // Delete the main database file
                File.Delete(dbPath);
                
                // Also handle WAL and SHM files if they exist
                var walFile = dbPath + "-wal";
                // The -wal and -shm companions are deleted without being overwritten first.
                var shmFile = dbPath + "-shm";
                
                if (File.Exists(walFile))
                {
                    File.Delete(walFile);
                }
                
                if (File.Exists(shmFile))
                {
                    File.Delete(shmFile);
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Force closes all database connections from this application to allow secure deletion.
        /// This should be called from the main application before attempting secure deletion.
        /// </summary>
        public void CloseAllDatabaseConnections()
        {
            // Blocks the calling thread for about half a second in the normal path. Only
            // connections from this process are affected; handles held by other processes stay
            // open.
            try
            {
                // Pooled connections keep the file open until the pool is cleared; unreferenced
                // SQLite connections keep a lock on it until their finalizers run. The second
                // Collect reclaims objects that the finalizers released, so the file can then be
                // opened for writing and deleted.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect(); // Second pass to clean up any connections released by the first GC
                
                // Small delay to ensure all connections are fully released
                Thread.Sleep(500);
            }
            catch (Exception)
            {
                // Fallback: try basic GC without delay
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Securely deletes a database file by overwriting it before removal
        /// </summary>
        /// <param name="dbPath">Path to the database file to delete</param>
        /// <returns>True if successful, false otherwise</returns>
        public async Task<bool> SecureDeleteDatabaseAsync(string dbPath)
        {
            // Releases this process's connections, zeroes the file in three passes, deletes it,
            // then deletes any -wal and -shm companions. Returns false for an empty or missing
            // path or on any exception. An exception after writing begins can leave the file
            // partly or fully zeroed yet still present.
            try
            {
                if (string.IsNullOrEmpty(dbPath))
                {
                    return false;
                }
                
                if (!File.Exists(dbPath))
                {
                    return false;
                }

                // STEP 1: Force close all SQLite connections first to release file locks
                CloseAllDatabaseConnections();
                
                // Extra delay to ensure all connections are properly closed
                await Task.Delay(500);
                
                // STEP 2: First, overwrite the file with zeros to prevent data recovery
                using (var stream = new FileStream(dbPath, FileMode.Open, FileAccess.Write))
                {
                    // Get the current file length
                    var fileInfo = new FileInfo(dbPath);
                    // Captured before the passes so every pass covers the same range even while
                    // writes are under way.
                    var originalLength = fileInfo.Length;
                    
                    // Overwrite with zeros multiple times
                    var zeroBuffer = new byte[65536];
                    var passes = 3; // Triple overwrite
                    
                    for (int pass = 0; pass < passes; pass++)
                    {
                        // Seek to beginning
                        stream.Seek(0, SeekOrigin.Begin);
                        
                        // Write zeros in chunks
                        long remaining = originalLength;
                        while (remaining > 0)
                        {
                            int toWrite = (int)Math.Min(zeroBuffer.Length, remaining);
                            // The same chunking as PerformSecureDelete: a 100,000-byte file takes
                            // one 65,536-byte write and one 34,464-byte write per pass.
                            await stream.WriteAsync(zeroBuffer, 0, toWrite);
                            remaining -= toWrite;
                        }
                        
                        // Flush each pass
                        await stream.FlushAsync();
                        
                        // Small delay between passes
                        await Task.Delay(10);
                    }
                }
                
                // Now delete the file
                File.Delete(dbPath);
                
                // Also delete any WAL (Write-Ahead Logging) files
                var walFile = dbPath + "-wal";
                // Like PerformSecureDelete, the companions are removed without being overwritten.
                var shmFile = dbPath + "-shm";
                
                if (File.Exists(walFile))
                {
                    File.Delete(walFile);
                }
                
                if (File.Exists(shmFile))
                {
                    File.Delete(shmFile);
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Marks the current database for deletion and releases database connections
        /// </summary>
        /// <param name="dbPath">Path to the database file to delete</param>
        /// <returns>True if successful, false otherwise</returns>
        public async Task<bool> SecureDeleteCurrentDatabaseAsync(string dbPath)
        {
            // Deletes nothing itself: it writes the flag file and releases this process's
            // connections, leaving the actual deletion to ProcessPendingDatabaseDeletion on a
            // later startup. False for an empty or missing path or when the flag can't be written.
            // Nothing is awaited, so it completes synchronously.
            try
            {
                if (string.IsNullOrEmpty(dbPath))
                {
                    return false;
                }
                
                if (!File.Exists(dbPath))
                {
                    return false;
                }
                
                // Mark for deletion
                if (!MarkDatabaseForDeletion(dbPath))
                {
                    return false;
                }
                
                // Close all database connections to release file locks
                CloseAllDatabaseConnections();
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the current database path
        /// </summary>
        /// <returns>Path to the current database file</returns>
        public string GetCurrentDatabasePath()
        {
            // A public way to reach the protected virtual resolver, so a subclass's override of
            // GetDatabasePath applies here too.
            return GetDatabasePath();
        }

        public async Task<bool> RestoreDatabaseAsync(string backupPath)
        {
            // Only the backup's existence is checked; the live database file need not exist, and
            // its folder is not created here. False on any exception from the copy.
            try
            {
                var dbPath = GetDatabasePath();
                if (!File.Exists(backupPath))
                    return false;
                
                // The backup's pages replace the database's through SQLite, so open connections
                // and the -wal file see the restored data.
                Infrastructure.Services.DatabaseDedupService.CopyDatabaseFile(backupPath, dbPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Configuration Classes

        /// <summary>
        /// Options for InitializeDatabaseAsync. Environment defaults to Development, the enum's
        /// first member. CustomRecordCount is used only when Volume is Custom. DataVersion is
        /// copied into the report and is not otherwise used.
        /// </summary>
        public class DatabaseConfig
        {
            public EnvironmentMode Environment { get; set; }
            public DataVolume Volume { get; set; } = DataVolume.Small;
            public int CustomRecordCount { get; set; } = 100;
            public bool IncludeTestData { get; set; } = true;
            public bool ValidateRelationships { get; set; } = true;
            public bool GenerateReports { get; set; } = true;
            public string DataVersion { get; set; } = "1.0.0";
        }

        /// <summary>
        /// Shared across the steps of one run; each step fills in its own fields. Counts for steps
        /// that did not run stay 0. Until EndTime is set it holds DateTime.MinValue, so Duration is
        /// hugely negative. Warnings also act as the failure signal for ResetDatabaseAsync.
        /// </summary>
        public class DatabaseReport
        {
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            /// <summary>
            /// Derived on every read: a run from 10:00:00.000 to 10:00:02.500 gives 2,500 ms.
            /// </summary>
            public TimeSpan Duration => EndTime - StartTime;
            public bool Success { get; set; }
            public string ErrorMessage { get; set; } = "";
            
            public int KeysCount { get; set; }
            public int ShortTitlesCount { get; set; }
            public int EditionsCount { get; set; }
            public int SegmentsCount { get; set; }
            public int MissionPlansCount { get; set; }
            public int Tier3PayloadsCount { get; set; }
            
            public List<string> ValidationResults { get; set; } = new List<string>();
            public List<string> Warnings { get; set; } = new List<string>();
            
            public EnvironmentMode Environment { get; set; }
            public string DatabasePath { get; set; } = "";
            public string DataVersion { get; set; } = "";
        }
        
        /// <summary>
        /// Only Production changes behaviour: it skips clearing and adds the production seed.
        /// Development, Testing and Staging are treated alike.
        /// </summary>
        public enum EnvironmentMode
        {
            Development,
            Testing,
            Staging,
            Production
        }
        
        /// <summary>
        /// Mapped to record counts by GetRecordCountForVolume; Custom takes its count from
        /// DatabaseConfig.CustomRecordCount.
        /// </summary>
        public enum DataVolume
        {
            Minimal,
            Small,
            Medium,
            Large,
            Custom
        }
        

        #endregion

    }
}
