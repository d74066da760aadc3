/*
 * Converts an 8727 binary file to a temporary XML file through the EKMS2 service, then either only
 * checks that XML or checks it and loads it into the database. Both public methods follow the same
 * steps: log the input, convert it, confirm the XML path exists, work on the XML, and hand the
 * temp file to ZeroizeFileAsync in a finally block. Each public method reports failure by
 * returning false rather than throwing, and its progress goes to both the console and a log file
 * in the temp folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using ReceivedKeyProcessorApp.Application.Contracts.Services;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Services;

namespace ReceivedKeyProcessorApp.Services
{
    public class Parsing8727Service : I8727ParsingService
    {
        private readonly IFileService _fileService;
        private readonly IEKMS2Service _ekms2Service;
        private readonly string _logFilePath;

        public Parsing8727Service(IFileService fileService, IEKMS2Service ekms2Service)
        {
            _fileService = fileService;
            _ekms2Service = ekms2Service;
            // Every instance appends to this same file name under the user's temp folder, so parse
            // and import runs interleave in one growing log.
            _logFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RKPA_8727_Import.log");
        }

        /// <summary>
        /// Writes a timestamped line to the log file and the bare message to the console; because
        /// the console write follows the file append inside the same try, a failed append also
        /// skips the console line.
        /// </summary>
        private void LogMessage(string message)
        {
            try
            {
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                var logMessage = $"[{timestamp}] {message}{Environment.NewLine}";
                System.IO.File.AppendAllText(_logFilePath, logMessage);
                Console.WriteLine(message);
            }
            catch (Exception)
            {
                // Ignore logging errors
            }
        }

        /// <summary>
        /// Returns true only when conversion yields an existing XML file containing at least one
        /// Key, ShortTitle or Edition element; a missing input, an empty converter result, a
        /// missing temp file or any exception all yield false.
        /// </summary>
        public async Task<bool> Parse8727FileAsync(string filePath)
        {
            LogMessage("=== 8727 PARSE STARTED ===");
            LogMessage("File path: " + filePath);
            LogMessage($"File exists: {System.IO.File.Exists(filePath)}");

            // These diagnostics use System.IO directly, while the pass/fail decision below uses
            // _fileService.FileExists.
            if (System.IO.File.Exists(filePath))
            {
                LogMessage($"File size: {new System.IO.FileInfo(filePath).Length} bytes");
            }

            // Declared outside the try so the finally block can see it; if conversion throws, it
            // stays null and no cleanup is attempted.
            string tempXmlPath = null;
            try
            {
                // Validate file exists
                if (!_fileService.FileExists(filePath))
                {
                    LogMessage("✗ File does not exist: " + filePath);
                    return false;
                }

                // Convert 8727 binary to XML using EKMS2Service
                LogMessage("Calling EKMS2Service.ConvertBinaryToXmlAsync for parsing...");
                // Coalescing null to an empty string lets one IsNullOrEmpty check cover both a
                // null and an empty result from the converter.
                tempXmlPath = await _ekms2Service.ConvertBinaryToXmlAsync(filePath) ?? "";
                if (string.IsNullOrEmpty(tempXmlPath))
                {
                    LogMessage("✗ EKMS2Service returned null tempXmlPath for parsing");
                    return false;
                }

                LogMessage("EKMS2Service returned tempXmlPath for parsing: " + tempXmlPath);
                LogMessage($"Temp XML file exists: {System.IO.File.Exists(tempXmlPath)}");

                if (!_fileService.FileExists(tempXmlPath))
                {
                    LogMessage("✗ Temp XML file does not exist for parsing: " + tempXmlPath);
                    return false;
                }

                // Validate the generated XML file (Key, ShortTitle or Edition nodes)
                LogMessage("Validating generated XML...");
                // Validation failure is not an exception; the temp file is still cleaned up and
                // false is returned.
                var isValidXml = await ValidateGeneratedXmlAsync(tempXmlPath);
                LogMessage($"XML validation result: {isValidXml}");

                // Cleanup temp file using EKMS2Service for proper secure deletion
                LogMessage("Cleaning up temp file: " + tempXmlPath);
                await _ekms2Service.ZeroizeFileAsync(tempXmlPath);

                LogMessage($"=== 8727 PARSE COMPLETED === Success: {isValidXml}");
                return isValidXml;
            }
            catch (Exception ex)
            {
                LogMessage("✗ Error parsing 8727 file: " + ex.Message);
                LogMessage("Stack trace: " + ex.StackTrace);
                return false;
            }
            finally
            {
                // Ensure cleanup even if something fails
                if (!string.IsNullOrEmpty(tempXmlPath))
                {
                    LogMessage("Finally: Cleaning up temp file: " + tempXmlPath);
                    await _ekms2Service.ZeroizeFileAsync(tempXmlPath);
                }
            }
        }

        /// <summary>
        /// Loads the XML with XmlResolver set to null so external resources referenced by the
        /// document are not resolved, then searches all descendants for the three element names. A
        /// load or parse error returns false instead of propagating. For example, a root holding
        /// only one Edition element passes.
        /// </summary>
        private async Task<bool> ValidateGeneratedXmlAsync(string xmlPath)
        {
            try
            {
                var doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.Load(xmlPath);

                // Check if it has expected structure (Key, ShortTitle, Edition nodes)
                if (doc.DocumentElement == null)
                {
                    return false;
                }

                var keyNodes = doc.GetElementsByTagName("Key");
                var shortTitleNodes = doc.GetElementsByTagName("ShortTitle");
                var editionNodes = doc.GetElementsByTagName("Edition");

                // Any single non-zero count is enough: zero Key and zero ShortTitle elements with
                // two Edition elements still returns true.
                return keyNodes.Count > 0 || shortTitleNodes.Count > 0 || editionNodes.Count > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike Parse8727FileAsync, this does not check the source file through _fileService
        /// first; a missing source surfaces as an empty result or an exception from the converter,
        /// both ending in false.
        /// </summary>
        public async Task<bool> ImportToDatabaseAsync(string filePath)
        {
            LogMessage("=== 8727 IMPORT STARTED ===");
            LogMessage("File path: " + filePath);
            LogMessage($"File exists: {System.IO.File.Exists(filePath)}");

            if (System.IO.File.Exists(filePath))
            {
                LogMessage($"File size: {new System.IO.FileInfo(filePath).Length} bytes");
            }

            string? tempXmlPath = null;
            try
            {
                // First convert to XML (8727 -> XML)
                LogMessage("Calling EKMS2Service.ConvertBinaryToXmlAsync...");
                tempXmlPath = await _ekms2Service.ConvertBinaryToXmlAsync(filePath) ?? "";
                if (string.IsNullOrEmpty(tempXmlPath))
                {
                    LogMessage("✗ EKMS2Service returned null tempXmlPath");
                    return false;
                }

                LogMessage("EKMS2Service returned tempXmlPath: " + tempXmlPath);
                LogMessage($"Temp XML file exists: {System.IO.File.Exists(tempXmlPath)}");

                // Then import the XML to database
                if (!_fileService.FileExists(tempXmlPath))
                {
                    LogMessage("✗ Temp XML file does not exist: " + tempXmlPath);
                    return false;
                }

                LogMessage("Calling ImportXmlToDatabaseAsync...");
                // False here means the XML lacked the expected elements or the database insert
                // threw; the finally block still cleans up the temp file.
                var result = await ImportXmlToDatabaseAsync(tempXmlPath);
                LogMessage($"=== 8727 IMPORT COMPLETED === Success: {result}");

                return result;
            }
            catch (Exception ex)
            {
                LogMessage("✗ Error importing 8727 file to database: " + ex.Message);
                LogMessage("Stack trace: " + ex.StackTrace);
                return false;
            }
            finally
            {
                // Cleanup temp file
                if (!string.IsNullOrEmpty(tempXmlPath))
                {
                    LogMessage("Cleaning up temp file: " + tempXmlPath);
                    await _ekms2Service.ZeroizeFileAsync(tempXmlPath);
                }
            }
        }

        /// <summary>
        /// Repeats the same structure rule as ValidateGeneratedXmlAsync before inserting, but
        /// reports only to the console, not the log file. Exceptions from the load or the insert
        /// are caught here, so ImportToDatabaseAsync sees only false.
        /// </summary>
        private async Task<bool> ImportXmlToDatabaseAsync(string xmlPath)
        {
            try
            {
                // Validate the XML file first
                var doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.Load(xmlPath);

                if (doc.DocumentElement == null)
                {
                    return false;
                }

                // Check if it has expected structure
                var keyNodes = doc.GetElementsByTagName("Key");
                var shortTitleNodes = doc.GetElementsByTagName("ShortTitle");
                var editionNodes = doc.GetElementsByTagName("Edition");

                // Rejects the document only when all three counts are zero, the inverse of the
                // rule in ValidateGeneratedXmlAsync.
                if (keyNodes.Count == 0 && shortTitleNodes.Count == 0 && editionNodes.Count == 0)
                {
                    Console.WriteLine("XML does not contain expected structure (Key, ShortTitle, or Edition nodes)");
                    return false;
                }

                // Import the XML to database using SerializeService
                Console.WriteLine("Importing XML data from: " + xmlPath);
                // This static call runs synchronously; returning true depends only on it not
                // throwing.
                SerializeService.InsertXmlIntoDatabase(xmlPath);
                Console.WriteLine("XML import completed successfully");

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error importing XML to database: " + ex.Message);
                Console.WriteLine("Stack trace: " + ex.StackTrace);
                return false;
            }
        }
    }
}
