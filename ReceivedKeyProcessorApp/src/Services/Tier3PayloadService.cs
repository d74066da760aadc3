/*
 * Imports a Tier3 XML file into the database and reads stored payloads back out.
 * RetrieveTier3PayloadFromXml deserializes the file into an XML model and maps it to a domain
 * Tier3Payload, yielding null when the file is missing, the mapper yields null, or any step
 * throws. InsertTier3PayloadIntoDatabase does several things in turn: it publishes the payload to
 * the shared Global.Tier3XmlPayload, links each ShortTitle, Edition and Segment back to its
 * parent, runs deduplication, saves through a fresh KeyContext, and reloads the graph to report
 * what was stored. InsertXmlIntoDatabase chains the two steps and returns the payload only when
 * both succeed. Failures go to the console and, through LogTier3XmlError, to a log file beside the
 * executable.
 */
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services.XmlModels;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Service for Tier3 payload operations including XML deserialization and database persistence
    /// </summary>
    public static class Tier3PayloadService
    {
        /// <summary>
        /// Retrieves a Tier3Payload from an XML file
        /// </summary>
        /// <param name="filePath">Path to the Tier3 XML file</param>
        /// <returns>Tier3Payload object or null if deserialization failed</returns>
        public static Tier3Payload RetrieveTier3PayloadFromXml(string filePath)
        {
            System.Console.WriteLine($"=== TIER3 XML DESERIALIZATION STARTED ===");
            System.Console.WriteLine($"File: {filePath}");
            System.Console.WriteLine($"File exists: {System.IO.File.Exists(filePath)}");

            // A missing file is rejected before any deserialization is attempted, and the error
            // entry records the path.
            if (!System.IO.File.Exists(filePath))
            {
                System.Console.WriteLine($"❌ File does not exist!");
                LogTier3XmlError("File does not exist", filePath: filePath);
                return null;
            }

            // Starts as null so that both the exception path and a mapper that yields null reach
            // the final return with null.
            Tier3Payload tier3Payload = null;

            try
            {
                System.Console.WriteLine($"Attempting to deserialize XML...");
                
                // Deserialize XML file using SerializeService
                var deserializedPayload = SerializeService.DeserializeFromXmlFile<XmlTier3Payload>(filePath);
                // The null-conditional keeps this log line from throwing if deserialization yields
                // null.
                System.Console.WriteLine($"✓ XML deserialization successful. Payload: {deserializedPayload?.GetType().Name}");
                
                // Convert XML model to domain model
                System.Console.WriteLine($"Mapping to domain model...");
                // A null result here is treated as failure by the summary line and by callers,
                // even though no exception was raised.
                tier3Payload = XmlToDomainMapper.MapToDomain(deserializedPayload);
                
                System.Console.WriteLine($"✓ Domain mapping successful. Payload: {(tier3Payload != null ? "not null" : "null")}");
                
                if (tier3Payload != null)
                {
                    System.Console.WriteLine($"  Payload Format: {tier3Payload.PayloadFormat}");
                    System.Console.WriteLine($"  Origin: {tier3Payload.Origin}");
                    System.Console.WriteLine($"  Destination: {tier3Payload.Destination}");
                    
                    if (tier3Payload.Key != null)
                    {
                        var key = tier3Payload.Key;
                        System.Console.WriteLine($"  Key: not null");
                        // A null ShortTitle collection is reported as a count of 0 rather than
                        // throwing.
                        System.Console.WriteLine($"  ShortTitles count: {key.ShortTitle?.Count ?? 0}");
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"❌ TIER3 XML DESERIALIZATION ERROR: {ex.Message}");
                System.Console.WriteLine($"Exception type: {ex.GetType().Name}");
                System.Console.WriteLine($"Stack trace: {ex.StackTrace}");
                
                // The file entry is written before the inner exception details are printed, and it
                // carries only the first inner exception's message.
                LogTier3XmlError($"Failed to deserialize Tier3 XML: {ex.Message}", ex, filePath);

                if (ex.InnerException != null)
                {
                    System.Console.WriteLine($"Inner Exception: {ex.InnerException.Message}");
                    System.Console.WriteLine($"Inner exception type: {ex.InnerException.GetType().Name}");
                    if (ex.InnerException.InnerException != null)
                    {
                        System.Console.WriteLine($"Inner inner exception: {ex.InnerException.InnerException.Message}");
                    }
                }

                // Discards any payload mapped before the throw, so the catch path returns null.
                tier3Payload = null;
            }

            System.Console.WriteLine($"=== TIER3 XML DESERIALIZATION COMPLETE: {(tier3Payload != null ? "SUCCESS" : "FAILED")} ===");
            return tier3Payload;
        }

        /// <summary>
        /// Inserts a Tier3Payload into the database
        /// </summary>
        /// <param name="tier3Payload">Tier3Payload object to insert</param>
        /// <returns>True if insertion was successful</returns>
        public static bool InsertTier3PayloadIntoDatabase(Tier3Payload tier3Payload)
        {
            // Everything below runs inside this try. Any exception during logging, link fix-up,
            // deduplication or saving ends with false.
            try
            {
                // A null payload skips every step below. InsertXmlIntoDatabase never passes null
                // because it returns early on a failed read.
                if (tier3Payload != null)
                {
                    // Link the payload to global state
                    Global.Tier3XmlPayload = tier3Payload;

                    // Debug: Log payload details
                    System.Console.WriteLine($"=== Tier3 Payload Database Insertion ===");
                    System.Console.WriteLine($"Payload ID: {tier3Payload.Tier3PayloadId}");
                    System.Console.WriteLine($"Payload Format: {tier3Payload.PayloadFormat}");
                    System.Console.WriteLine($"Origin: {tier3Payload.Origin}");
                    System.Console.WriteLine($"Destination: {tier3Payload.Destination}");
                    System.Console.WriteLine($"Version: {tier3Payload.Version}");
                    System.Console.WriteLine($"Timestamp: {tier3Payload.Timestamp}");
                    
                    if (tier3Payload.Key != null)
                    {
                        System.Console.WriteLine($"Key ID: {tier3Payload.Key.KeyId}");
                        System.Console.WriteLine($"Key EkmsUID: {tier3Payload.Key.EkmsUID}");
                        System.Console.WriteLine($"Key IssueDate: {tier3Payload.Key.IssueDate}");
                        System.Console.WriteLine($"ShortTitles count: {tier3Payload.Key.ShortTitle?.Count ?? 0}");
                        
                        if (tier3Payload.Key.ShortTitle != null)
                        {
                            foreach (var shortTitle in tier3Payload.Key.ShortTitle)
                            {
                                System.Console.WriteLine($"  ShortTitle ID: {shortTitle.ShortTitleId}, Name: {shortTitle.NationalShortTitle}, MaterialType: {shortTitle.MaterialType}");
                                System.Console.WriteLine($"    KMID: {(shortTitle.KMID != null ? shortTitle.KMID.KMIDValue : "null")}");
                                System.Console.WriteLine($"    Editions count: {shortTitle.Edition?.Count ?? 0}");
                                if (shortTitle.Edition != null)
                                {
                                    foreach (var edition in shortTitle.Edition)
                                    {
                                        System.Console.WriteLine($"      Edition ID: {edition.EditionId}, Name: {edition.EditionName}");
                                        System.Console.WriteLine($"        Segments count: {edition.Segment?.Count ?? 0}");
                                        if (edition.Segment != null)
                                        {
                                            foreach (var segment in edition.Segment)
                                            {
                                                System.Console.WriteLine($"          Segment ID: {segment.SegmentId}, Number: {segment.Number}, Size: {segment.Size}");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    // Benign fill messages are listed only when the collection exists and is
                    // non-empty.
                    if (tier3Payload.BenignFillMessage != null && tier3Payload.BenignFillMessage.Count > 0)
                    {
                        System.Console.WriteLine($"BenignFillMessages count: {tier3Payload.BenignFillMessage.Count}");
                        foreach (var benignFill in tier3Payload.BenignFillMessage)
                        {
                            System.Console.WriteLine($"  BenignFillMessage ID: {benignFill.BenignFillMessageId}, UID: {benignFill.UID}");
                        }
                    }

                    // Global.Tier3XmlPayload has already been set at this point, so it keeps this
                    // payload even when this check returns false and nothing is saved.
                    // InsertXmlIntoDatabase then reports an import failure.
                    if (tier3Payload.Key?.ShortTitle == null)
                    {
                        System.Console.WriteLine("No Key or ShortTitle collection found; skipping link fix-up.");
                        return false;
                    }

                    // Link ShortTitles back to their Key and enforce FK integrity
                    foreach (var shortTitle in tier3Payload.Key.ShortTitle)
                    {
                        // Both the navigation and the foreign key value are set. The navigation
                        // lets EF Core insert the parent before the child, and the copied id gives
                        // the child the parent's current key value.
                        shortTitle.Key = tier3Payload.Key;
                        shortTitle.KeyId = tier3Payload.Key.KeyId;

                        // Link Editions back to their ShortTitle and enforce FK integrity
                        foreach (var edition in shortTitle.Edition)
                        {
                            // These link loops assume every ShortTitle has a non-null Edition list
                            // and every Edition a non-null Segment list. A null list throws, is
                            // caught below, and the method returns false.
                            edition.ShortTitle = shortTitle;
                            edition.ShortTitleId = shortTitle.ShortTitleId;

                            // Link Segments back to their Edition and enforce FK integrity
                            foreach (var segment in edition.Segment)
                            {
                                segment.Edition = edition;
                                segment.EditionId = edition.EditionId;
                            }
                        }
                    }

                    // Link the Tier3 payload to the Key
                    tier3Payload.KeyId = tier3Payload.Key.KeyId;

                    // Insert Tier3 payload into database
                    using (KeyContext db = new KeyContext())
                    {
                        // Prints "Default" when no custom database path has been set on
                        // KeyContext.
                        System.Console.WriteLine($"Database path: {KeyContext.CustomDatabasePath ?? "Default"}");
                        System.Console.WriteLine($"Calling db.Add(tier3Payload)...");
                        
                        // Log database connection string
                        string connectionString = db.Database.GetConnectionString();
                        System.Console.WriteLine($"Database connection string: {connectionString}");
                        
                        // Deduplication runs on the same context before Add. Whatever it changes
                        // in the payload graph or in the context's tracking is therefore in place
                        // when the graph is added.
                        PayloadImportDedupService.DeduplicatePayload(tier3Payload, db);

                        // Add walks every entity reachable from the payload (Key, ShortTitles,
                        // Editions, Segments, benign fill messages). Each one the context is not
                        // already tracking starts being tracked in the Added state.
                        db.Add(tier3Payload);
                        
                        System.Console.WriteLine($"Calling db.SaveChanges()...");
                        // The returned count covers every row written across the graph. For
                        // example, a payload with a key, one short title, one edition and two
                        // segments, none deduplicated, gives 6.
                        int entriesSaved = db.SaveChanges();
                        System.Console.WriteLine($"SaveChanges completed. Entries saved: {entriesSaved}");
                        
                        // Verify the data was saved
                        System.Console.WriteLine($"Verifying saved data...");
                        // This runs on the same context, so EF Core returns the instances it is
                        // already tracking. The check mainly confirms that a row with this id
                        // exists after the save.
                        var savedPayload = db.Tier3Payloads
                            .Include(p => p.Key)
                                .ThenInclude(k => k.ShortTitle)
                                    .ThenInclude(st => st.Edition)
                                        .ThenInclude(ed => ed.Segment)
                            .Include(p => p.BenignFillMessage)
                            .FirstOrDefault(p => p.Tier3PayloadId == tier3Payload.Tier3PayloadId);
                        
                        if (savedPayload != null)
                        {
                            System.Console.WriteLine($"✓ Payload verified in database with ID: {savedPayload.Tier3PayloadId}");
                            if (savedPayload.Key?.ShortTitle != null)
                            {
                                System.Console.WriteLine($"✓ Verified {savedPayload.Key.ShortTitle.Count} ShortTitle(s) in database");
                                foreach (var st in savedPayload.Key.ShortTitle)
                                {
                                    System.Console.WriteLine($"  - ShortTitle: {st.NationalShortTitle} (ID: {st.ShortTitleId})");
                                    if (st.Edition != null)
                                    {
                                        System.Console.WriteLine($"    - {st.Edition.Count} Edition(s)");
                                        foreach (var ed in st.Edition)
                                        {
                                            System.Console.WriteLine($"      - Edition: {ed.EditionName} (ID: {ed.EditionId})");
                                            if (ed.Segment != null)
                                            {
                                                System.Console.WriteLine($"        - {ed.Segment.Count} Segment(s)");
                                            }
                                        }
                                    }
                                }
                            }
                            if (savedPayload.BenignFillMessage != null && savedPayload.BenignFillMessage.Count > 0)
                            {
                                System.Console.WriteLine($"✓ Verified {savedPayload.BenignFillMessage.Count} BenignFillMessage(s) in database");
                            }
                        }
                        else
                        {
                            // A missing row only produces a warning; the method still goes on to
                            // return true.
                            System.Console.WriteLine($"⚠ WARNING: Payload not found in database after save!");
                        }
                    }
                    
                    System.Console.WriteLine($"=== Tier3 Payload Database Insertion Complete ===");
                }
            }
            catch (System.Exception ex)
            {
                // Every failure inside the try ends here, including validation-free exceptions
                // from SaveChanges. The details go to the console only; this path does not call
                // LogTier3XmlError.
                System.Console.WriteLine($"TIER3 XML IMPORT ERROR: Failed to insert Tier3 payload into database: {ex.Message}");
                System.Console.WriteLine($"Exception type: {ex.GetType().Name}");
                System.Console.WriteLine($"Stack trace: {ex.StackTrace}");
                if (ex.InnerException != null)
                {
                    System.Console.WriteLine($"Inner Exception: {ex.InnerException.Message}");
                    System.Console.WriteLine($"Inner exception type: {ex.InnerException.GetType().Name}");
                    if (ex.InnerException.InnerException != null)
                    {
                        System.Console.WriteLine($"Inner inner exception: {ex.InnerException.InnerException.Message}");
                    }
                }
                // Returning false makes InsertXmlIntoDatabase log its own file entry and return
                // null.
                return false;
            }

            // Reached after a completed save, or when the payload was null.
            return true;
        }

        /// <summary>
        /// Retrieves Tier3Payload from XML file and inserts it into database
        /// </summary>
        /// <param name="filePath">Path to the Tier3 XML file</param>
        /// <returns>The deserialized Tier3Payload or null if operation failed</returns>
        public static Tier3Payload InsertXmlIntoDatabase(string filePath)
        {
            System.Console.WriteLine($"=== TIER3 XML DATABASE IMPORT STARTED ===");
            System.Console.WriteLine($"File: {filePath}");
            
            // First, retrieve the payload from XML
            Tier3Payload tier3Payload = RetrieveTier3PayloadFromXml(filePath);

            // RetrieveTier3PayloadFromXml has already logged its own error, so a failed read adds
            // a second, more general entry to the log file.
            if (tier3Payload == null)
            {
                System.Console.WriteLine($"❌ Failed to retrieve payload from XML - cannot import to database");
                LogTier3XmlError("Failed to retrieve payload from XML", filePath: filePath);
                System.Console.WriteLine($"=== TIER3 XML DATABASE IMPORT FAILED ===");
                return null;
            }

            // Then insert into database
            if (InsertTier3PayloadIntoDatabase(tier3Payload))
            {
                System.Console.WriteLine($"✓ TIER3 XML DATABASE IMPORT SUCCESSFUL");
            }
            else
            {
                System.Console.WriteLine($"❌ TIER3 XML DATABASE IMPORT FAILED");
                // Returns null even though Global.Tier3XmlPayload may already point at this
                // payload, since InsertTier3PayloadIntoDatabase sets it before any check or save.
                LogTier3XmlError("Failed to insert Tier3 payload into database", filePath: filePath);
                return null;
            }
            
            System.Console.WriteLine($"=== TIER3 XML DATABASE IMPORT COMPLETE ===");
            // Returns the same instance that was passed to the context, not a reloaded copy.
            return tier3Payload;
        }

        /// <summary>
        /// Retrieves all Tier3Payloads from the database
        /// </summary>
        /// <returns>List of all Tier3Payload objects with related data</returns>
        public static List<Tier3Payload> RetrieveDataFromDatabase()
        {
            // The context is disposed on return, so the caller gets detached entities that hold
            // only the navigations loaded by the Include chain below.
            using (KeyContext db = new KeyContext())
            {
                // Loads Key, ShortTitle, Edition and Segment but not BenignFillMessage. The benign
                // fill collections on these results are therefore not loaded, unlike in the
                // verification query after insertion.
                return db.Tier3Payloads
                    .Include(s => s.Key)
                        .ThenInclude(s => s.ShortTitle)
                            .ThenInclude(s => s.Edition)
                                .ThenInclude(s => s.Segment)
                    .ToList();
            }
        }

        /// <summary>
        /// Retrieves a specific Tier3Payload from the database by ID
        /// </summary>
        /// <param name="id">Tier3Payload ID</param>
        /// <returns>List holding the matching Tier3Payload with related data, empty if not found</returns>
        public static List<Tier3Payload> RetrieveDataFromDatabaseById(int id)
        {
            // Uses a short-lived context, as RetrieveDataFromDatabase does. The same Include chain
            // omits BenignFillMessage.
            using (KeyContext db = new KeyContext())
            {
                // Filtering with Where and ToList means an unknown id yields an empty list rather
                // than null or an exception.
                return db.Tier3Payloads
                    .Include(s => s.Key)
                        .ThenInclude(s => s.ShortTitle)
                            .ThenInclude(s => s.Edition)
                                .ThenInclude(s => s.Segment)
                    .Where(s => s.Tier3PayloadId == id)
                    .ToList();
            }
        }

        /// <summary>
        /// Logs Tier3 XML import errors to a dedicated log file and to the console
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="ex">Exception object (optional)</param>
        /// <param name="filePath">File path being imported (optional)</param>
        private static void LogTier3XmlError(string message, System.Exception ex = null, string filePath = null)
        {
            // The log sits in the application's base directory, not beside the imported file, so
            // entries from every import accumulate in one file.
            string logFile = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "tier3_xml_import_errors.log");
            // Uses local time with milliseconds, so entries written in quick succession still sort
            // in order.
            string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // For example, a missing file gives "[timestamp] TIER3 XML IMPORT ERROR: File does not
            // exist | File: <path>".
            string logEntry = $"[{timestamp}] TIER3 XML IMPORT ERROR: {message}";
            
            if (!string.IsNullOrEmpty(filePath))
            {
                logEntry += $" | File: {filePath}";
            }
            
            // Only the first level of inner exception is recorded here, while the console output
            // in the callers goes one level deeper.
            if (ex != null)
            {
                logEntry += $" | Exception: {ex.GetType().Name}: {ex.Message}";
                if (ex.InnerException != null)
                {
                    logEntry += $" | Inner Exception: {ex.InnerException.Message}";
                }
                logEntry += $" | StackTrace: {ex.StackTrace}";
            }
            
            // Any failure to append, such as a read-only directory, is swallowed. Logging is
            // called from catch blocks, where a new exception would replace the original failure.
            try
            {
                System.IO.File.AppendAllText(logFile, logEntry + System.Environment.NewLine);
            }
            catch
            {
            }

            // The entry is echoed to the console whether or not the file write succeeded, so the
            // console always carries every logged error.
            System.Console.WriteLine(logEntry);
        }
    }
}
