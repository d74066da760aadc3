/*
 * Reads a CUASMessage XML file into Tier3Payload domain objects and stores each payload in the
 * database, writing progress and errors to the console and to a log file.
 * InsertTier2XmlIntoDatabase drives the flow. It calls RetrieveTier2PayloadsFromXml, which
 * deserializes with XmlSerializer and maps through XmlToDomainMapper, then hands each payload to
 * InsertTier2PayloadIntoDatabase. That method links the object graph's back references, runs
 * deduplication, saves in its own KeyContext and queries the row back. Failures never escape as
 * exceptions: they become null, an empty list or false, and each is logged by LogTier2XmlError.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services.XmlModels;
using Microsoft.EntityFrameworkCore;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Service for handling Tier2 Payload operations
    /// Tier2 Payload = CUAS → TIER3 XML Schema (CUASMessage)
    /// </summary>
    public static class Tier2PayloadService
    {
        /// <summary>
        /// Deserializes Tier2 payload from XML file (Tier2 Payload Schema - CUASMessage)
        /// Returns the first Tier3Payload found in the CUASMessage (or null if none found)
        /// For multiple payloads, use RetrieveTier2PayloadsFromXml instead
        /// </summary>
        /// <param name="filePath">Path to the XML file containing Tier2 payload (CUASMessage schema)</param>
        /// <returns>First Tier3Payload or null if failed</returns>
        public static Tier3Payload? RetrieveTier2PayloadFromXml(string filePath)
        {
            System.Console.WriteLine("=== TIER2 XML DESERIALIZATION STARTED ===");
            System.Console.WriteLine($"File: {filePath}");
            System.Console.WriteLine($"File exists: {File.Exists(filePath)}");

            // The file is checked before a reader is opened, so a missing file is logged and
            // yields null without going through the exception path below.
            if (!File.Exists(filePath))
            {
                System.Console.WriteLine("❌ File does not exist!");
                LogTier2XmlError($"File does not exist", null, filePath);
                return null;
            }

            try
            {
                System.Console.WriteLine("Attempting to deserialize Tier2 XML (CUASMessage)...");

                // Tier2 files use CUASMessage as root element
                var serializer = new XmlSerializer(typeof(XmlCUASMessage));
                // The using block disposes the reader on the normal return inside it and when an
                // exception leaves it.
                using (StreamReader reader = new StreamReader(filePath))
                {
                    // XmlSerializer throws InvalidOperationException when the XML is malformed or
                    // the root element does not match XmlCUASMessage. The catch below takes that
                    // case, and the inner exception usually carries the line and position of the
                    // problem.
                    XmlCUASMessage? tier2Message = (XmlCUASMessage?)serializer.Deserialize(reader);

                    System.Console.WriteLine($"✓ XML deserialization successful. CUASMessage: {tier2Message?.GetType().Name}");

                    // The null-conditional chain only keeps this diagnostic output from throwing
                    // on a missing Tier3Payload or KeyElement. It does not stop the mapping step
                    // from running.
                    if (tier2Message?.Tier3Payload != null)
                    {
                        System.Console.WriteLine($"Tier3Payload found: Version={tier2Message.Tier3Payload.Version}");
                        if (tier2Message.Tier3Payload.KeyElement != null)
                        {
                            System.Console.WriteLine($"KeyElement found: IssueDate={tier2Message.Tier3Payload.KeyElement.IssueDate}");
                            System.Console.WriteLine($"KeyElement.ShortTitle count: {tier2Message.Tier3Payload.KeyElement.ShortTitle?.Count ?? 0}");
                        }
                    }

                    System.Console.WriteLine("Converting to domain models...");

                    // Convert CUASMessage to Tier3Payload domain models
                    var payloads = XmlToDomainMapper.ConvertTier2PayloadToDomainModels(tier2Message);

                    System.Console.WriteLine($"✓ Domain conversion successful. Payloads count: {payloads?.Count ?? 0}");

                    // Only the first mapped payload is returned and the rest are dropped. A file
                    // that maps to three payloads gives back payloads[0]. An empty or null list
                    // gives null and prints FAILED.
                    var firstPayload = payloads?.FirstOrDefault();
                    System.Console.WriteLine($"=== TIER2 XML DESERIALIZATION COMPLETE: {(firstPayload != null ? "SUCCESS" : "FAILED")} ===");

                    return firstPayload;
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening, deserializing or mapping ends here. The caller gets
                // the same null as for a missing file, so the log file is the only place the two
                // cases can be told apart.
                System.Console.WriteLine($"❌ TIER2 XML DESERIALIZATION ERROR: {ex.Message}");
                System.Console.WriteLine($"Exception type: {ex.GetType().Name}");
                System.Console.WriteLine($"Stack trace: {ex.StackTrace}");

                LogTier2XmlError($"Failed to deserialize Tier2 XML: {ex.Message}", ex, filePath);

                // The inner exception is printed because the outer XmlSerializer message is
                // usually generic.
                if (ex.InnerException != null)
                {
                    System.Console.WriteLine($"Inner Exception: {ex.InnerException.Message}");
                    System.Console.WriteLine($"Inner exception type: {ex.InnerException.GetType().Name}");
                }

                System.Console.WriteLine("=== TIER2 XML DESERIALIZATION FAILED ===");
                return null;
            }
        }

        /// <summary>
        /// Deserializes Tier2 payload from XML file and returns ALL payloads found (Tier2 Payload Schema - CUASMessage)
        /// </summary>
        /// <param name="filePath">Path to the XML file containing Tier2 payload(s) (CUASMessage schema)</param>
        /// <returns>List of all Tier3Payloads found, empty list if none or failed</returns>
        public static List<Tier3Payload> RetrieveTier2PayloadsFromXml(string filePath)
        {
            System.Console.WriteLine("=== TIER2 XML DESERIALIZATION (MULTIPLE PAYLOADS) STARTED ===");
            System.Console.WriteLine($"File: {filePath}");
            System.Console.WriteLine($"File exists: {File.Exists(filePath)}");

            // On a missing file this method returns a new empty list rather than null, so callers
            // can test Count directly.
            if (!File.Exists(filePath))
            {
                System.Console.WriteLine("❌ File does not exist!");
                LogTier2XmlError($"File does not exist", null, filePath);
                System.Console.WriteLine("=== TIER2 XML DESERIALIZATION FAILED ===");
                return new List<Tier3Payload>();
            }

            try
            {
                System.Console.WriteLine("Attempting to deserialize Tier2 XML (CUASMessage)...");

                // Tier2 files use CUASMessage as root element
                var serializer = new XmlSerializer(typeof(XmlCUASMessage));
                using (StreamReader reader = new StreamReader(filePath))
                {
                    XmlCUASMessage? tier2Message = (XmlCUASMessage?)serializer.Deserialize(reader);

                    System.Console.WriteLine($"✓ XML deserialization successful. CUASMessage: {tier2Message?.GetType().Name}");

                    System.Console.WriteLine("Converting to domain models...");

                    // Convert CUASMessage to Tier3Payload domain models (returns all payloads)
                    var payloads = XmlToDomainMapper.ConvertTier2PayloadToDomainModels(tier2Message);

                    System.Console.WriteLine($"✓ Domain conversion successful. Payloads count: {payloads?.Count ?? 0}");
                    // Zero payloads prints FAILED here, but no entry is written to the error log.
                    // The empty list is returned as a normal result.
                    System.Console.WriteLine($"=== TIER2 XML DESERIALIZATION COMPLETE: {(payloads?.Count > 0 ? "SUCCESS" : "FAILED")} ===");

                    // The coalesce ensures a non-null list even if the mapper returns null.
                    return payloads ?? new List<Tier3Payload>();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"❌ TIER2 XML DESERIALIZATION ERROR: {ex.Message}");
                System.Console.WriteLine($"Exception type: {ex.GetType().Name}");
                System.Console.WriteLine($"Stack trace: {ex.StackTrace}");

                LogTier2XmlError($"Failed to deserialize Tier2 XML: {ex.Message}", ex, filePath);

                if (ex.InnerException != null)
                {
                    System.Console.WriteLine($"Inner Exception: {ex.InnerException.Message}");
                    System.Console.WriteLine($"Inner exception type: {ex.InnerException.GetType().Name}");
                }

                System.Console.WriteLine("=== TIER2 XML DESERIALIZATION FAILED ===");
                // Failures give an empty list, just like a file with no payloads, so callers see
                // both as Count == 0.
                return new List<Tier3Payload>();
            }
        }

        /// <summary>
        /// Inserts Tier2 payload into database
        /// </summary>
        /// <param name="tier2Payload">Tier2 payload domain model</param>
        /// <returns>True if successful</returns>
        public static bool InsertTier2PayloadIntoDatabase(Tier3Payload tier2Payload)
        {
            try
            {
                // A null payload returns false without logging. After this check the steps run in
                // order: the payload is stored in Global, its back references are linked, and only
                // then does database work start. Global therefore holds this payload even when the
                // save below fails.
                if (tier2Payload == null)
                {
                    return false;
                }

                // Store in Global for reference
                Global.Tier3XmlPayload = tier2Payload;

                // Ensure navigation properties are set up
                SetupNavigationProperties(tier2Payload);

                // Debug logging before database insertion
                System.Console.WriteLine($"=== Tier2 Payload Database Insertion ===");
                System.Console.WriteLine($"Payload ID: {tier2Payload.Tier3PayloadId}");
                System.Console.WriteLine($"Payload Format: {tier2Payload.PayloadFormat}");
                System.Console.WriteLine($"Origin: {tier2Payload.Origin}");
                System.Console.WriteLine($"Destination: {tier2Payload.Destination}");

                // The graph is printed before saving so it can be compared with the verified
                // output after SaveChanges.
                if (tier2Payload.Key != null)
                {
                    System.Console.WriteLine($"Key ID: {tier2Payload.Key.KeyId}");
                    System.Console.WriteLine($"Key EkmsUID: {tier2Payload.Key.EkmsUID}");
                    System.Console.WriteLine($"Key KeySetName: {tier2Payload.Key.KeySetName}");
                    System.Console.WriteLine($"ShortTitles count: {tier2Payload.Key.ShortTitle?.Count ?? 0}");

                    if (tier2Payload.Key.ShortTitle != null)
                    {
                        foreach (var st in tier2Payload.Key.ShortTitle)
                        {
                            System.Console.WriteLine($"  ShortTitle ID: {st.ShortTitleId}, Name: {st.NationalShortTitle}");
                            System.Console.WriteLine($"    Editions count: {st.Edition?.Count ?? 0}");
                            if (st.Edition != null)
                            {
                                foreach (var edition in st.Edition)
                                {
                                    System.Console.WriteLine($"      Edition ID: {edition.EditionId}, Name: {edition.EditionName}");
                                    System.Console.WriteLine($"        Segments count: {edition.Segment?.Count ?? 0}");
                                    if (edition.Segment != null)
                                    {
                                        foreach (var segment in edition.Segment)
                                        {
                                            System.Console.WriteLine($"          Segment ID: {segment.SegmentId}, Number: {segment.Number}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Direct database approach
                using (KeyContext db = new KeyContext())
                {
                    // A fresh KeyContext is created per payload and disposed at the end of this
                    // block. Each payload is saved in its own unit of work.
                    System.Console.WriteLine($"Database path: {KeyContext.CustomDatabasePath ?? "Default"}");
                    System.Console.WriteLine($"Calling db.Add(tier2Payload)...");

                    // Show database connection
                    string dbConnection = db.Database.GetConnectionString() ?? "";
                    System.Console.WriteLine($"Database connection string: {dbConnection}");

                    // Deduplication runs on the same context before Add, so whatever it changes on
                    // the payload or tracks in db is written by the single SaveChanges below.
                    PayloadImportDedupService.DeduplicatePayload(tier2Payload, db);

                    // Add payload
                    db.Add(tier2Payload);

                    // SaveChanges writes the whole tracked graph in one call, key, short titles,
                    // editions and segments included. The count it returns covers every row
                    // written, not just the payload.
                    System.Console.WriteLine($"Calling db.SaveChanges()...");

                    // Save changes
                    int savedEntries = db.SaveChanges();

                    System.Console.WriteLine($"SaveChanges completed. Entries saved: {savedEntries}");

                    // Verify that the data was actually saved by querying back
                    System.Console.WriteLine("Verifying saved data...");
                    // The payload is looked up by the Tier3PayloadId it has after SaveChanges.
                    // Because this is a tracking query on the same context, EF Core resolves the
                    // row to the already tracked instance, so the nested counts printed below come
                    // from that graph.
                    var verifyPayload = db.Tier3Payloads
                        .Include(p => p.Key)
                        .ThenInclude(k => k.ShortTitle)
                        .ThenInclude(st => st.Edition)
                        .ThenInclude(e => e.Segment)
                        .FirstOrDefault(p => p.Tier3PayloadId == tier2Payload.Tier3PayloadId);

                    // A missing row after the save only prints a warning. The method still returns
                    // true below.
                    if (verifyPayload != null)
                    {
                        System.Console.WriteLine($"✓ Payload verified in database with ID: {verifyPayload.Tier3PayloadId}");
                        if (verifyPayload.Key?.ShortTitle != null)
                        {
                            System.Console.WriteLine($"✓ Verified {verifyPayload.Key.ShortTitle.Count} ShortTitle(s) in database");
                            foreach (var st in verifyPayload.Key.ShortTitle)
                            {
                                System.Console.WriteLine($"  - ShortTitle: {st.NationalShortTitle} (ID: {st.ShortTitleId})");
                                if (st.Edition != null)
                                {
                                    System.Console.WriteLine($"    - {st.Edition.Count} Edition(s)");
                                    foreach (var edition in st.Edition)
                                    {
                                        System.Console.WriteLine($"      - Edition: {edition.EditionName} (ID: {edition.EditionId})");
                                        if (edition.Segment != null)
                                        {
                                            System.Console.WriteLine($"        - {edition.Segment.Count} Segment(s)");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("⚠ WARNING: Payload not found in database after save!");
                    }
                }

                System.Console.WriteLine($"=== Tier2 Payload Database Insertion Complete ===");
                // True means SaveChanges and the verification query did not throw. It is not
                // affected by the verification result.
                return true;
            }
            catch (Exception ex)
            {
                // No file path is passed because this method works on an in-memory payload.
                LogTier2XmlError($"Failed to insert Tier2 payload into database: {ex.Message}", ex, null);
                System.Console.WriteLine($"Tier2 payload database insertion error: {ex.Message}");
                System.Console.WriteLine($"Exception type: {ex.GetType().Name}");
                System.Console.WriteLine($"Stack trace: {ex.StackTrace}");

                if (ex.InnerException != null)
                {
                    System.Console.WriteLine($"Inner exception: {ex.InnerException.Message}");
                    System.Console.WriteLine($"Inner exception type: {ex.InnerException.GetType().Name}");

                    // A second inner level is printed because EF Core's DbUpdateException wraps
                    // the database provider's exception, which can carry the specific cause.
                    if (ex.InnerException.InnerException != null)
                    {
                        System.Console.WriteLine($"Inner inner exception: {ex.InnerException.InnerException.Message}");
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Complete workflow: Tier2 XML → Database (Tier2 Payload Schema - CUASMessage)
        /// Handles multiple payloads in a single file (each payload will be inserted separately)
        /// </summary>
        /// <param name="filePath">Path to the Tier2 XML file containing payload(s) (CUASMessage schema)</param>
        /// <returns>True if all payloads were successful</returns>
        public static bool InsertTier2XmlIntoDatabase(string filePath)
        {
            // Controls the whole import: retrieve every payload from the file, then insert each
            // one on its own. Returns true only when at least one payload was found and every
            // insert succeeded.
            System.Console.WriteLine("=== TIER2 XML DATABASE IMPORT STARTED ===");
            System.Console.WriteLine($"File: {filePath}");

            // Retrieve ALL payloads from XML (handles multiple payloads in same file)
            var payloads = RetrieveTier2PayloadsFromXml(filePath);

            // An empty list here covers a missing file, a deserialization failure and a file that
            // maps to no payloads. All three stop the import with false.
            if (payloads == null || payloads.Count == 0)
            {
                System.Console.WriteLine("❌ Failed to retrieve payloads from XML - cannot import to database");
                LogTier2XmlError($"Failed to retrieve payloads from XML", null, filePath);
                System.Console.WriteLine("=== TIER2 XML DATABASE IMPORT FAILED ===");
                return false;
            }

            System.Console.WriteLine($"✓ Retrieved {payloads.Count} payload(s) from XML");

            // Insert each payload separately
            bool allSuccessful = true;
            int successCount = 0;
            int failureCount = 0;

            // Each insert uses its own context and SaveChanges, so one failure does not undo
            // earlier inserts. With three payloads where the second fails, the first and third are
            // stored, the summary reads 2 succeeded, 1 failed, and the method returns false.
            foreach (var payload in payloads)
            {
                bool success = InsertTier2PayloadIntoDatabase(payload);
                if (success)
                {
                    successCount++;
                }
                else
                {
                    failureCount++;
                    allSuccessful = false;
                }
            }

            System.Console.WriteLine($"TIER2 import summary: {successCount} succeeded, {failureCount} failed");
            System.Console.WriteLine($"=== TIER2 XML DATABASE IMPORT {(allSuccessful ? "SUCCESSFUL" : "PARTIAL/FAILED")} ===");

            return allSuccessful;
        }

        /// <summary>
        /// Sets up bidirectional navigation properties for proper EF Core saving
        /// </summary>
        private static void SetupNavigationProperties(Tier3Payload payload)
        {
            // Walks the graph top down and points each child at its parent so that EF Core sees
            // the relationships from both ends. A null payload or Key returns before anything is
            // set, and so does a null ShortTitle list at the next check. In both cases the
            // BenignFillMessage links at the end are skipped too.
            if (payload?.Key == null) return;

            // Set FK on payload
            payload.KeyId = payload.Key.KeyId;

            if (payload.Key.ShortTitle == null) return;

            // Set navigation properties for ShortTitle
            foreach (var shortTitle in payload.Key.ShortTitle)
            {
                // Set bidirectional relationship
                shortTitle.Key = payload.Key;
                // The foreign key value is copied from the Key along with the navigation
                // reference.
                shortTitle.KeyId = payload.Key.KeyId;

                // Ensure KMID has navigation property set
                if (shortTitle.KMID != null)
                {
                    // KMID gets a single back reference to its owning short title.
                    shortTitle.KMID.ShortTitle = shortTitle;
                }

                // Ensure Edition navigation properties are set
                if (shortTitle.Edition != null)
                {
                    // Each edition, and through it each caveat and segment, is attached to its
                    // parent in the same pass.
                    foreach (var edition in shortTitle.Edition)
                    {
                        edition.ShortTitle = shortTitle;

                        // Ensure EditionCaveat navigation properties are set
                        if (edition.EditionCaveats != null)
                        {
                            foreach (var caveat in edition.EditionCaveats)
                            {
                                caveat.Edition = edition;
                            }
                        }

                        // Ensure Segment navigation properties are set
                        if (edition.Segment != null)
                        {
                            foreach (var segment in edition.Segment)
                            {
                                segment.Edition = edition;
                            }
                        }
                    }
                }
            }

            // Set navigation properties for BenignFillMessage
            if (payload.BenignFillMessage != null)
            {
                // Benign fill messages hang directly off the payload, not off the key.
                foreach (var benignFill in payload.BenignFillMessage)
                {
                    benignFill.Tier3Payload = payload;
                }
            }
        }


        /// <summary>
        /// Logs Tier2 XML import errors to a log file and console (platform-independent path)
        /// </summary>
        /// <param name="message">Error message describing what went wrong</param>
        /// <param name="ex">Optional exception that caused the error</param>
        /// <param name="filePath">Optional path to the file being processed</param>
        private static void LogTier2XmlError(string message, Exception? ex = null, string? filePath = null)
        {
            // The log file sits in the application's base directory, and entries are appended to
            // it rather than overwriting it.
            string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tier2_xml_import_errors.log");
            // Local time with millisecond precision, so entries written close together still sort
            // in order.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string logEntry = $"[{timestamp}] TIER2 XML IMPORT ERROR: {message}";

            // The file path and exception parts are added only when given. A stack trace contains
            // line breaks, so an entry with an exception spans several lines in the file.
            if (!string.IsNullOrEmpty(filePath))
            {
                logEntry += $" | File: {filePath}";
            }

            if (ex != null)
            {
                logEntry += $" | Exception: {ex.GetType().Name}: {ex.Message}";
                if (ex.InnerException != null)
                {
                    logEntry += $" | Inner Exception: {ex.InnerException.Message}";
                }
                logEntry += $" | StackTrace: {ex.StackTrace}";
            }

            try
            {
                // AppendAllText creates the file if it does not exist.
                File.AppendAllText(logPath, logEntry + Environment.NewLine);
            }
            catch
            {
                // If we can't write to log file, at least log to console
            }

            // Also log to console
            System.Console.WriteLine(logEntry);
        }
    }
}
