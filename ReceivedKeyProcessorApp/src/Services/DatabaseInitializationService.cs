/*
 * Fills an Entity Framework Core key database with randomly generated sample rows and reports what
 * it did. InitializeDatabaseAsync runs a fixed sequence: check the connection and apply pending
 * migrations, wipe the tables outside production, seed a parent-to-child chain of keys, short
 * titles, editions and segments, add optional test, performance or production rows, validate, and
 * write a text report. Each step opens and disposes its own KeyContext, so data passes between
 * steps only through the database and through the lists a step builds for itself. One
 * SeedingReport travels through the steps, collecting counts, validation lines and warnings.
 * QuickInitializeAsync, ResetDatabaseAsync and the statistics and integrity methods are lighter
 * standalone entry points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services
{
    public class DatabaseInitializationService
    {
        private readonly SeedingConfiguration _config;
        /// <summary>
        /// Every generated value in this class comes from Random.Shared, which can be used from
        /// several threads; it takes no seed, so each run produces different data.
        /// </summary>
        private readonly Random _random;
        private readonly object _seedingLock = new object();

        /// <summary>
        /// The defaults describe a development run at Small volume, with test data on, performance
        /// data off, and both validation and the report file enabled.
        /// </summary>
        public class SeedingConfiguration
        {
            /// <summary>
            /// Outside Production the tables are cleared before seeding. In Production nothing is
            /// cleared, and a further 500 keys and 1000 short titles are added after the core data.
            /// </summary>
            public EnvironmentMode Environment { get; set; } = EnvironmentMode.Development;
            public DataVolume Volume { get; set; } = DataVolume.Small;
            /// <summary>
            /// Read only when Volume is Custom. A value of zero or less makes every core generation
            /// loop run zero times, so no core rows are added.
            /// </summary>
            public int CustomRecordCount { get; set; } = 100;
            public bool IncludeTestData { get; set; } = true;
            public bool IncludePerformanceData { get; set; } = false;
            public bool ValidateRelationships { get; set; } = true;
            public bool GenerateReports { get; set; } = true;
            /// <summary>
            /// Only copied into the report; no seeding step reads it.
            /// </summary>
            public string DataVersion { get; set; } = "1.0.0";
            public bool EnableConcurrentSeeding { get; set; } = false;
        }

        public enum EnvironmentMode
        {
            Development,
            Testing,
            Staging,
            Production
        }

        public enum DataVolume
        {
            Minimal,
            Small,
            Medium,
            Large,
            Custom
        }

        public class SeedingReport
        {
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            /// <summary>
            /// Computed on every read from whatever EndTime holds at that moment.
            /// </summary>
            public TimeSpan Duration => EndTime - StartTime;
            public bool Success { get; set; }
            public string ErrorMessage { get; set; } = "";

            public int KeysSeeded { get; set; }
            public int ShortTitlesSeeded { get; set; }
            public int EditionsSeeded { get; set; }
            public int SegmentsSeeded { get; set; }
            /// <summary>
            /// Set only by the test-data step, so it stays 0 when IncludeTestData is off. Payloads
            /// and performance or production rows have no counter in the report.
            /// </summary>
            public int MissionPlansSeeded { get; set; }

            public EnvironmentMode Environment { get; set; }
            public List<string> ValidationResults { get; set; } = new List<string>();
            /// <summary>
            /// Non-fatal problems. ClearDatabaseAsync and ValidateDataIntegrityAsync add entries
            /// here instead of throwing.
            /// </summary>
            public List<string> Warnings { get; set; } = new List<string>();
            public string DatabasePath { get; set; } = "";
            public string DataVersion { get; set; } = "";
        }

        /// <summary>
        /// A null config falls back to a SeedingConfiguration with every default.
        /// </summary>
        public DatabaseInitializationService(SeedingConfiguration config = null)
        {
            _config = config ?? new SeedingConfiguration();
            _random = Random.Shared;
        }

        /// <summary>
        /// An exception from any step skips the remaining steps, including the report file, and
        /// comes back as Success false with its message. Clearing and validation catch their own
        /// errors as warnings, so neither of them can stop the run.
        /// </summary>
        public async Task<SeedingReport> InitializeDatabaseAsync()
        {
            var report = new SeedingReport
            {
                StartTime = DateTime.Now,
                Environment = _config.Environment,
                DataVersion = _config.DataVersion
            };

            try
            {
                report.DatabasePath = GetDatabasePath();

                // Runs first because it creates the database folder and brings the schema up to
                // date before anything is deleted or inserted.
                await EnsureDatabaseConnectivityAsync(report);
                if (_config.Environment != EnvironmentMode.Production)
                {
                    await ClearDatabaseAsync(report);
                }
                await SeedCoreDataAsync(report);
                await SeedAdditionalDataAsync(report);
                if (_config.ValidateRelationships)
                {
                    await ValidateDataIntegrityAsync(report);
                }
                report.Success = true;
                // The report is written once Success and EndTime hold the run's outcome.
                report.EndTime = DateTime.Now;
                if (_config.GenerateReports)
                {
                    GenerateSeedingReport(report);
                }
            }
            catch (Exception ex)
            {
                report.Success = false;
                report.ErrorMessage = ex.Message;
            }

            // Set again here so a failed run also gets an EndTime; on success it replaces the
            // earlier value.
            report.EndTime = DateTime.Now;
            return report;
        }

        /// <summary>
        /// Unlike the full run, this never clears data. It migrates if needed and seeds one key,
        /// short title and edition only when the Keys table is empty, so repeated calls add nothing
        /// once any key exists. Any exception yields false.
        /// </summary>
        public async Task<bool> QuickInitializeAsync()
        {
            try
            {
                using var context = new KeyContext();

                if (context.Database.GetPendingMigrations().Any())
                {
                    await context.Database.MigrateAsync();
                }

                if (!await context.Keys.AnyAsync())
                {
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
        /// Every failure, including the explicit connection check, is rethrown with a "Database
        /// connectivity failed" prefix, and InitializeDatabaseAsync then stores that text in
        /// ErrorMessage.
        /// </summary>
        private async Task EnsureDatabaseConnectivityAsync(SeedingReport report)
        {
            try
            {
                var dbPath = GetDatabasePath();
                var dbDirectory = Path.GetDirectoryName(dbPath);

                // For a bare file name such as the fallback keys.db, Path.GetDirectoryName returns
                // an empty string, so no folder is created.
                if (!string.IsNullOrEmpty(dbDirectory) && !Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }

                using var context = new KeyContext();
                if (!await context.Database.CanConnectAsync())
                {
                    throw new Exception("Cannot connect to database");
                }

                if (context.Database.GetPendingMigrations().Any())
                {
                    await context.Database.MigrateAsync();
                }

                var keyCount = await context.Keys.CountAsync();

            }
            catch (Exception ex)
            {
                throw new Exception($"Database connectivity failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Returns keys.db under the application base directory, or the bare name if combining
        /// throws. The result serves folder creation and the report; KeyContext is constructed
        /// without it.
        /// </summary>
        private string GetDatabasePath()
        {
            try
            {
                return Path.Combine(AppContext.BaseDirectory, "keys.db");
            }
            catch
            {
                return "keys.db";
            }
        }

        /// <summary>
        /// Sends raw SQLite statements. Foreign-key enforcement is off during the deletes so
        /// references cannot make them fail, then is switched back on, and VACUUM reclaims the
        /// freed file space.
        /// </summary>
        private async Task ClearDatabaseAsync(SeedingReport report)
        {
            try
            {
                using var context = new KeyContext();

                await context.Database.ExecuteSqlRawAsync("PRAGMA foreign_keys = OFF");

                // Child tables go before their parents (segments, editions, short titles, keys),
                // followed by the mission plan and payload tables.
                await context.Database.ExecuteSqlRawAsync("DELETE FROM Segments");
                await context.Database.ExecuteSqlRawAsync("DELETE FROM Editions");
                await context.Database.ExecuteSqlRawAsync("DELETE FROM ShortTitles");
                await context.Database.ExecuteSqlRawAsync("DELETE FROM Keys");
                await context.Database.ExecuteSqlRawAsync("DELETE FROM MissionPlans");
                await context.Database.ExecuteSqlRawAsync("DELETE FROM Tier3Payloads");

                await context.Database.ExecuteSqlRawAsync("PRAGMA foreign_keys = ON");
                await context.Database.ExecuteSqlRawAsync("VACUUM");

            }
            catch (Exception ex)
            {
                // A failed clear is only recorded as a warning, so seeding then adds to whatever
                // rows survived.
                report.Warnings.Add($"Database clearing failed: {ex.Message}");
            }
        }

        /// <summary>
        /// One record count, drawn once, sizes all four levels: if Small draws 250, then 250 keys,
        /// 250 short titles, 250 editions and 250 segments are added. Each level is saved before
        /// the next is generated from it. Each child picks a random parent, so some parents get
        /// several children and others none. Exceptions are not caught here and end the whole run.
        /// </summary>
        private async Task SeedCoreDataAsync(SeedingReport report)
        {
            var recordCount = GetRecordCountForVolume();

            using var context = new KeyContext();

            var keys = GenerateKeys(recordCount);
            await context.Keys.AddRangeAsync(keys);
            await context.SaveChangesAsync();
            report.KeysSeeded = keys.Count;

            var shortTitles = GenerateShortTitles(keys, recordCount);
            await context.ShortTitles.AddRangeAsync(shortTitles);
            await context.SaveChangesAsync();
            report.ShortTitlesSeeded = shortTitles.Count;

            var editions = GenerateEditions(shortTitles, recordCount);
            await context.Editions.AddRangeAsync(editions);
            await context.SaveChangesAsync();
            report.EditionsSeeded = editions.Count;

            var segments = GenerateSegments(editions, recordCount);
            await context.Segments.AddRangeAsync(segments);
            await context.SaveChangesAsync();
            report.SegmentsSeeded = segments.Count;
        }

        /// <summary>
        /// The three additions are independent, so any combination of them can run, each in its own
        /// context.
        /// </summary>
        private async Task SeedAdditionalDataAsync(SeedingReport report)
        {
            if (_config.IncludeTestData)
            {
                await SeedTestDataAsync(report);
            }

            if (_config.IncludePerformanceData)
            {
                await SeedPerformanceDataAsync(report);
            }

            if (_config.Environment == EnvironmentMode.Production)
            {
                await SeedProductionDataAsync(report);
            }
        }

        /// <summary>
        /// Adds 10 mission plans and then 5 payloads, saving after each batch; only the mission
        /// plan count reaches the report.
        /// </summary>
        private async Task SeedTestDataAsync(SeedingReport report)
        {
            using var context = new KeyContext();

            {
                var missionPlans = GenerateMissionPlans(10);
                await context.MissionPlans.AddRangeAsync(missionPlans);
                await context.SaveChangesAsync();
                report.MissionPlansSeeded = missionPlans.Count;
            }

            {
                var tier3Payloads = GenerateTier3Payloads(5);
                await context.Tier3Payloads.AddRangeAsync(tier3Payloads);
                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Issue dates start two years before now and add 0 to 729 days, formatted as yyyy-MM-dd.
        /// Only IssueDate is set.
        /// </summary>
        private List<Key> GenerateKeys(int count)
        {
            var keys = new List<Key>();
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
        /// keys must be non-empty whenever count is positive, because indexing an empty list
        /// throws. SeedCoreDataAsync keeps this rule by passing the same count to both generators.
        /// MaterialType is 1 to 5 because the upper bound of Random.Next is exclusive.
        /// </summary>
        private List<ShortTitle> GenerateShortTitles(List<Key> keys, int count)
        {
            var shortTitles = new List<ShortTitle>();
            var templates = GetShortTitleTemplates();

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
        /// The effective date lies 0 to 364 days before now, and the supersession date lies 30 to
        /// 364 days after it, so supersession always follows the effective date.
        /// SupersessionDuration is drawn separately, as a string.
        /// </summary>
        private List<Edition> GenerateEditions(List<ShortTitle> shortTitles, int count)
        {
            var editions = new List<Edition>();
            var editionNames = GetEditionNames();
            var classifications = new[] { 0, 1, 2, 3, 4, 5 };

            for (int i = 0; i < count; i++)
            {
                var shortTitle = shortTitles[_random.Next(shortTitles.Count)];
                var baseDate = DateTime.Now.AddDays(-_random.Next(0, 365));

                // Register comes from NextInt64(0, int.MaxValue), which returns at most
                // int.MaxValue - 1, so the cast to int cannot overflow.
                editions.Add(new Edition
                {
                    EditionName = editionNames[_random.Next(editionNames.Count)],
                    ALC = _random.Next(1, 10),
                    Classification = classifications[_random.Next(classifications.Length)],
                    NATOOwnership = _random.Next(1, 5),
                    KeyUse = _random.Next(1, 4),
                    EffectiveDate = baseDate.ToString("yyyy-MM-dd"),
                    SupersessionDate = baseDate.AddDays(_random.Next(30, 365)).ToString("yyyy-MM-dd"),
                    SupersessionDuration = _random.Next(30, 365).ToString(),
                    SupersessionUnits = 0,
                    CryptoDuration = _random.Next(30, 180).ToString(),
                    CryptoUnits = 0,
                    Register = (int)_random.NextInt64(0, int.MaxValue),
                    ShortTitle = shortTitle,
                    ShortTitleId = shortTitle.ShortTitleId
                });
            }

            return editions;
        }

        /// <summary>
        /// A name joins a random type with the loop index padded to four digits, so i = 7 gives,
        /// for example, DATA_0007; past 9999 the number simply grows, as in DATA_12345. SegmentType
        /// is 1 to 4.
        /// </summary>
        private List<Segment> GenerateSegments(List<Edition> editions, int count)
        {
            var segments = new List<Segment>();
            var segmentTypes = new[] { "HEADER", "DATA", "FOOTER", "METADATA", "CHECKSUM" };

            for (int i = 0; i < count; i++)
            {
                var edition = editions[_random.Next(editions.Count)];

                segments.Add(new Segment
                {
                    SegmentName = $"{segmentTypes[_random.Next(segmentTypes.Length)]}_{i:D4}",
                    SegmentData = GenerateRandomSegmentData(),
                    SegmentType = _random.Next(1, 5),
                    Edition = edition,
                    EditionId = edition.EditionId
                });
            }

            return segments;
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so Minimal gives 10 to 49, Small 100 to 499,
        /// Medium 1000 to 4999 and Large 10000 to 19999. Each call draws again, so two calls in one
        /// run usually differ. The default arm covers values outside the declared enum members.
        /// </summary>
        private int GetRecordCountForVolume()
        {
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
        /// A new list is built on every call, and GenerateShortTitles picks from it uniformly.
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

        private List<string> GetEditionNames()
        {
            return new List<string>
            {
                "EDITION ALPHA", "EDITION BRAVO", "EDITION CHARLIE", "EDITION DELTA",
                "EDITION ECHO", "EDITION FOXTROT", "EDITION GOLF", "EDITION HOTEL",
                "VERSION 1.0", "VERSION 2.0", "VERSION 3.0", "VERSION 4.0",
                "RELEASE A", "RELEASE B", "RELEASE C", "RELEASE D"
            };
        }

        /// <summary>
        /// Draws 100 to 999 random bytes and Base64-encodes them, giving 136 to 1332 characters
        /// (four characters per three bytes, rounded up).
        /// </summary>
        private string GenerateRandomSegmentData()
        {
            var data = new byte[_random.Next(100, 1000)];
            _random.NextBytes(data);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Saves the key, then the short title, then the edition, each linked to the one before; no
        /// segments are added. The supersession date is 30 days after the effective date, matching
        /// the fixed 30-day durations.
        /// </summary>
        private async Task SeedMinimalDataAsync(KeyContext context)
        {
            var key = new Key
            {
                IssueDate = DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd")
            };
            await context.Keys.AddAsync(key);
            await context.SaveChangesAsync();

            var shortTitle = new ShortTitle
            {
                NationalShortTitle = "DEVELOPMENT TEST DATA",
                MaterialType = 1,
                Key = key,
                KeyId = key.KeyId
            };
            await context.ShortTitles.AddAsync(shortTitle);
            await context.SaveChangesAsync();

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
                SupersessionUnits = 0,
                CryptoDuration = "30",
                CryptoUnits = 0,
                Register = 1234567890,
                ShortTitle = shortTitle,
                ShortTitleId = shortTitle.ShortTitleId
            };
            await context.Editions.AddAsync(edition);
            await context.SaveChangesAsync();

        }

        /// <summary>
        /// The counts cover the whole database, not just this run's rows, since Production runs and
        /// failed clears leave earlier data in place.
        /// </summary>
        private async Task ValidateDataIntegrityAsync(SeedingReport report)
        {
            try
            {
                using var context = new KeyContext();

                var keyCount = await context.Keys.CountAsync();
                var stCount = await context.ShortTitles.CountAsync();
                var edCount = await context.Editions.CountAsync();
                var segCount = await context.Segments.CountAsync();

                report.ValidationResults.Add($"Keys: {keyCount}");
                report.ValidationResults.Add($"ShortTitles: {stCount}");
                report.ValidationResults.Add($"Editions: {edCount}");
                report.ValidationResults.Add($"Segments: {segCount}");

                // A short title counts as orphaned when no key has its KeyId. EF Core translates
                // the nested Any into a subquery, so the count runs in the database.
                var orphanedShortTitles = await context.ShortTitles
                    .Where(st => !context.Keys.Any(k => k.KeyId == st.KeyId))
                    .CountAsync();

                if (orphanedShortTitles > 0)
                {
                    report.Warnings.Add($"Found {orphanedShortTitles} orphaned short titles");
                }

                var orphanedEditions = await context.Editions
                    .Where(e => !context.ShortTitles.Any(st => st.ShortTitleId == e.ShortTitleId))
                    .CountAsync();

                if (orphanedEditions > 0)
                {
                    report.Warnings.Add($"Found {orphanedEditions} orphaned editions");
                }

                // Loads the first short title with its edition and key. Success needs only a
                // returned row, not the related objects.
                var testQuery = await context.ShortTitles
                    .Include(st => st.Edition)
                    .Include(st => st.Key)
                    .FirstOrDefaultAsync();

                if (testQuery != null)
                {
                    report.ValidationResults.Add("Data access test: SUCCESS");
                }
                else
                {
                    report.Warnings.Add("Data access test: FAILED - no data returned");
                }
            }
            catch (Exception ex)
            {
                report.Warnings.Add($"Validation failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Each run writes a new file named with the local time to the second, so two runs in the
        /// same second share a name and the later one overwrites the earlier. Write errors are
        /// ignored and do not change the seeding outcome.
        /// </summary>
        private void GenerateSeedingReport(SeedingReport report)
        {
            var reportContent = $@"
Database Seeding Report
=====================
Environment: {report.Environment}
Data Version: {report.DataVersion}
Database Path: {report.DatabasePath}
Start Time: {report.StartTime:yyyy-MM-dd HH:mm:ss}
End Time: {report.EndTime:yyyy-MM-dd HH:mm:ss}
Duration: {report.Duration.TotalMilliseconds}ms
Success: {report.Success}

Records Seeded:
- Keys: {report.KeysSeeded}
- ShortTitles: {report.ShortTitlesSeeded}
- Editions: {report.EditionsSeeded}
- Segments: {report.SegmentsSeeded}
- MissionPlans: {report.MissionPlansSeeded}

Validation Results:
{string.Join("\n", report.ValidationResults)}

Warnings:
{string.Join("\n", report.Warnings)}

{(report.Success ? "SEEDING COMPLETED SUCCESSFULLY" : $"SEEDING FAILED: {report.ErrorMessage}")}
";

            try
            {
                var reportPath = Path.Combine(AppContext.BaseDirectory, $"seeding_report_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                File.WriteAllText(reportPath, reportContent);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds only keys, ten times a freshly drawn volume count; at Small that is 1000 to 4990
        /// keys. Nothing is recorded in the report.
        /// </summary>
        private async Task SeedPerformanceDataAsync(SeedingReport report)
        {
            var recordCount = GetRecordCountForVolume() * 10;

            using var context = new KeyContext();
            var keys = GenerateKeys(recordCount);
            await context.Keys.AddRangeAsync(keys);
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Called only in Production, after the core data. It adds 500 keys and then 1000 short
        /// titles, each tied to a random one of those keys, so each key averages two titles.
        /// </summary>
        private async Task SeedProductionDataAsync(SeedingReport report)
        {
            using var context = new KeyContext();

            var productionKeys = GenerateProductionKeys(500);
            await context.Keys.AddRangeAsync(productionKeys);
            await context.SaveChangesAsync();

            var productionShortTitles = GenerateProductionShortTitles(productionKeys, 1000);
            await context.ShortTitles.AddRangeAsync(productionShortTitles);
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Issue dates go back 0 to 1824 days from now, a wider span than the two years
        /// GenerateKeys uses.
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
        /// Works like GenerateShortTitles but uses the production template list.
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
        /// Each plan gets exactly one group with every short title, edition and Wii id fixed at 1.
        /// Its start is 0 to 29 days ahead and its end 31 to 59 days ahead, so the end always falls
        /// after the start.
        /// </summary>
        private List<MissionPlan> GenerateMissionPlans(int count)
        {
            var missionPlans = new List<MissionPlan>();
            var missionNames = GetMissionPlanNames();

            for (int i = 0; i < count; i++)
            {
                var missionPlan = new MissionPlan
                {
                    MissionName = missionNames[_random.Next(missionNames.Count)],
                    EquipmentProfile = ""
                };

                var startDate = DateTime.Now.AddDays(_random.Next(0, 30));
                var endDate = DateTime.Now.AddDays(_random.Next(31, 60));

                missionPlan.MissionGroups.Add(new MissionPlanGroup
                {
                    BTEKShortTitleId = 1,
                    BTEKEditionId = 1,
                    WKEKShortTitleId = 1,
                    WKEKEditionId = 1,
                    KS0ShortTitleId = 1,
                    KS0EditionId = 1,
                    WiiId = 1,
                    MissionCVLL = "R001",
                    EncryptionType = "N A",
                    StartDate = startDate.ToString("yyyy-MM-dd"),
                    EndDate = endDate.ToString("yyyy-MM-dd")
                });

                missionPlans.Add(missionPlan);
            }

            return missionPlans;
        }

        private List<string> GetMissionPlanNames()
        {
            return new List<string>
            {
                "OPERATION ALPHA", "OPERATION BRAVO", "OPERATION CHARLIE", "OPERATION DELTA",
                "MISSION ONE", "MISSION TWO", "MISSION THREE", "MISSION FOUR",
                "PROJECT A", "PROJECT B", "PROJECT C", "PROJECT D"
            };
        }

        /// <summary>
        /// Names run from the index, so count 5 yields PAYLOAD_0000 to PAYLOAD_0004; created dates
        /// go back 0 to 89 days.
        /// </summary>
        private List<Tier3Payload> GenerateTier3Payloads(int count)
        {
            var payloads = new List<Tier3Payload>();

            for (int i = 0; i < count; i++)
            {
                payloads.Add(new Tier3Payload
                {
                    PayloadName = $"PAYLOAD_{i:D4}",
                    PayloadData = GenerateRandomPayloadData(),
                    PayloadType = _random.Next(1, 5),
                    CreatedDate = DateTime.Now.AddDays(-_random.Next(0, 90)).ToString("yyyy-MM-dd")
                });
            }

            return payloads;
        }

        /// <summary>
        /// Draws 500 to 1999 random bytes, giving a Base64 string of 668 to 2668 characters.
        /// </summary>
        private string GenerateRandomPayloadData()
        {
            var data = new byte[_random.Next(500, 2000)];
            _random.NextBytes(data);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Clears the tables without seeding and returns true only when the clear raised no
        /// warning.
        /// </summary>
        public async Task<bool> ResetDatabaseAsync()
        {
            try
            {
                // Only StartTime is set; ClearDatabaseAsync records a failed clear as a warning
                // instead of throwing.
                var report = new SeedingReport { StartTime = DateTime.Now };
                await ClearDatabaseAsync(report);
                return report.Warnings.Count == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A failure partway keeps the counts gathered so far: if the Segments count throws, only
        /// Keys, ShortTitles and Editions are present. An empty dictionary means the context or the
        /// first count failed.
        /// </summary>
        public async Task<Dictionary<string, int>> GetDatabaseStatisticsAsync()
        {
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
        /// True when the database accepts a connection and the first three tables can be counted;
        /// the counts themselves are not compared or checked.
        /// </summary>
        public async Task<bool> ValidateDatabaseIntegrityAsync()
        {
            try
            {
                using var context = new KeyContext();

                if (!(await context.Database.CanConnectAsync()))
                {
                    return false;
                }

                var keyCount = await context.Keys.CountAsync();
                var stCount = await context.ShortTitles.CountAsync();
                var edCount = await context.Editions.CountAsync();

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
