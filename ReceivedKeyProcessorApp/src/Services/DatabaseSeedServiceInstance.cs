/*
 * Manages the contents of the key database through one injected KeyContext.
 * SeedDatabaseIfEmptyAsync adds sample short titles with editions only when both the ShortTitles
 * and Keys tables are empty, saves them, then reloads every edition and gives each three sample
 * segments. ClearDatabaseAsync deletes segments, editions, short titles and keys in that order,
 * saving after each step. HasDataAsync and ValidateDatabaseIntegrityAsync only read, and report
 * database errors as false instead of throwing, whereas seeding and clearing log the error and
 * rethrow it wrapped.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ReceivedKeyProcessorApp.Services
{
    public class DatabaseSeedServiceInstance : IDatabaseSeedService
    {
        private readonly ILogger<DatabaseSeedServiceInstance> _logger;
        private readonly KeyContext _context;

        /// <summary>
        /// Both dependencies are required; a null throws at construction rather than at first use.
        /// </summary>
        public DatabaseSeedServiceInstance(ILogger<DatabaseSeedServiceInstance> logger, KeyContext context)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task SeedDatabaseIfEmptyAsync()
        {
            try
            {
                _logger.LogInformation("DatabaseSeedService: Checking if database needs seeding...");

                // Check if database has any data
                var hasShortTitles = await _context.ShortTitles.AnyAsync();
                // Both tables are queried before either result is tested; data in either one skips
                // seeding, and Editions and Segments are not checked.
                var hasKeys = await _context.Keys.AnyAsync();

                if (hasShortTitles)
                {
                    _logger.LogInformation("DatabaseSeedService: Database contains real data, skipping seed");
                    return;
                }

                if (hasKeys)
                {
                    _logger.LogInformation("DatabaseSeedService: Database contains keys, skipping seed");
                    return;
                }

                _logger.LogInformation("DatabaseSeedService: Database is completely empty, seeding with sample data");

                // Create sample data
                await CreateSampleShortTitlesAsync();

                // The synchronous Count() calls run after seeding and count all rows in those
                // tables at this point.
                _logger.LogInformation("DatabaseSeedService: Successfully seeded database with {ShortTitles} short titles and {Editions} editions",
                    _context.ShortTitles.Count(), _context.Editions.Count());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DatabaseSeedService: Error seeding database");
                // Any failure, including one from the sample-data helpers, is logged and rethrown
                // wrapped in a plain Exception with the cause as InnerException; rows already
                // saved stay saved.
                throw new Exception("Failed to seed database", ex);
            }
        }

        public async Task ClearDatabaseAsync()
        {
            try
            {
                _logger.LogInformation("DatabaseSeedService: Clearing all data from database...");

                // Remove all segments
                var segments = await _context.Segments.ToListAsync();
                // Dependents go first: segments before editions, editions before short titles.
                // Each SaveChangesAsync commits its step on its own, so a later failure leaves
                // earlier deletions in place. Every row is loaded into memory before it is
                // removed.
                _context.Segments.RemoveRange(segments);
                await _context.SaveChangesAsync();

                // Remove all editions
                var editions = await _context.Editions.ToListAsync();
                _context.Editions.RemoveRange(editions);
                await _context.SaveChangesAsync();

                // Remove all short titles
                var shortTitles = await _context.ShortTitles.ToListAsync();
                _context.ShortTitles.RemoveRange(shortTitles);
                await _context.SaveChangesAsync();

                // Remove all keys
                var keys = await _context.Keys.ToListAsync();
                // Keys are cleared as a separate final step with their own save.
                _context.Keys.RemoveRange(keys);
                await _context.SaveChangesAsync();

                _logger.LogInformation("DatabaseSeedService: Successfully cleared all data from database");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DatabaseSeedService: Error clearing database");
                throw new Exception("Failed to clear database", ex);
            }
        }

        public async Task<bool> HasDataAsync()
        {
            try
            {
                var hasShortTitles = await _context.ShortTitles.AnyAsync();
                var hasKeys = await _context.Keys.AnyAsync();

                // True when ShortTitles or Keys has a row, the same pair SeedDatabaseIfEmptyAsync
                // tests, so false here means seeding would go ahead.
                return hasShortTitles || hasKeys;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DatabaseSeedService: Error checking if database has data");
                // A query failure reads as no data, so callers cannot tell an error from an empty
                // database.
                return false;
            }
        }

        /// <summary>
        /// Returns false only when exactly one of ShortTitles and Editions is empty, or on any
        /// exception; segment, key and relationship counts are only logged. Example: 3 short titles
        /// with 0 editions gives false, while 0 and 0 gives true.
        /// </summary>
        public async Task<bool> ValidateDatabaseIntegrityAsync()
        {
            try
            {
                _logger.LogInformation("DatabaseSeedService: Validating database integrity...");

                // Check that we have basic data structure
                var shortTitleCount = await _context.ShortTitles.CountAsync();
                var editionCount = await _context.Editions.CountAsync();
                var segmentCount = await _context.Segments.CountAsync();
                var keyCount = await _context.Keys.CountAsync();

                _logger.LogInformation("DatabaseSeedService: Found {ShortTitles} short titles, {Editions} editions, {Segments} segments, {Keys} keys",
                    shortTitleCount, editionCount, segmentCount, keyCount);

                // Check relationships
                var shortTitlesWithEditions = await _context.ShortTitles
                    .Include(st => st.Edition)
                    .Where(st => st.Edition.Any())
                    .CountAsync();

                // Counts editions with at least one segment through their Segment collection;
                // shortTitlesWithEditions does the same for each short title's Edition collection.
                var editionsWithSegments = await _context.Editions
                    .Include(e => e.Segment)
                    .Where(e => e.Segment.Any())
                    .CountAsync();

                _logger.LogInformation("DatabaseSeedService: {ShortTitlesWithEditions} short titles have editions, {EditionsWithSegments} editions have segments",
                    shortTitlesWithEditions, editionsWithSegments);

                // Basic integrity check - short titles and editions must exist together
                if (shortTitleCount > 0 && editionCount == 0)
                {
                    _logger.LogWarning("DatabaseSeedService: Found short titles but no editions - integrity issue");
                    return false;
                }

                if (editionCount > 0 && shortTitleCount == 0)
                {
                    _logger.LogWarning("DatabaseSeedService: Found editions but no short titles - integrity issue");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DatabaseSeedService: Error validating database integrity");
                return false;
            }
        }

        /// <summary>
        /// Builds three short titles whose editions hang on the Edition navigation collection, so
        /// adding only the short titles also adds the four editions in one SaveChangesAsync. The
        /// segment step runs after that save so the editions it reloads carry their stored
        /// EditionId values.
        /// </summary>
        private async Task CreateSampleShortTitlesAsync()
        {
            try
            {
                // Create sample short titles
                var shortTitle1 = new ShortTitle
                {
                    NationalShortTitle = "Advanced Cryptography Handbook",
                    MaterialType = 1
                };

                // Create editions for each short title
                shortTitle1.Edition = new List<Edition>
                {
                    new Edition
                    {
                        // Dates use the yyyy-MM-dd text form, the same format
                        // CreateSampleSegmentsAsync writes for segment dates; durations are stored
                        // as text too.
                        EditionName = "First Edition",
                        ALC = 1,
                        Classification = 2,
                        EffectiveDate = "2023-01-01",
                        SupersessionDate = "2023-12-31",
                        SupersessionDuration = "365",
                        SupersessionUnits = 0,
                        CryptoDuration = "180",
                        CryptoUnits = 0,
                        Register = 1000000000
                    },
                    new Edition
                    {
                        EditionName = "Second Edition",
                        ALC = 2,
                        Classification = 2,
                        EffectiveDate = "2024-01-01",
                        SupersessionDate = "2024-12-31",
                        SupersessionDuration = "365",
                        SupersessionUnits = 0,
                        CryptoDuration = "180",
                        CryptoUnits = 0,
                        Register = 2000000000
                    }
                };

                var shortTitle2 = new ShortTitle
                {
                    NationalShortTitle = "Journal of Cryptographic Research",
                    MaterialType = 2
                };

                shortTitle2.Edition = new List<Edition>
                {
                    new Edition
                    {
                        EditionName = "Q1 2023",
                        ALC = 3,
                        Classification = 1,
                        EffectiveDate = "2023-01-01",
                        SupersessionDate = "2023-03-31",
                        SupersessionDuration = "90",
                        SupersessionUnits = 0,
                        CryptoDuration = "90",
                        CryptoUnits = 0,
                        Register = 1500000000
                    }
                };

                var shortTitle3 = new ShortTitle
                {
                    NationalShortTitle = "Crypto Monthly Magazine",
                    MaterialType = 3
                };

                shortTitle3.Edition = new List<Edition>
                {
                    new Edition
                    {
                        EditionName = "January 2023",
                        ALC = 4,
                        Classification = 4,
                        EffectiveDate = "2023-01-01",
                        SupersessionDate = "2023-01-31",
                        SupersessionDuration = "30",
                        SupersessionUnits = 0,
                        CryptoDuration = "30",
                        CryptoUnits = 0,
                        Register = 1600000000
                    }
                };

                await _context.ShortTitles.AddAsync(shortTitle1);
                await _context.ShortTitles.AddAsync(shortTitle2);
                await _context.ShortTitles.AddAsync(shortTitle3);

                await _context.SaveChangesAsync();

                // Add some sample segments
                await CreateSampleSegmentsAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DatabaseSeedService: Error creating sample short titles");
                // Logs here and rethrows unchanged; SeedDatabaseIfEmptyAsync then logs it again
                // and wraps it.
                throw;
            }
        }

        private async Task CreateSampleSegmentsAsync()
        {
            try
            {
                // Reads every edition in the table, not only the ones just seeded, so any edition
                // already present also gets three segments.
                var editions = await _context.Editions.ToListAsync();

                foreach (var edition in editions)
                {
                    // Create 3 sample segments for each edition
                    var segments = new List<Segment>();

                    for (int i = 1; i <= 3; i++)
                    {
                        // UID = 1000 + EditionId * 10 + i, so EditionId 2 with i = 3 gives 1023,
                        // and with i kept to 1-3 distinct editions never share a UID. Effective
                        // date is i days before today and expiration 30 - i days after, so segment
                        // 1 runs from yesterday to 29 days ahead. TextID becomes e.g. "SEG-First
                        // Edition-001" through the D3 format, and EncryptedKey is Base64 of the
                        // UTF-8 text SampleKey1 to SampleKey3.
                        var segment = new Segment
                        {
                            UID = 1000 + edition.EditionId * 10 + i,
                            KeySource = 72,
                            KeyStatus = 1,
                            KeyType = 1,
                            Number = i,
                            SegmentEffectiveDate = DateTime.Now.AddDays(-i).ToString("yyyy-MM-dd"),
                            SegmentExpirationDate = DateTime.Now.AddDays(30 - i).ToString("yyyy-MM-dd"),
                            TextID = $"SEG-{edition.EditionName}-{i:D3}",
                            EncryptorSegment = 1,
                            EncryptedKeySize = 256,
                            EncryptedKey = Convert.ToBase64String(Encoding.UTF8.GetBytes($"SampleKey{i}")),
                            ContentEncoding = "Base64",
                            EncryptionType = 1,
                            EditionId = edition.EditionId
                        };

                        segments.Add(segment);
                    }

                    // Segments are only tracked inside the loop and are written together by the
                    // single SaveChangesAsync after it.
                    await _context.Segments.AddRangeAsync(segments);
                }

                await _context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DatabaseSeedService: Error creating sample segments");
                // Rethrown unchanged so CreateSampleShortTitlesAsync logs it as well; by then the
                // short titles and editions are already saved.
                throw;
            }
        }
    }
}
