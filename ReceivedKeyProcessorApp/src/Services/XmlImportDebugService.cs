/*
 * Runs a five-step diagnostic of an XML import and writes every finding to a log file, the console
 * and an optional logger. RunComprehensiveXmlImportTest is the only public entry and calls the
 * private steps in a fixed order: read the raw file, deserialize it into XmlTier3Payload, map the
 * DTOs to domain objects, insert through SerializeService while counting rows, then scan the
 * database for placeholder or empty names. The steps share no parsed data. Each one reopens the
 * file or creates its own KeyContext, so a failure in one step does not starve the later ones. The
 * only shared state is the log path fixed at construction, which every step writes to through
 * LogToFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services.XmlModels;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Diagnostic harness with no return values: every result, including errors, is reported only
    /// as log lines.
    /// </summary>
    public class XmlImportDebugService
    {
        /// <summary>
        /// Optional; when null, messages still reach the log file and the console through
        /// LogToFile.
        /// </summary>
        private readonly ILogger<XmlImportDebugService>? _logger;
        /// <summary>
        /// Set once in the constructor and reused by every LogToFile call, so a whole run lands in
        /// one file.
        /// </summary>
        private readonly string _logFilePath;

        public XmlImportDebugService(ILogger<XmlImportDebugService>? logger = null)
        {
            _logger = logger;
            // The file sits in the application's base directory under a fixed name, and LogToFile
            // appends to it, so output from successive runs accumulates in the same file.
            _logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xml_import_debug.log");
        }

        /// <summary>
        /// Expects a path to an existing XML file. Each step catches and logs its own exceptions,
        /// so a failure in one step does not skip the steps after it. The outer handler only sees
        /// exceptions that escape a step, for example from a LogToFile call placed before a step's
        /// own try.
        /// </summary>
        public void RunComprehensiveXmlImportTest(string xmlFilePath)
        {
            LogToFile("=== COMPREHENSIVE XML IMPORT TEST STARTED ===");
            LogToFile($"XML File: {xmlFilePath}");
            // Millisecond timestamp makes it possible to separate runs in the appended log file.
            LogToFile($"Timestamp: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}");

            try
            {
                // Step 1: Test XML file reading
                TestXmlFileReading(xmlFilePath);

                // Step 2: Test XML deserialization
                TestXmlDeserialization(xmlFilePath);

                // Step 3: Test DTO to domain mapping
                TestDtoToDomainMapping(xmlFilePath);

                // Step 4: Test database insertion
                TestDatabaseInsertion(xmlFilePath);

                // Step 5: Check database contents
                VerifyDatabaseContents();

                LogToFile("=== COMPREHENSIVE XML IMPORT TEST COMPLETED ===");
            }
            catch (Exception ex)
            {
                LogToFile($"ERROR in comprehensive test: {ex.Message}");
                LogToFile($"Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Checks only that the file exists and can be read as text. A missing file ends this step
        /// early but not the run; step 2 will then fail to open it and log that error itself.
        /// </summary>
        private void TestXmlFileReading(string xmlFilePath)
        {
            LogToFile("\n--- STEP 1: TESTING XML FILE READING ---");
            
            if (!File.Exists(xmlFilePath))
            {
                LogToFile($"ERROR: XML file does not exist: {xmlFilePath}");
                return;
            }

            try
            {
                var xmlContent = File.ReadAllText(xmlFilePath);
                LogToFile($"XML file size: {xmlContent.Length} characters");
                // Math.Min keeps Substring within bounds. A 120-character file logs all 120
                // characters, a 2,000-character file logs the first 500, and an empty file logs an
                // empty preview.
                LogToFile($"First 500 characters: {xmlContent.Substring(0, Math.Min(500, xmlContent.Length))}");

                LogToFile("✓ XML file reading successful");
            }
            catch (Exception ex)
            {
                LogToFile($"ERROR reading XML file: {ex.Message}");
            }
        }

        /// <summary>
        /// Deserializes the file from scratch and dumps the whole payload tree, so the values can
        /// be compared with the mapped and stored values logged in later steps.
        /// </summary>
        private void TestXmlDeserialization(string xmlFilePath)
        {
            LogToFile("\n--- STEP 2: TESTING XML DESERIALIZATION ---");

            try
            {
                var serializer = new XmlSerializer(typeof(XmlTier3Payload));
                // FileMode.Open throws when the file is absent, which the catch below turns into a
                // logged error.
                using (var stream = new FileStream(xmlFilePath, FileMode.Open))
                {
                    // The cast and null check separate an exception from the serializer, caught
                    // below, from a null result, logged in the else branch.
                    var payload = (XmlTier3Payload)serializer.Deserialize(stream);
                    
                    if (payload != null)
                    {
                        LogToFile($"✓ XML deserialization successful");
                        LogToFile($"Tier3Payload version: {payload.Version}");
                        LogToFile($"Tier3Payload timestamp: {payload.Timestamp}");
                        LogToFile($"Tier3Payload origin: {payload.Origin}");
                        LogToFile($"Tier3Payload destination: {payload.Destination}");
                        
                        if (payload.KeyElement != null)
                        {
                            LogToFile($"Key IssueDate: {payload.KeyElement.IssueDate}");
                            // Null-conditional access with ?? 0 logs a count of 0 when the
                            // ShortTitle list is absent, instead of throwing.
                            LogToFile($"Key ShortTitle count: {payload.KeyElement.ShortTitle?.Count ?? 0}");
                            
                            // The Count > 0 test means an empty list logs only its count.
                            if (payload.KeyElement.ShortTitle != null && payload.KeyElement.ShortTitle.Count > 0)
                            {
                                for (int i = 0; i < payload.KeyElement.ShortTitle.Count; i++)
                                {
                                    var shortTitle = payload.KeyElement.ShortTitle[i];
                                    LogToFile($"  ShortTitle[{i}]:");
                                    LogToFile($"    NationalShortTitle: '{shortTitle.NationalShortTitle}'");
                                    LogToFile($"    MaterialType: {shortTitle.MaterialType}");
                                    LogToFile($"    Edition count: {shortTitle.Edition?.Count ?? 0}");
                                    
                                    if (shortTitle.Edition != null)
                                    {
                                        for (int j = 0; j < shortTitle.Edition.Count; j++)
                                        {
                                            var edition = shortTitle.Edition[j];
                                            LogToFile($"      Edition[{j}]:");
                                            LogToFile($"        EditionName: '{edition.EditionName}'");
                                            LogToFile($"        Classification: {edition.Classification}");
                                            LogToFile($"        KeyUse: {edition.KeyUse}");
                                            LogToFile($"        NATOOwnership: {edition.NATOOwnership}");
                                            LogToFile($"        Segment count: {edition.Segment?.Count ?? 0}");
                                            
                                            if (edition.Segment != null)
                                            {
                                                // Only the first three segments of each edition are
                                                // written out to keep the log short. With 7
                                                // segments, indexes 0 to 2 are detailed and the
                                                // branch below reports "... and 4 more segments".
                                                for (int k = 0; k < Math.Min(3, edition.Segment.Count); k++)
                                                {
                                                    var segment = edition.Segment[k];
                                                    LogToFile($"          Segment[{k}]:");
                                                    LogToFile($"            Number: {segment.Number}");
                                                    LogToFile($"            TextID: '{segment.TextID}'");
                                                    LogToFile($"            KeySource: {segment.KeySource}");
                                                    LogToFile($"            KeyType: {segment.KeyType}");
                                                    LogToFile($"            KeyStatus: {segment.KeyStatus}");
                                                    // Dates are wrapped in quotes so that empty or
                                                    // whitespace-only values stay visible in the log.
                                                    LogToFile($"            SegmentEffectiveDate: '{segment.SegmentEffectiveDate}'");
                                                    LogToFile($"            SegmentExpirationDate: '{segment.SegmentExpirationDate}'");
                                                }
                                                
                                                if (edition.Segment.Count > 3)
                                                {
                                                    LogToFile($"          ... and {edition.Segment.Count - 3} more segments");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            LogToFile("ERROR: Key element is null");
                        }
                    }
                    else
                    {
                        LogToFile("ERROR: Deserialized payload is null");
                    }
                }
            }
            catch (Exception ex)
            {
                LogToFile($"ERROR in XML deserialization: {ex.Message}");
                LogToFile($"Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Deserializes the file again rather than reusing step 2's result, then passes each
        /// ShortTitle and each of its Editions through XmlToDomainMapper.MapToDomain and logs input
        /// beside output. When the payload, its KeyElement or its ShortTitle list is null, the
        /// condition below fails and the step logs nothing after its header.
        /// </summary>
        private void TestDtoToDomainMapping(string xmlFilePath)
        {
            LogToFile("\n--- STEP 3: TESTING DTO TO DOMAIN MODEL MAPPING ---");

            try
            {
                var serializer = new XmlSerializer(typeof(XmlTier3Payload));
                using (var stream = new FileStream(xmlFilePath, FileMode.Open))
                {
                    var payload = (XmlTier3Payload)serializer.Deserialize(stream);
                    
                    if (payload?.KeyElement?.ShortTitle != null)
                    {
                        LogToFile("Testing ShortTitle mapping:");
                        
                        for (int i = 0; i < payload.KeyElement.ShortTitle.Count; i++)
                        {
                            var xmlShortTitle = payload.KeyElement.ShortTitle[i];
                            LogToFile($"  Mapping ShortTitle[{i}]:");
                            LogToFile($"    Input NationalShortTitle: '{xmlShortTitle.NationalShortTitle}'");
                            LogToFile($"    Input MaterialType: {xmlShortTitle.MaterialType}");
                            
                            // Test the actual mapping
                            var domainShortTitle = XmlToDomainMapper.MapToDomain(xmlShortTitle, 1);
                            
                            // A null result is logged as a failed mapping. Edition mapping below
                            // still runs from the XML object, so edition results appear even when
                            // the title mapping fails.
                            if (domainShortTitle != null)
                            {
                                LogToFile($"    Output NationalShortTitle: '{domainShortTitle.NationalShortTitle}'");
                                LogToFile($"    Output MaterialType: {domainShortTitle.MaterialType}");
                                LogToFile($"    Output KeyId: {domainShortTitle.KeyId}");
                                LogToFile($"    ✓ ShortTitle mapping successful");
                            }
                            else
                            {
                                LogToFile($"    ✗ ShortTitle mapping failed - returned null");
                            }
                            
                            // Test Edition mapping
                            if (xmlShortTitle.Edition != null)
                            {
                                for (int j = 0; j < xmlShortTitle.Edition.Count; j++)
                                {
                                    var xmlEdition = xmlShortTitle.Edition[j];
                                    LogToFile($"      Mapping Edition[{j}]:");
                                    LogToFile($"        Input EditionName: '{xmlEdition.EditionName}'");
                                    LogToFile($"        Input Classification: {xmlEdition.Classification}");
                                    LogToFile($"        Input KeyUse: {xmlEdition.KeyUse}");
                                    LogToFile($"        Input NATOOwnership: {xmlEdition.NATOOwnership}");
                                    
                                    // Each Edition is mapped from its XML form alone, with the
                                    // same literal 1. The mapped domain title from above is not
                                    // involved.
                                    var domainEdition = XmlToDomainMapper.MapToDomain(xmlEdition, 1);
                                    
                                    if (domainEdition != null)
                                    {
                                        LogToFile($"        Output EditionName: '{domainEdition.EditionName}'");
                                        LogToFile($"        Output Classification: {domainEdition.Classification}");
                                        LogToFile($"        Output KeyUse: {domainEdition.KeyUse}");
                                        LogToFile($"        Output NATOOwnership: {domainEdition.NATOOwnership}");
                                        LogToFile($"        ✓ Edition mapping successful");
                                    }
                                    else
                                    {
                                        LogToFile($"        ✗ Edition mapping failed - returned null");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogToFile($"ERROR in DTO to domain mapping: {ex.Message}");
                LogToFile($"Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Counts rows in three tables, runs the real import through
        /// SerializeService.InsertXmlIntoDatabase, counts again, and then prints the rows with the
        /// highest ShortTitle IDs.
        /// </summary>
        private void TestDatabaseInsertion(string xmlFilePath)
        {
            LogToFile("\n--- STEP 4: TESTING DATABASE INSERTION ---");

            try
            {
                // This context is created before the import call and is not passed to it. The
                // counts below are separate queries against the database, taken before and after
                // the call.
                using (var context = new KeyContext())
                {
                    LogToFile("Database connection established");
                    
                    // Check current database state
                    var beforeShortTitles = context.ShortTitles.Count();
                    var beforeEditions = context.Editions.Count();
                    var beforeSegments = context.Segments.Count();
                    
                    // These baseline counts are subtracted from the post-import counts to produce
                    // the "New records" line. For example, 40 titles before and 43 after reports
                    // 3.
                    LogToFile($"Before insertion - ShortTitles: {beforeShortTitles}, Editions: {beforeEditions}, Segments: {beforeSegments}");
                    
                    // Test insertion
                    SerializeService.InsertXmlIntoDatabase(xmlFilePath);
                    
                    // Check database state after insertion
                    var afterShortTitles = context.ShortTitles.Count();
                    var afterEditions = context.Editions.Count();
                    var afterSegments = context.Segments.Count();
                    
                    LogToFile($"After insertion - ShortTitles: {afterShortTitles}, Editions: {afterEditions}, Segments: {afterSegments}");
                    LogToFile($"New records - ShortTitles: {afterShortTitles - beforeShortTitles}, Editions: {afterEditions - beforeEditions}, Segments: {afterSegments - beforeSegments}");
                    
                    // Load the most recent records
                    var recentShortTitles = context.ShortTitles
                        .Include(st => st.Edition)
                        .ThenInclude(e => e.Segment)
                        .Include(st => st.MaterialTypeNavigation)
                        .OrderByDescending(st => st.ShortTitleId)
                        .Take(10)
                        .ToList();
                    
                    LogToFile($"Last 10 ShortTitles in database:");
                    foreach (var st in recentShortTitles)
                    {
                        LogToFile($"  ShortTitle ID: {st.ShortTitleId}");
                        LogToFile($"    NationalShortTitle: '{st.NationalShortTitle}'");
                        LogToFile($"    MaterialType: {st.MaterialType}");
                        LogToFile($"    KeyId: {st.KeyId}");
                        // The null-conditional handles a title whose Edition collection was not
                        // populated, logging 0.
                        LogToFile($"    Edition count: {st.Edition?.Count ?? 0}");
                        
                        if (st.Edition != null)
                        {
                            // Only the first three editions per title are listed to limit log
                            // size. Segments are reported only as a count.
                            foreach (var edition in st.Edition.Take(3))
                            {
                                LogToFile($"      Edition ID: {edition.EditionId}");
                                LogToFile($"        EditionName: '{edition.EditionName}'");
                                LogToFile($"        Classification: {edition.Classification}");
                                LogToFile($"        KeyUse: {edition.KeyUse}");
                                LogToFile($"        NATOOwnership: {edition.NATOOwnership}");
                                LogToFile($"        Segment count: {edition.Segment?.Count ?? 0}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogToFile($"ERROR in database insertion: {ex.Message}");
                LogToFile($"Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Scans the whole database, not just this import, for the placeholder text "Unknown" and
        /// for empty names. It reports the full count of each kind of match and details at most
        /// five of each.
        /// </summary>
        private void VerifyDatabaseContents()
        {
            LogToFile("\n--- STEP 5: VERIFYING DATABASE CONTENTS ---");

            try
            {
                using (var context = new KeyContext())
                {
                    // Check for any ShortTitles with suspicious values
                    var suspiciousShortTitles = context.ShortTitles
                        .Where(st => st.NationalShortTitle == "Unknown" || 
                                   st.NationalShortTitle.Contains("Unknown"))
                        .ToList();
                    
                    LogToFile($"Found {suspiciousShortTitles.Count} ShortTitles with 'Unknown' in name:");
                    // Take(5) limits the detail lines while the preceding count still reflects all
                    // matches. With 12 matches it logs "Found 12" followed by five rows.
                    foreach (var st in suspiciousShortTitles.Take(5))
                    {
                        LogToFile($"  ID: {st.ShortTitleId}, Name: '{st.NationalShortTitle}', MaterialType: {st.MaterialType}");
                    }
                    
                    // Check for empty strings
                    var emptyShortTitles = context.ShortTitles
                        .Where(st => string.IsNullOrEmpty(st.NationalShortTitle))
                        .ToList();
                    
                    LogToFile($"Found {emptyShortTitles.Count} ShortTitles with empty names:");
                    foreach (var st in emptyShortTitles.Take(5))
                    {
                        LogToFile($"  ID: {st.ShortTitleId}, Name: '{st.NationalShortTitle}', MaterialType: {st.MaterialType}");
                    }
                    
                    // Check Editions
                    var suspiciousEditions = context.Editions
                        .Where(e => e.EditionName == "Unknown" || 
                                   e.EditionName.Contains("Unknown"))
                        .ToList();
                    
                    LogToFile($"Found {suspiciousEditions.Count} Editions with 'Unknown' in name:");
                    foreach (var e in suspiciousEditions.Take(5))
                    {
                        LogToFile($"  ID: {e.EditionId}, Name: '{e.EditionName}', ShortTitleId: {e.ShortTitleId}");
                    }
                    
                    // Check Segments
                    var suspiciousSegments = context.Segments
                        .Where(s => s.TextID == "Unknown" || 
                                   s.TextID.Contains("Unknown"))
                        .ToList();
                    
                    LogToFile($"Found {suspiciousSegments.Count} Segments with 'Unknown' in TextID:");
                    foreach (var s in suspiciousSegments.Take(5))
                    {
                        LogToFile($"  ID: {s.SegmentId}, TextID: '{s.TextID}', EditionId: {s.EditionId}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogToFile($"ERROR verifying database contents: {ex.Message}");
                LogToFile($"Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Every message goes to three places. The file and the console get the same timestamped
        /// line, while the logger gets the raw message without the timestamp. AppendAllText creates
        /// the file on first use and opens and closes it on every call. An exception from writing
        /// the file propagates to the caller, and in that case the console and logger never receive
        /// the message.
        /// </summary>
        private void LogToFile(string message)
        {
            string logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {message}";
            File.AppendAllText(_logFilePath, logMessage + Environment.NewLine);
            Console.WriteLine(logMessage);
            _logger?.LogInformation(message);
        }
    }
}
