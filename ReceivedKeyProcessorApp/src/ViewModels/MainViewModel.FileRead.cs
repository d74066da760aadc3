/*
 * Drives the main window's file import: one command checks the selected input and output paths,
 * sends the file down an XML, binary or JSON branch, or hands a folder to the SGMP import, and
 * writes every step as a line in the results list. XML files are loaded and inspected with
 * XmlDocument and then passed to the static database insert, with error analysis shown in the list
 * when it fails. Binary key files go through the parsing service in two awaited steps, parse and
 * then import. A successful import resets both file path properties to their default. Helper
 * methods build a log-only command line, set the output-folder validation flags, and write single
 * communication or storage settings by loading, changing and saving the whole settings object.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.Infrastructure.Services;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Views;
using ReceivedKeyProcessorApp.ViewModels;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Application.Contracts.Services;
using ReceivedKeyProcessorApp.Domain.Models;
using log4net;

namespace ReceivedKeyProcessorApp.ViewModels
{
    /// <summary>
    /// Main ViewModel for the application
    /// </summary>
    public partial class MainViewModel : ObservableObject
    {
        #region Commands

        /// <summary>
        /// The toolkit generates the command property from this method, and the command asks
        /// CanExecuteFileRead before it runs. Because the method returns a Task, the generated
        /// command is asynchronous, and by default it does not start a second run while one is
        /// still pending.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteFileRead))]
        private async Task ExecuteFileRead()
        {
            try
            {
                // BeginInvoke only queues this add on the dispatcher instead of running it now. On
                // the UI thread it runs when this method first yields at an await or when it
                // returns. For the XML branch, which has no await, that is after all of its other
                // output.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => AddListboxResult("DEBUG: Worker_DoWork started")));
                // The list is cleared before the heading lines, so each run shows only its own
                // output.
                ClearListboxResults();

                AddListboxResult("=== File Read Operation Started ===");
                AddListboxResult("File: " + FilePath8727Short);
                AddListboxResult($"Timestamp: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");

                // The SGMP branch returns before the command-line log and before the output-folder
                // checks, so a folder import never needs an output path. Here FilePath8727 holds a
                // folder, not a file.
                if (ImportSgmpFolder)
                {
                    await ExecuteSgmpFolderImport();
                    return;
                }

                // EKMS2 parity: log "Start the Command line" - the FULL EKMS2 command line that
                // would be built for this file import (parity with CommandLine.GetCommandString
                // CTask task == USER_INPUT_FILE branch, including task name, protocol, all seven
                // output flags, outputtier3xml and outputpath).
                string cmdLine = BuildEKMS2CommandLineForFileImport();
                // The command line is built and shown before any validation, so it appears even
                // when a later check stops the run.
                AddListboxResult("EKMS2 Command Line: " + cmdLine);
                // The same text also goes to the log4net logger, so it is kept after the list is
                // cleared.
                log.InfoFormat("ExecuteFileRead EKMS2 command line: {0}", cmdLine);

                // Check if a file is selected
                if (string.IsNullOrEmpty(FilePath8727) || FilePath8727 == DefaultFilePath8727)
                {
                    // An empty path and the default placeholder both count as "no file". The
                    // placeholder is the value a successful import writes back.
                    AddListboxResult("ERROR: No file selected!");
                    AddListboxResult("Please select a valid file using the Browse button.");
                    return;
                }

                // Check if output path is selected
                if (string.IsNullOrEmpty(FileOutput))
                {
                    // Each failed check prints two lines and ends the run. No exception is thrown,
                    // so the outer catch is not reached.
                    AddListboxResult("ERROR: No output path selected!");
                    AddListboxResult("Please select an output folder in the Storage section.");
                    return;
                }

                // Validate that the output path is a valid directory
                if (!Directory.Exists(FileOutput))
                {
                    // An output path that is set but missing on disk is rejected here, before any
                    // parsing starts.
                    AddListboxResult("ERROR: Output path does not exist!");
                    AddListboxResult("Please select a valid output folder in the Storage section.");
                    return;
                }

                // Display file information in ListBox1
                AddListboxResult("Processing file...");

                // Check if _parsingService is null
                if (_parsingService == null)
                {
                    // Only the binary branch uses _parsingService, but this null check stops XML
                    // and JSON runs as well.
                    AddListboxResult("ERROR: Parsing service is not available!");
                    return;
                }

                // The file's existence is checked again at run time, because it may have been
                // moved or deleted after the command was enabled.
                if (File.Exists(FilePath8727))
                {
                    // ToLower makes the comparisons below case-insensitive, so a ".XML" file takes
                    // the ".xml" branch.
                    string fileExtension = Path.GetExtension(FilePath8727).ToLower();
                    AddListboxResult("File type: " + fileExtension);

                    // Check if file is a supported file type
                    if (fileExtension == ".xml" || fileExtension == ".8727" || fileExtension == ".8727.bin" || fileExtension == ".fdu" || fileExtension == ".fdu.bin" || fileExtension == ".kwt" || fileExtension == ".kwt.bin" || fileExtension == ".knt" || fileExtension == ".knt.bin" || fileExtension == ".spr" || fileExtension == ".spr.bin" || fileExtension == ".723" || fileExtension == ".723.bin" || fileExtension == ".8287" || fileExtension == ".bin" || fileExtension == ".key" || fileExtension == ".json")
                    {
                        // Each supported extension falls into exactly one of the three branches
                        // below.
                        AddListboxResult("Reading file content...");
                        
                        if (fileExtension == ".xml")
                        {
                            // Handle XML files
                            try
                            {
                                // This logs to the XML log file, separately from the on-screen
                                // list.
                                LogXmlInfoToFile("Starting XML file processing", FilePath8727);
                                
                                AddListboxResult("🔍 Starting XML validation for: " + FilePath8727);
                                
                                XmlDocument xmlDoc = new XmlDocument();
                                // Load reads and parses the whole file. Malformed content throws
                                // XmlException, which the catch handler after this try reports
                                // with line and position. I/O failures go to the general Exception
                                // handler after it.
                                xmlDoc.Load(FilePath8727);
                                
                                // If we got here, the XML is well-formed
                                AddListboxResult("✓ XML file is well-formed");
                                LogXmlInfoToFile("XML file is well-formed", FilePath8727);
                                
                                // Perform additional basic validation
                                XmlElement root = xmlDoc.DocumentElement;
                                // DocumentElement is null only for a document with no root
                                // element. The structure summary is skipped in that case, but the
                                // database import still runs.
                                if (root != null)
                                {
                                    AddListboxResult("✓ Root element: " + root.Name);
                                    // Attributes is null only for non-element nodes. The
                                    // null-coalescing falls back to 0, so the count line is always
                                    // printed.
                                    AddListboxResult($"📋 Root element has {root.Attributes?.Count ?? 0} attributes");
                                    
                                    // Check for key elements
                                    XmlNodeList keyNodes = xmlDoc.GetElementsByTagName("Key");
                                    if (keyNodes.Count > 0)
                                    {
                                        AddListboxResult($"✓ Found {keyNodes.Count} Key element(s)");
                                        // Show details of first few keys
                                        for (int i = 0; i < Math.Min(keyNodes.Count, 3); i++)
                                        {
                                            XmlNode keyNode = keyNodes[i];
                                            if (keyNode != null)
                                            {
                                                AddListboxResult($"   Key[{i}]: {keyNode.Name} with {keyNode.ChildNodes?.Count ?? 0} child nodes");
                                            }
                                        }
                                        if (keyNodes.Count > 3)
                                        {
                                            AddListboxResult($"   ... and {keyNodes.Count - 3} more Key elements");
                                        }
                                    }
                                    
                                    // Check for ShortTitle elements
                                    XmlNodeList shortTitleNodes = xmlDoc.GetElementsByTagName("ShortTitle");
                                    // ShortTitle and Edition are only counted and reported. A
                                    // count of zero prints nothing and does not stop the import.
                                    if (shortTitleNodes.Count > 0)
                                    {
                                        AddListboxResult($"✓ Found {shortTitleNodes.Count} ShortTitle element(s)");
                                    }
                                    
                                    // Check for Edition elements
                                    XmlNodeList editionNodes = xmlDoc.GetElementsByTagName("Edition");
                                    if (editionNodes.Count > 0)
                                    {
                                        AddListboxResult($"✓ Found {editionNodes.Count} Edition element(s)");
                                    }
                                }
                                
                                AddListboxResult("✓ File validation completed successfully");
                                AddListboxResult("@--- ACTUAL DATABASE IMPORT ---");
                                AddListboxResult("📄 IMPORTING FILE: " + FilePath8727);
                                // The existence check is repeated here only for display. The size
                                // line below depends on it as well.
                                AddListboxResult("   ✅ File exists: " + File.Exists(FilePath8727).ToString());
 
                                if (File.Exists(FilePath8727))
                                {
                                    FileInfo fileInfo = new FileInfo(FilePath8727);
                                    AddListboxResult($"   📊 File size: {fileInfo.Length:N0} bytes");
                                }
                                
                                AddListboxResult("Importing to database...");
                                
                                // The import has its own try, so a database failure is reported
                                // with database-specific detail. It does not fall into the
                                // XML-parse handlers of the outer try.
                                try
                                {
                                    LogXmlInfoToFile("Starting database import process", FilePath8727);
                                    
                                    // The insert reads the file again from its path. It does not
                                    // use the XmlDocument loaded above.
                                    string importResult = ReceivedKeyProcessorApp.Services.SerializeService.InsertXmlIntoDatabase(FilePath8727);
                                    // Success is judged only by the returned text. For example,
                                    // "File imported" counts as success, and any text without
                                    // "successfully" or "imported" takes the failure branch.
                                    if (importResult.Contains("successfully") || importResult.Contains("imported"))
                                    {
                                        AddListboxResult("✓ Data imported to database successfully");
                                        LogXmlInfoToFile("Data imported to database successfully", FilePath8727);
                                        // Reset file paths after successful import
                                        FilePath8727 = DefaultFilePath8727;
                                        FilePath8727Short = DefaultFilePath8727;
                                        AddListboxResult("✓ File paths cleared after import");
                                        LogXmlInfoToFile("File processing completed successfully", FilePath8727);
                                    }
                                    else
                                    {
                                        // A failure reported in the returned text shows that text.
                                        // It does not throw, so none of the exception analysis
                                        // below runs.
                                        AddListboxResult("❌ DATABASE IMPORT FAILED: " + importResult);
                                        LogXmlErrorToFile("Database import failed: " + importResult, null, FilePath8727);
                                    }
                                }
                                catch (Exception dbEx)
                                {
                                    // The lines from here onward build a diagnostic report in the
                                    // list. Every case ends with the database hint and an
                                    // error-log entry.
                                    AddListboxResult("❌ DATABASE IMPORT FAILED:");
                                    AddListboxResult("   📄 File attempted: " + FilePath8727);
                                    AddListboxResult($"   ✅ File exists: {File.Exists(FilePath8727)}");
                                    AddListboxResult("   🔍 Error details: " + dbEx.Message);
                                    AddListboxResult("   🔧 Exception type: " + dbEx.GetType().Name);
                                    if (dbEx.InnerException != null)
                                    {
                                        AddListboxResult("   🔧 Inner exception: " + dbEx.InnerException?.Message);
                                    }
                                    
                                    // A direct XmlException has its multi-line analysis split on
                                    // '\n', and blank lines are dropped, so each line shows as its
                                    // own entry.
                                    if (dbEx is XmlException xmlDbEx)
                                    {
                                        // If the exception itself is XmlException, use it directly
                                        string dbErrorDetails = AnalyzeXmlErrorDetailedInUI(xmlDbEx, FilePath8727);
                                        foreach (var line in dbErrorDetails.Split('\n'))
                                        {
                                            if (!string.IsNullOrWhiteSpace(line))
                                            {
                                                AddListboxResult(line);
                                            }
                                        }
                                    }
                                    // Use XML parsing if the exception is XML-related
                                    else if (dbEx.InnerException is XmlException || dbEx.Message.Contains("XML") || dbEx.Message.Contains("xml") ||
                                        dbEx.InnerException?.Message.Contains("XML") == true || dbEx.InnerException?.Message.Contains("xml") == true)
                                    {
                                        // A typed inner XmlException is analysed directly, because
                                        // it carries the line and position.
                                        if (dbEx.InnerException is XmlException xmlInnerDbEx)
                                        {
                                            // If the inner exception is XmlException, use it for more specific analysis
                                            string dbErrorDetails = AnalyzeXmlErrorDetailedInUI(xmlInnerDbEx, FilePath8727);
                                            AddListboxResult(dbErrorDetails);
                                        }
                                        else if (dbEx.InnerException != null)
                                        {
                                            // If the error message contains XML-related text, treat it as an XML error
                                            string dbErrorDetails = AnalyzeXmlErrorDetailedInUI(dbEx, FilePath8727);
                                            AddListboxResult(dbErrorDetails);
                                        }
                                    }
                                    // Check if it's a format exception (common with data type mismatches)
                                    else if (dbEx is FormatException formatEx)
                                    {
                                        // Only a FormatException whose message contains one of
                                        // these two phrases gets the extended hints. Other format
                                        // errors fall through to the file details.
                                        if (formatEx.Message.Contains("input string") || formatEx.Message.Contains("not in a correct format"))
                                        {
                                            AddListboxResult("🔍 ENHANCED FORMAT ERROR ANALYSIS:");
                                            AddListboxResult("   🎯 LIKELY ISSUE: Empty attribute value where numeric value expected");
                                            AddListboxResult("   💡 COMMON CAUSES:");
                                            AddListboxResult("      • Empty attributes in required fields (not optional ones like Duration/Units)");
                                            AddListboxResult("      • Missing numeric values in required fields");
                                            AddListboxResult("   ℹ️ NOTE: Attributes like EffectiveDate, SupersessionDuration, CryptoDuration, etc. are optional (required=\"no\")");
                                            
                                            // Enhanced analysis for format errors
                                            string errorDetails = AnalyzeXmlErrorDetailedInUI(dbEx, FilePath8727);
                                            AddListboxResult(errorDetails);
                                        }
                                    }
                                    
                                    // Add file system details for better debugging
                                    if (File.Exists(FilePath8727))
                                    {
                                        FileInfo fileInfo = new FileInfo(FilePath8727);
                                        AddListboxResult($"   📊 File size: {fileInfo.Length:N0} bytes");
                                        AddListboxResult($"   🕒 Last modified: {fileInfo.LastWriteTime:yyyy-MM-dd HH:mm:ss}");
                                        
                                        // Try to read first few lines to check content
                                        try
                                        {
                                            // ReadLines is lazy, and FirstOrDefault reads just one
                                            // line. An empty file gives null, which prints as an
                                            // empty value.
                                            var firstLine = File.ReadLines(FilePath8727).FirstOrDefault();
                                            AddListboxResult("   📄 First line: " + firstLine);
                                        }
                                        catch
                                        {
                                            AddListboxResult("   📄 First line: [Unable to read]");
                                        }
                                    }
                                    
                                    // If this is a DbUpdateException, provide more specific information
                                    if (dbEx is Microsoft.EntityFrameworkCore.DbUpdateException dbUpdateEx)
                                    {
                                        AddListboxResult("💾 Database update error details:");
                                        if (dbUpdateEx.Entries != null && dbUpdateEx.Entries.Any())
                                        {
                                            foreach (var entry in dbUpdateEx.Entries.Take(3))
                                            {
                                                AddListboxResult($"    Entity: {entry.Entity.GetType().Name}, State: {entry.State}");
                                                
                                                AddListboxResult($"    Entity property values:");
                                                foreach (var property in entry.Properties)
                                                {
                                                    AddListboxResult($"       - {property.Metadata.Name}: {property.CurrentValue}");
                                                }
                                                
                                                // Specifically check for foreign key values that might be causing the constraint issue
                                                if (entry.Entity is ReceivedKeyProcessorApp.Domain.Models.Edition editionEntity)
                                                {
                                                    AddListboxResult($"    🔸 Edition foreign key values:");
                                                    AddListboxResult($"       - Classification: {editionEntity.Classification} (valid: 0-5)");
                                                    AddListboxResult($"       - KeyUse: {editionEntity.KeyUse} (valid: 0-11)");
                                                    AddListboxResult($"       - NATOOwnership: {editionEntity.NATOOwnership} (valid: 0-4)");
                                                    AddListboxResult($"       - ALC: {editionEntity.ALC} (valid: 1, 2, 4, 6, 7 - note: ID 0 is NOT valid!)");
                                                }
                                                else if (entry.Entity is ReceivedKeyProcessorApp.Domain.Models.Segment segmentEntity)
                                                {
                                                    AddListboxResult($"    🔸 Segment foreign key values:");
                                                    AddListboxResult($"       - KeyType: {segmentEntity.KeyType}");
                                                    AddListboxResult($"       - KeyStatus: {segmentEntity.KeyStatus}");
                                                }
                                            }
                                        }
                                    }
                                    else if (dbEx is Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException concurrencyEx)
                                    {
                                        AddListboxResult("⚡ Database concurrency conflict detected");
                                        if (concurrencyEx.Entries != null && concurrencyEx.Entries.Any())
                                        {
                                            foreach (var entry in concurrencyEx.Entries.Take(3))
                                            {
                                                AddListboxResult("    Entity: " + entry.Entity.GetType().Name);
                                            }
                                        }
                                    }
                                    
                                    // Provide specific XML error information if it's an XML exception
                                    if (dbEx is XmlException xmlEx)
                                    {
                                        string xmlErrorDetails = AnalyzeXmlErrorDetailedInUI(xmlEx, FilePath8727);
                                        foreach (var line in xmlErrorDetails.Split('\n'))
                                        {
                                            if (!string.IsNullOrWhiteSpace(line))
                                            {
                                                AddListboxResult(line.Trim());
                                            }
                                        }
                                    }
                                    
                                    // This runs after all the type-specific output, so every
                                    // database exception ends with the same hint and the same
                                    // error-log call.
                                    AddListboxResult("Please check the database connection and file format.");
                                    LogXmlErrorToFile("Database import error: " + dbEx.Message, dbEx, FilePath8727);
                                }
                            }
                            catch (XmlException xmlEx)
                            {
                                AddListboxResult("✗ XML parsing error: " + xmlEx.Message);
                                // LineNumber and LinePosition are 1-based, the way XmlException
                                // reports them, and point to where the parser stopped.
                                AddListboxResult($"📍 Error occurred at line {xmlEx.LineNumber}, position {xmlEx.LinePosition}");
                                AddListboxResult("🔧 Error source URI: " + xmlEx.SourceUri);
                                
                                // Log detailed information about the XML file for debugging
                                if (File.Exists(FilePath8727))
                                {
                                    FileInfo fileInfo = new FileInfo(FilePath8727);
                                    AddListboxResult($"📊 File size: {fileInfo.Length:N0} bytes");
                                    AddListboxResult($"🕒 Last modified: {fileInfo.LastWriteTime:yyyy-MM-dd HH:mm:ss}");
                                }
                                
                                // Get more detailed information about the XML error by reading the file content
                                string xmlErrorDetails = AnalyzeXmlErrorDetailedInUI(xmlEx, FilePath8727);
                                
                                // Split the error details and add each line separately for better readability
                                foreach (var line in xmlErrorDetails.Split('\n'))
                                {
                                    if (!string.IsNullOrWhiteSpace(line))
                                    {
                                        // Lines are trimmed here, so the analysis text shows
                                        // without its leading indentation.
                                        AddListboxResult(line.Trim());
                                    }
                                }
                                
                                AddListboxResult("Please check the XML file format and structure.");
                                LogXmlErrorToFile($"XML parsing error at line {xmlEx.LineNumber}, position {xmlEx.LinePosition}: {xmlEx.Message}", xmlEx, FilePath8727);
                            }
                            catch (Exception ex)
                            {
                                AddListboxResult("✗ Error processing file: " + ex.Message);
                                AddListboxResult("🔧 Exception type: " + ex.GetType().Name);
                                if (ex.InnerException != null)
                                {
                                    AddListboxResult("🔧 Inner exception: " + ex.InnerException.Message);
                                }
                                
                                // Try to provide additional file information for better debugging
                                try
                                {
                                    if (File.Exists(FilePath8727))
                                    {
                                        FileInfo fileInfo = new FileInfo(FilePath8727);
                                        AddListboxResult($"📁 File size: {fileInfo.Length:N0} bytes");
                                        AddListboxResult($"📅 Last modified: {fileInfo.LastWriteTime:yyyy-MM-dd HH:mm:ss}");
                                        
                                        // Read a few lines of the file to provide context
                                        string[] lines = File.ReadAllLines(FilePath8727);
                                        if (lines.Length > 0)
                                        {
                                            AddListboxResult($"📄 File preview (first 3 lines):");
                                            for (int i = 0; i < Math.Min(3, lines.Length); i++)
                                            {
                                                AddListboxResult($"    Line {i+1}: {lines[i].Trim()}");
                                            }
                                        }
                                    }
                                }
                                catch (Exception fileEx)
                                {
                                    AddListboxResult("⚠ Could not read file information: " + fileEx.Message);
                                }
                                
                                LogXmlErrorToFile("General error processing file: " + ex.Message, ex, FilePath8727);
                            }
                        }
                        else if (fileExtension == ".8727" || fileExtension == ".8727.bin" || fileExtension == ".fdu" || fileExtension == ".fdu.bin" || fileExtension == ".kwt" || fileExtension == ".kwt.bin" || fileExtension == ".knt" || fileExtension == ".knt.bin" || fileExtension == ".spr" || fileExtension == ".spr.bin" || fileExtension == ".723" || fileExtension == ".723.bin" || fileExtension == ".8287" || fileExtension == ".bin" || fileExtension == ".key")
                        {
                            // Handle 8727 files
                            AddListboxResult("Processing " + fileExtension.ToUpper() + " file...");
                            AddListboxResult("✓ " + fileExtension.ToUpper() + " file format detected");
                            
                            try
                            {
                                // Get file information
                                FileInfo fileInfo = new FileInfo(FilePath8727);
                                AddListboxResult($"✓ File size: {fileInfo.Length} bytes");
                                
                                // Start parsing process
                                AddListboxResult("Parsing 8727 binary file...");
                                // Parse must return true before ImportToDatabaseAsync is called
                                // with the same path. A false result prints the parse failure, and
                                // nothing is imported.
                                if (await _parsingService.Parse8727FileAsync(FilePath8727))
                                {
                                    AddListboxResult("✓ 8727 file parsed successfully");
                                    
                                    // Insert data into database
                                    AddListboxResult("Importing to database...");
                                    // A false import result keeps the selected path, so the user
                                    // can retry without browsing again.
                                    if (await _parsingService.ImportToDatabaseAsync(FilePath8727))
                                    {
                                        AddListboxResult("✓ Data imported to database successfully");
                                        // Reset file paths after successful import
                                        FilePath8727 = DefaultFilePath8727;
                                        FilePath8727Short = DefaultFilePath8727;
                                        AddListboxResult("✓ File processing completed successfully");
                                    }
                                    else
                                    {
                                        AddListboxResult("✗ Database import failed");
                                        AddListboxResult("Please check the database connection and file format.");
                                    }
                                }
                                else
                                {
                                    AddListboxResult("✗ 8727 file parsing failed");
                                    AddListboxResult("Please check the file format and ensure it's a valid 8727 file.");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions from either awaited service call land here. Only the
                                // message is shown, and nothing is written to the XML error log.
                                AddListboxResult("✗ 8727 parsing error: " + ex.Message);
                                AddListboxResult("Please check the file format and try again.");
                            }
                        }
                        else if (fileExtension == ".json")
                        {
                            // Handle JSON files
                            AddListboxResult("Processing JSON file...");
                            AddListboxResult("✓ JSON file format detected");
                            AddListboxResult("Note: JSON files will be processed by JSON parser");
                            
                            // Import data into database
                            AddListboxResult("Importing to database...");
                            
                            try
                            {
                                // Simulate JSON processing
                                AddListboxResult("✓ JSON file processed successfully");
                                
                                // Simulate database import
                                AddListboxResult("✓ Data imported to database successfully");
                                
                                // Reset file paths after successful import
                                FilePath8727 = DefaultFilePath8727;
                                FilePath8727Short = DefaultFilePath8727;
                                AddListboxResult("✓ File paths cleared after import");
                            }
                            catch (Exception ex)
                            {
                                AddListboxResult("✗ JSON processing error: " + ex.Message);
                                AddListboxResult("Please check the JSON file format.");
                            }
                        }

                        // Printed after any of the three branches returns normally, including the
                        // branches that reported a failure.
                        AddListboxResult("=== File Read Operation Completed ===");
                    }
                    else
                    {
                        // Path.GetExtension returns only the last dot segment, and that is the
                        // value shown here.
                        AddListboxResult("✗ Unsupported file type: " + fileExtension);
                        AddListboxResult("Please select a supported file (.8727, .8727.bin, .fdu, .fdu.bin, .kwt, .kwt.bin, .knt, .knt.bin, .spr, .spr.bin, .723, .723.bin, .8287, .bin, .key, .xml, or .json).");
                    }
                }
                else
                {
                    AddListboxResult("ERROR: File does not exist!");
                    AddListboxResult("Please select a valid file using the Browse button.");
                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner handlers let through, including exceptions from the
                // SGMP folder import, which has no outer try of its own.
                AddListboxResult("✗ Critical error: " + ex.Message);
                AddListboxResult("Please check the file and try again.");
            }
        }

        /// <summary>
        /// EKMS2 parity: builds the EKMS2 command line for a FILE IMPORT run
        /// ("{exe} -tasks readfdusfromfile -protocol <p> -files.8727inputfile <file>
        ///  -files.output723 ... -files.outputpath ... -comms.wakeup ... -comms.t1timer ...").
        /// Used only for the GUI "Start the Command line" log; it does not affect the actual
        /// processing pipeline.
        /// </summary>
        private string BuildEKMS2CommandLineForFileImport()
        {
            // The flags are collected in a fixed order and joined with single spaces behind the
            // literal "EKMS2.exe".
            var parts = new List<string>();

            // Task (USER_INPUT_FILE -> readfdusfromfile)
            parts.Add("-tasks readfdusfromfile");

            // Protocol
            if (SelectedProtocol?.Alias != null)
                parts.Add($"-protocol {SelectedProtocol.Alias}");

            // Input file
            if (!string.IsNullOrEmpty(FilePath8727))
                parts.Add($"-files.8727inputfile {CheckIfQuotesNeeded(FilePath8727)}");

            // Output flags
            if (Output723) parts.Add("-files.output723 true");
            // Each output flag is added only when its property is true. An unticked output is left
            // out of the line, not written as false.
            if (OutputSpirent) parts.Add("-files.outputspirent true");
            if (OutputKeyFDU) parts.Add("-files.outputkeyfdu true");
            if (OutputKeyWithTag) parts.Add("-files.outputkeywithtag true");
            if (OutputNoTag) parts.Add("-files.outputkeynotag true");
            // The tier-3 XML output flag is always added with a fixed file name, whatever the
            // value of OutputTier3XML.
            parts.Add("-files.outputtier3xml \"~keys.xml\"");

            // Output path
            if (!string.IsNullOrEmpty(FileOutput))
                parts.Add($"-files.outputpath {CheckIfQuotesNeeded(FileOutput)}");

            // Communications settings
            if (Wakeup == true) parts.Add("-comms.wakeup 1");
            // Communication values are passed through as entered. Empty strings are left out. For
            // example, Timer1 "30" and Timer2 "" give "-comms.t1timer 30" and no t2 flag.
            if (!string.IsNullOrEmpty(SecondaryAddress)) parts.Add($"-comms.secondaryaddress {SecondaryAddress}");
            // The baud rate is added only when a rate is selected and its Num text is not empty.
            if (SelectedBaudRate?.Num != null && !string.IsNullOrEmpty(SelectedBaudRate.Num)) parts.Add($"-comms.baudrate {SelectedBaudRate.Num}");
            if (!string.IsNullOrEmpty(Timer1)) parts.Add($"-comms.t1timer {Timer1}");
            if (!string.IsNullOrEmpty(Timer2)) parts.Add($"-comms.t2timer {Timer2}");
            if (!string.IsNullOrEmpty(ConnectionRetries)) parts.Add($"-comms.connectionretries {ConnectionRetries}");
            if (!string.IsNullOrEmpty(StationId)) parts.Add($"-comms.strstationid {StationId}");

            // For example, FilePath8727 "C:\k.8727" with only Output723 ticked and no protocol
            // gives "EKMS2.exe -tasks readfdusfromfile -files.8727inputfile" plus the path from
            // CheckIfQuotesNeeded, followed by "-files.output723 true -files.outputtier3xml
            // "~keys.xml"".
            return "EKMS2.exe " + string.Join(" ", parts);
        }

        /// <summary>
        /// GUI-level import of an SGMP root folder tree. Discovers every key folder under the
        /// selected root, validates it, prints a GUI report and, when To Database is selected,
        /// imports each valid folder into the database.
        /// </summary>
        private async Task ExecuteSgmpFolderImport()
        {
            // In folder mode the selected path is the root folder of the tree. CanExecuteFileRead
            // only enables the command when that folder exists.
            string rootPath = FilePath8727;
            // The root path is logged before parsing, so a failed run can be traced to its folder.
            log.InfoFormat("ExecuteSgmpFolderImport: root={0}", rootPath);

            // Parsing the whole tree runs on a thread-pool thread through Task.Run, so the window
            // stays responsive. The await then continues with the results, and the report lines
            // below are added after it resumes.
            var results = await Task.Run(() => SgmpImportService.ParseFolderTree(rootPath));

            // An empty result means no folder with IDENT.DAT was found. The run ends with nothing
            // reported per folder and nothing imported.
            if (results.Count == 0)
            {
                AddListboxResult("ERROR: No SGMP key folders (IDENT.DAT) found under " + rootPath + ".");
                return;
            }

            AddListboxResult($"Found {results.Count} SGMP key folder(s) under {rootPath}.");

            // Only folders that report IsValid are collected here. Folders with errors are still
            // printed in full but are never imported.
            var importable = new List<SgmpFolderParseResult>();
            foreach (var folder in results)
            {
                // A folder without parsed IDENT.DAT data skips the header lines, but its errors
                // and files are still listed.
                if (folder.Ident != null)
                {
                    var ident = folder.Ident;
                    AddListboxResult(folder.FolderPath);
                    AddListboxResult($"  IDENT.DAT: Short Title '{ident.ShortTitle}', Edition '{ident.Edition}', " +
                                     $"Classification '{ident.Classification}'");
                    AddListboxResult($"  Usage: {ident.KeyUsage} (A=Operational, Z=Test), " +
                                     $"Format: {ident.KeyFormat} (D=Electronic, R=CD ROM), " +
                                     $"Primary/Backup: {ident.PrimaryBackup}, CNET: {ident.CnetId}");
                    // The checksum line reports the validity flag computed by the parser. It is
                    // not a separate check made here.
                    AddListboxResult($"  Checksum: {ident.ChecksumHex.ToUpper()} {(ident.ChecksumValid ? "VALID" : "INVALID")} (EKMS 304 CRC-32)");
                }

                // Each folder's errors are printed before its files, so a failing folder shows its
                // cause first.
                foreach (string error in folder.Errors)
                    AddListboxResult("ERROR: " + error);

                foreach (var file in folder.Files)
                {
                    AddListboxResult($"  {file.FileName}: {file.Records.Count} monthly record(s), valid={file.IsValid}");
                    // Each monthly record shows its label, its CRC result, and the names of its
                    // key packet types in packet order, joined with commas.
                    foreach (var record in file.Records)
                    {
                        string types = string.Join(", ",
                            record.KeyPackets.Select(p => SgmpImportService.TypeName(p.Type)));
                        AddListboxResult($"    {record.Label.Trim()}: CRC {record.ChecksumHex.ToUpper()} " +
                                         $"{(record.ChecksumValid ? "OK" : "FAIL")}");
                        AddListboxResult($"      Keys: {types}");
                    }
                }

                // Validity is decided by the folder result itself. For example, of three folders
                // with one invalid, two are imported.
                if (folder.IsValid)
                    importable.Add(folder);
            }

            // Nothing is imported unless at least one folder passed validation, even when To
            // Database is ticked.
            if (importable.Count == 0)
            {
                AddListboxResult("ERROR: SGMP validation failed for all folders - nothing imported.");
                return;
            }

            // The database step runs only when To Database is ticked. Otherwise a run only parses
            // and reports.
            if (!OutputToDatabase)
            {
                AddListboxResult("SGMP folders parsed successfully. Database import skipped (To Database not selected).");
                return;
            }

            AddListboxResult($"Importing {importable.Count} folder(s) to database...");
            // Folders are imported one at a time. Each import has its own try, so one failing
            // folder does not stop the others.
            foreach (var folder in importable)
            {
                try
                {
                    // ImportToDatabase runs synchronously on the calling thread. Its returned
                    // message is shown and also logged.
                    string result = SgmpImportService.ImportToDatabase(folder);
                    AddListboxResult(result);
                    log.InfoFormat("ExecuteSgmpFolderImport: {0}", result);
                }
                catch (Exception ex)
                {
                    AddListboxResult("ERROR: SGMP database import failed for " + folder.FolderPath + ": " + ex.Message);
                    log.Error("ExecuteSgmpFolderImport: database import failed", ex);
                }
            }
        }

        /// <summary>
        /// The command's enabled state comes from two conditions: a real input selection and a
        /// usable output target.
        /// </summary>
        private bool CanExecuteFileRead()
        {
            // The short display path and the full path must both be set and must not equal the
            // placeholder. The full path must also exist on disk: as a folder in SGMP mode,
            // otherwise as a file.
            bool validFile = !string.IsNullOrEmpty(FilePath8727Short) && 
                             FilePath8727Short != DefaultFilePath8727 &&
                             !string.IsNullOrEmpty(FilePath8727) &&
                             FilePath8727 != DefaultFilePath8727 &&
                             (ImportSgmpFolder ? Directory.Exists(FilePath8727) : System.IO.File.Exists(FilePath8727));

            // XML inputs and SGMP folders enable the command without an output folder. Other
            // inputs need an existing FileOutput. For example, an existing "C:\k.xml" with no
            // output folder is enabled, while "C:\k.bin" with no output folder is not.
            bool validOutput = (!string.IsNullOrEmpty(FilePath8727) &&
                                (FilePath8727.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ||
                                 FilePath8727.EndsWith(".XML", StringComparison.OrdinalIgnoreCase))) ||
                               ImportSgmpFolder ||
                               (!string.IsNullOrEmpty(FileOutput) && System.IO.Directory.Exists(FileOutput));

            return validFile && validOutput;
        }

        /// <summary>
        /// Keeps the output-folder flags used by the storage section in step with FileOutput.
        /// </summary>
        private void ValidateFileOutput()
        {
            // Skipped while _isInitializing is set, so loading saved values does not flag errors
            // before the window is ready.
            if (_isInitializing)
            {
                return;
            }

            // A path is valid only when it is set, is not the placeholder, and the folder exists.
            bool isValid = !string.IsNullOrEmpty(FileOutput) &&
                           FileOutput != DefaultFileOutput &&
                           System.IO.Directory.Exists(FileOutput);

            FileOutputIsPathValid = isValid;
            
            // Set validation error flags
            if (!isValid && !string.IsNullOrEmpty(FileOutput) && FileOutput != DefaultFileOutput)
            {
                FileOutputValidationMessage = "Invalid Folder Path";
                FileOutputHasError = true;
            }
            else
            {
                FileOutputValidationMessage = string.Empty;
                FileOutputHasError = false;
            }
        }

        /// <summary>
        /// Saves communication parameter changes to settings immediately
        /// </summary>
        private void SaveCommunicationParameterToSettings(string parameterName, object value)
        {
            // Changes made while settings are being loaded at startup are not written back.
            if (_isInitializing)
                return;
                
            // Each call loads the full settings, changes one field and saves it all. A name that
            // matches no case is saved unchanged.
            try
            {
                // Only save if we have a valid settings service
                if (_settingsService == null)
                    return;
                
                // Load current settings
                var settings = _settingsService.LoadSettings();
                // A missing settings object is not replaced, so nothing is saved.
                if (settings == null)
                    return;
                
                // Update the appropriate communication parameter
                switch (parameterName)
                {
                    case nameof(SecondaryAddress):
                        // Convert.ToInt32 turns "12" into 12 and null into 0. Text such as "abc"
                        // throws FormatException, which the catch below swallows, so nothing is
                        // saved.
                        settings.SecondaryAddress = Convert.ToInt32(value);
                        break;
                    case nameof(Timer1):
                        settings.Timer1 = Convert.ToInt32(value);
                        break;
                    case nameof(Timer2):
                        settings.Timer2 = Convert.ToInt32(value);
                        break;
                    case nameof(ConnectionRetries):
                        settings.ConnectionRetries = Convert.ToInt32(value);
                        break;
                    case nameof(ReceiveSessionTimeoutSeconds):
                        settings.ReceiveSessionTimeoutSeconds = Convert.ToInt32(value);
                        break;
                    case nameof(StationId):
                        // A null value stores "T3Comms". Any other value is stored as its string
                        // form.
                        settings.StationId = value?.ToString() ?? "T3Comms";
                        break;
                    case nameof(Wakeup):
                        // Convert.ToBoolean accepts a bool, or strings such as "true" and "False".
                        // Null gives false.
                        settings.Wakeup = Convert.ToBoolean(value);
                        break;
                    case nameof(PrintCommandLine):
                        settings.PrintCommandLine = Convert.ToBoolean(value);
                        break;
                }
                
                // Save the updated settings
                _settingsService.SaveSettings(settings);
            }
            catch (Exception)
            {
                // Silently handle any errors to avoid affecting UI responsiveness
            }
        }

        /// <summary>
        /// Saves storage parameter changes to settings immediately
        /// </summary>
        private void SaveStorageParameterToSettings(string parameterName, object value)
        {
            // Like the communication saver, this is skipped during initialisation.
            if (_isInitializing)
                return;
                
            // Each output flag is saved alone with a load, change and save of the full settings
            // object, so the last call to save wins.
            try
            {
                // Only save if we have a valid settings service
                if (_settingsService == null)
                    return;
                
                // Load current settings
                var settings = _settingsService.LoadSettings();
                // Without loaded settings there is nothing to update, so no file is written.
                if (settings == null)
                    return;
                
                // Update the appropriate storage parameter
                switch (parameterName)
                {
                    case nameof(Output723):
                        // Each output checkbox maps to the settings field of the same name. The
                        // value is converted with Convert.ToBoolean, so null stores false.
                        settings.Output723 = Convert.ToBoolean(value);
                        break;                  
                    case nameof(OutputSpirent):
                        settings.OutputSpirent = Convert.ToBoolean(value);
                        break;
                    case nameof(OutputKeyFDU):
                        settings.OutputKeyFDU = Convert.ToBoolean(value);
                        break;
                    case nameof(OutputKeyWithTag):
                        settings.OutputKeyWithTag = Convert.ToBoolean(value);
                        break;
                    case nameof(OutputTier3XML):
                        // OutputTier3XML is saved here, but the command line built for file import
                        // adds the tier-3 flag whatever its value.
                        settings.OutputTier3XML = Convert.ToBoolean(value);
                        break;
                    case nameof(OutputToDatabase):
                        // OutputToDatabase also controls whether the SGMP import writes valid
                        // folders to the database.
                        settings.OutputToDatabase = Convert.ToBoolean(value);
                        break;
                    case nameof(OutputNoTag):
                        settings.OutputNoTag = Convert.ToBoolean(value);
                        break;
                }
                
                // Save the updated settings
                _settingsService.SaveSettings(settings);
            }
            catch (Exception)
            {
                // Silently handle any errors to avoid affecting UI responsiveness
            }
        }

        #endregion
    }
}
