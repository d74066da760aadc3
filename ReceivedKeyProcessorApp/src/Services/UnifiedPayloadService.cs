/*
 * Routes an XML payload file to the Tier-2 or Tier-3 service by sniffing its opening text. Each
 * public method reads at most the first five lines, joins them and looks for marker strings. A
 * CUAS marker selects Tier2PayloadService, a Tier3Payload marker selects Tier3PayloadService, and
 * anything else falls back to Tier-3. The three methods differ only in what they produce: one
 * payload, a database import result, or a list. Missing files, empty files and exceptions become
 * null, false or an empty list instead of being thrown, with messages written to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Unified service for handling both Tier-2 and Tier-3 payloads
    /// Automatically detects and processes the appropriate format
    /// </summary>
    public static class UnifiedPayloadService
    {
        /// <summary>
        /// Auto-detect and import XML payload (returns Tier3Payload)
        /// </summary>
        public static Tier3Payload ImportXmlPayload(string filePath)
        {
            // A missing path returns null before any detection is tried.
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                // Read first few lines to detect format
                var lines = File.ReadLines(filePath).Take(5).ToList();
                // Only these lines are examined. A marker that first appears after line five is
                // not seen, and the file drops through to the Tier-3 fallback.
                var xmlContent = string.Join("\n", lines);

                // An empty file gives no lines and so an empty string here. A file of blank lines
                // still joins into newline characters and goes on to the fallback.
                if (string.IsNullOrEmpty(xmlContent))
                {
                    return null;
                }

                // Detect format based on root element
                if (xmlContent.Contains("CUASMessage") || xmlContent.Contains("CUAS-Messages"))
                {
                    // Tier-2 payload (CUAS format)
                    var tier2Payloads = Tier2PayloadService.RetrieveTier2PayloadsFromXml(filePath);
                    // Tier-2 parsing yields Tier3Payload objects, and only the first non-null one
                    // is returned. The result is null if the list is null or holds none.
                    return tier2Payloads?.FirstOrDefault(p => p != null);
                }
                else if (xmlContent.Contains("Tier3Payload"))
                {
                    // Tier-3 payload (original format)
                    return Tier3PayloadService.RetrieveTier3PayloadFromXml(filePath);
                }

                // Try Tier-3 as default fallback
                return Tier3PayloadService.RetrieveTier3PayloadFromXml(filePath);
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the caller just sees null.
                Console.WriteLine($"Error detecting XML format: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Auto-detect and import XML payload to database
        /// </summary>
        public static bool ImportXmlToDatabase(string filePath)
        {
            Console.WriteLine($"=== UNIFIED PAYLOAD IMPORT STARTED ===");
            Console.WriteLine($"File: {filePath}");
            Console.WriteLine($"File exists: {File.Exists(filePath)}");

            if (!File.Exists(filePath))
            {
                Console.WriteLine($"❌ File does not exist!");
                Console.WriteLine($"=== UNIFIED PAYLOAD IMPORT FAILED ===");
                return false;
            }

            try
            {
                // Read first few lines to detect format
                var lines = File.ReadLines(filePath).Take(5).ToList();
                var xmlContent = string.Join("\n", lines);

                // At most 100 characters of the sniffed header are logged, and Math.Min keeps
                // Substring within bounds for short headers.
                Console.WriteLine($"First few lines: {xmlContent?.Substring(0, Math.Min(100, xmlContent?.Length ?? 0))}...");

                if (string.IsNullOrEmpty(xmlContent))
                {
                    Console.WriteLine($"❌ File content is empty!");
                    Console.WriteLine($"=== UNIFIED PAYLOAD IMPORT FAILED ===");
                    return false;
                }

                // Detect format based on root element
                if (xmlContent.Contains("CUASMessage") || xmlContent.Contains("CUAS-Messages"))
                {
                    // Tier-2 payload (CUAS format)
                    Console.WriteLine($"✓ Detected Tier2 format (CUASMessage)");
                    // Tier-2 markers are tested first, so a header mentioning both a CUAS marker
                    // and Tier3Payload goes to the Tier-2 importer, whose bool result is passed
                    // straight back.
                    var result = Tier2PayloadService.InsertTier2XmlIntoDatabase(filePath);
                    Console.WriteLine($"Tier2 import result: {(result ? "SUCCESS" : "FAILED")}");
                    Console.WriteLine($"=== UNIFIED PAYLOAD IMPORT COMPLETE ===");
                    return result;
                }
                else if (xmlContent.Contains("Tier3Payload"))
                {
                    // Tier-3 payload (original format)
                    Console.WriteLine($"✓ Detected Tier3 format (Tier3Payload)");
                    // The Tier-3 importer returns an object rather than a bool, and success here
                    // means it returned non-null.
                    var result = Tier3PayloadService.InsertXmlIntoDatabase(filePath);
                    Console.WriteLine($"Tier3 import result: {(result != null ? "SUCCESS" : "FAILED")}");
                    Console.WriteLine($"=== UNIFIED PAYLOAD IMPORT COMPLETE ===");
                    return result != null;
                }

                // Try Tier-3 as default fallback
                Console.WriteLine($"⚠ Unknown format, trying Tier3 as fallback");
                // Unrecognized headers are still handed to the Tier-3 importer, so rejecting an
                // unknown format is left to that importer.
                var result_fallback = Tier3PayloadService.InsertXmlIntoDatabase(filePath);
                Console.WriteLine($"Tier3 fallback import result: {(result_fallback != null ? "SUCCESS" : "FAILED")}");
                Console.WriteLine($"=== UNIFIED PAYLOAD IMPORT COMPLETE ===");
                return result_fallback != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ Error importing XML to database: {ex.Message}");
                Console.WriteLine($"Exception type: {ex.GetType().Name}");
                Console.WriteLine($"Stack trace: {ex.StackTrace}");
                // The inner exception's message is added when present; its stack trace is not
                // logged.
                if (ex.InnerException != null)
                {
                    Console.WriteLine($"Inner exception: {ex.InnerException.Message}");
                }
                Console.WriteLine($"=== UNIFIED PAYLOAD IMPORT FAILED ===");
                return false;
            }
        }

        /// <summary>
        /// Import XML payload and return list of Tier3Payloads (for compatibility)
        /// </summary>
        public static List<Tier3Payload> ImportAllXmlPayloads(string filePath)
        {
            // A missing file gives an empty list rather than null, so callers can iterate the
            // result without a null check.
            if (!File.Exists(filePath))
            {
                return new List<Tier3Payload>();
            }

            try
            {
                // Read first few lines to detect format
                var lines = File.ReadLines(filePath).Take(5).ToList();
                var xmlContent = string.Join("\n", lines);

                if (string.IsNullOrEmpty(xmlContent))
                {
                    return new List<Tier3Payload>();
                }

                // Detect format based on root element
                if (xmlContent.Contains("CUASMessage") || xmlContent.Contains("CUAS-Messages"))
                {
                    // Tier-2 payload (CUAS format)
                    return Tier2PayloadService.RetrieveTier2PayloadsFromXml(filePath);
                }
                else if (xmlContent.Contains("Tier3Payload"))
                {
                    // Tier-3 payload (original format)
                    var payload = Tier3PayloadService.RetrieveTier3PayloadFromXml(filePath);
                    // A single Tier-3 payload is wrapped in a one-element list to match the Tier-2
                    // list shape, and a null result becomes an empty list.
                    return payload != null ? new List<Tier3Payload> { payload } : new List<Tier3Payload>();
                }

                // Try Tier-3 as default fallback
                var fallbackPayload = Tier3PayloadService.RetrieveTier3PayloadFromXml(filePath);
                return fallbackPayload != null ? new List<Tier3Payload> { fallbackPayload } : new List<Tier3Payload>();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so an empty list here can mean a parse failure
                // as well as an empty or missing file.
                Console.WriteLine($"Error importing XML payloads: {ex.Message}");
                return new List<Tier3Payload>();
            }
        }
    }
}
