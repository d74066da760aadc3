/*
 * Holds the observable state for the key-receiving screen and turns XML import failures into log
 * entries and a readable diagnostic report. Each [ObservableProperty] field becomes a generated
 * property that raises change notifications: protocol, task and baud-rate lists and selections,
 * output-format switches, enable flags and paths. The static helpers share nothing except the
 * StringBuilder passed between them. AnalyzeXmlErrorDetailedInUI reads the file, finds the error
 * line, prints the lines around it and hands that line to AnalyzeErrorLineInUI. That method fans
 * out to the type, attribute, character and syntax checks. If no location can be found,
 * AnalyzeCommonXmlIssues scans the whole file instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Application.Contracts.Services;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.ViewModels
{
    /// <summary>
    /// API for receiving and processing keys
    /// </summary>
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Business layer reference for communication ports.
        /// </summary>
        private readonly IProtocolService _protocolService;
        /// <summary>
        /// Business layer reference for tasks.
        /// </summary>
        private readonly ITaskService _taskService;
        /// <summary>
        /// Business layer reference for baud rates.
        /// </summary>
        private readonly IBaudRateService _baudRateService;
        /// <summary>
        /// 8727 parsing service for stream terminator support testing
        /// </summary>
        private readonly I8727ParsingService _parsingService;
        /// <summary>
        /// Settings service for XML configuration support
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly IHardwareLockService _hardwareLockService;
        private const string HardwareLockIdentifier = "Receive Keys (MainPage)";

        /// <summary>
        /// Comm ports.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<IProtocol> _protocols = new();
        /// <summary>
        /// Tasks.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ITaskItem> _tasks = new();
        /// <summary>
        /// BaudRates.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<IBaudRate> _baudRate = new();
        /// <summary>
        /// Results.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _listboxResults = new();

        /// <summary>
        /// Selected CommPort.
        /// </summary>
        [ObservableProperty]
        private IProtocol? _selectedProtocol;
        /// <summary>
        /// Selected Task.
        /// </summary>
        [ObservableProperty]
        private ITaskItem? _selectedTask;
        /// <summary>
        /// Selected Task ID.
        /// </summary>
        [ObservableProperty]
        private TasksEnum _selectedTaskId;
        /// <summary>
        /// Selected BaudRate.
        /// </summary>
        [ObservableProperty]
        private IBaudRate? _selectedBaudRate;
        /// <summary>
        /// 8727 file path.
        /// </summary>
        [ObservableProperty]
        private string? _filePath8727;
        /// <summary>
        /// Shortened 8727 file path for display.
        /// </summary>
        [ObservableProperty]
        private string? _filePath8727Short;
        /// <summary>
        /// ImportSgmpFolder.
        /// </summary>
        [ObservableProperty]
        private bool _importSgmpFolder;
        /// <summary>
        /// File Output Path.
        /// </summary>
        [ObservableProperty]
        private string? _fileOutput;
        /// <summary>
        /// Highlights the Output File textbox when the chosen path is invalid (e.g. drive not found).
        /// </summary>
        [ObservableProperty]
        private bool _fileOutputHasError;
        /// <summary>
        /// 7/23 Key output.
        /// </summary>
        [ObservableProperty]
        private bool _output723;
        /// <summary>
        /// Spirent output.
        /// </summary>
        [ObservableProperty]
        private bool _outputSpirent;
        /// <summary>
        /// Key FDU output.
        /// </summary>
        [ObservableProperty]
        private bool _outputKeyFDU = true;
        /// <summary>
        /// Key with Tag output.
        /// </summary>
        [ObservableProperty]
        private bool _OutputKeyWithTag;
        /// <summary>
        /// Tier3 Xml output.
        /// </summary>
        [ObservableProperty]
        private bool _outputTier3XML;
        /// <summary>
        /// Output to database.
        /// </summary>
        [ObservableProperty]
        private bool _outputToDatabase;
        /// <summary>
        /// No Tag output.
        /// </summary>
        [ObservableProperty]
        private bool _outputNoTag;
        /// <summary>
        /// Wakeup.
        /// </summary>
        [ObservableProperty]
        private bool _wakeup;

        /// <summary>
        /// SecondaryAddress Enabled.
        /// </summary>
        [ObservableProperty]
        private bool _secondaryAddressEnabled;
        /// <summary>
        /// Baud Rate Enabled.
        /// </summary>
        [ObservableProperty]
        private bool _baudRateEnabled;
        /// <summary>
        /// Timer1 Enabled.
        /// </summary>
        [ObservableProperty]
        private bool _timer1Enabled;
        /// <summary>
        /// Timer2 Enabled.
        /// </summary>
        [ObservableProperty]
        private bool _timer2Enabled;
        /// <summary>
        /// Connection Retries Enabled.
        /// </summary>
        [ObservableProperty]
        private bool _connectionRetriesEnabled;
        /// <summary>
        /// Station Id Enabled.
        /// </summary> 
        [ObservableProperty]
        private bool _stationIdEnabled;
        /// <summary>
        /// Wakeup Enabled.
        /// </summary>
        [ObservableProperty]
        private bool _wakeupEnabled;

        /// <summary>
        /// Execute Enabled.
        /// </summary>
        [ObservableProperty]
        private bool _executeEnabled;
        /// <summary>
        /// File Input Enabled.
        /// </summary>
        [ObservableProperty]
        private bool _fileInputEnabled;
        /// <summary>
        /// No Tag Enabled.
        /// </summary>
        [ObservableProperty]
        private bool _noTagEnabled;
        /// <summary>
        /// CanExecute.
        /// </summary>
        [ObservableProperty]
        private bool _canExecute;
        /// <summary>
        /// Print Command Line.
        /// </summary>
        [ObservableProperty]
        private bool _printCommandLine;
        /// <summary>
        /// Last browsed directory for any file or folder dialog; used when opening Input or Folder browse.
        /// </summary>
        [ObservableProperty]
        private string? _lastBrowseDirectory;
        /// <summary>
        /// API process to enter the main API area.
        /// </summary>
        private Process? processEkms;
        /// <summary>
        /// Event to stop API if it is waiting on response.
        /// </summary>
        private EventWaitHandle? _rxStopEvent;
        private readonly ICommsActivityService _commsActivityService;
        /// <summary>
        /// Declared nullable, unlike the other service references, so any code that uses it has to
        /// allow for a null value.
        /// </summary>
        private readonly IMainOutputLogService? _mainOutputLog;

        /// <summary>
        /// Application base directory.
        /// </summary>
        public string AppDirectory
        {
            // Read from AppContext.BaseDirectory on every get; the view model keeps no copy of its
            // own.
            get { return AppContext.BaseDirectory; }
        }

        /// <summary>
        /// Appends an XML import error entry to the XML log file.
        /// </summary>
        private static void LogXmlErrorToFile(string message, Exception? ex = null, string? filePath = null)
        {
            // Local time to the millisecond, so several entries written during one import can
            // still be told apart and ordered.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string entry = "[" + timestamp + "] XML IMPORT ERROR: " + message;
            // The file part is added only when a non-empty path is given, so entries without a
            // path simply end after the message.
            if (!string.IsNullOrEmpty(filePath))
                entry += " | File: " + filePath;
            if (ex != null)
            {
                // Only the exception's short type name and message go into the entry, not its full
                // ToString output.
                entry += " | Exception: " + ex.GetType().Name + ": " + ex.Message;
                // The stack trace is appended as it is, line breaks included, so one error entry
                // can span several lines of the log file.
                if (!string.IsNullOrEmpty(ex.StackTrace))
                    entry += " | StackTrace: " + ex.StackTrace;
                // Only the first level of inner exception is written; anything nested deeper is
                // not included in the entry.
                if (ex.InnerException != null)
                    entry += " | InnerException: " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message;
            }
            try
            {
                // File.AppendAllText creates the log file if it does not exist yet and appends
                // otherwise. Because the method is static, it relies on the static _xmlLogFilePath
                // and log members.
                File.AppendAllText(_xmlLogFilePath, entry + Environment.NewLine);
            }
            catch (Exception writeError)
            {
                // A failed write is reported through log.Error and swallowed, so logging an import
                // error never throws back into the caller.
                log.Error("Failed to write to XML log file: " + writeError.Message);
            }
        }

        /// <summary>
        /// Appends an XML import info entry to the XML log file.
        /// </summary>
        private static void LogXmlInfoToFile(string message, string? filePath = null)
        {
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // Same entry layout as the error logger, but tagged INFO and with no exception
            // details.
            string entry = "[" + timestamp + "] XML IMPORT INFO: " + message;
            if (!string.IsNullOrEmpty(filePath))
                entry += " | File: " + filePath;
            try
            {
                // Same append-or-create behaviour as the error logger; write failures are again
                // caught and reported through log.Error.
                File.AppendAllText(_xmlLogFilePath, entry + Environment.NewLine);
            }
            catch (Exception writeError)
            {
                log.Error("Failed to write to XML log file: " + writeError.Message);
            }
        }

        /// <summary>
        /// Builds a detailed, user-facing analysis of an XML import error, showing the lines around the error location.
        /// </summary>
        private static string AnalyzeXmlErrorDetailedInUI(Exception ex, string filePath)
        {
            // Every section of the report goes into this one builder, which is returned even when
            // the analysis itself fails part-way.
            var analysis = new StringBuilder();
            // Covers the file read and the number parsing below; any exception in them becomes one
            // warning line instead of escaping.
            try
            {
                if (File.Exists(filePath))
                {
                    // The whole file is read into memory. Report line numbers are 1-based, so line
                    // n of the file is lines[n - 1].
                    string[] lines = File.ReadAllLines(filePath);

                    void AppendSurroundingLines(int errorLine, int errorColumn)
                    {
                        int firstLine = Math.Max(1, errorLine - 2);
                        int lastLine = Math.Min(lines.Length, errorLine + 2);
                        for (int lineNumber = firstLine; lineNumber <= lastLine; lineNumber++)
                        {
                            string content = lines[lineNumber - 1];
                            // Only the error line gets the pointer; the other lines are padded
                            // with spaces so the text stays aligned.
                            string marker = lineNumber == errorLine ? "👉" : "   ";
                            analysis.AppendLine($" {marker} Line {lineNumber}: {content}");
                            // Character-level analysis runs only for the error line itself, not
                            // for the surrounding lines.
                            if (lineNumber == errorLine)
                                AnalyzeErrorLineInUI(analysis, content, errorColumn);
                        }
                    }

                    analysis.AppendLine("📄 ENHANCED XML ERROR ANALYSIS:");
                    analysis.AppendLine("📄 XML FILE ANALYSIS FOR DEBUGGING:");
                    analysis.AppendLine($"   File: {filePath}");
                    analysis.AppendLine($"   Total lines: {lines.Length}");

                    // An XmlException already carries LineNumber and LinePosition, so its location
                    // is taken directly without parsing the message.
                    if (ex is XmlException xmlError)
                    {
                        analysis.AppendLine($"   🎯 ERROR LOCATION: Line {xmlError.LineNumber}, Position {xmlError.LinePosition}");
                        AppendSurroundingLines(xmlError.LineNumber, xmlError.LinePosition);
                    }
                    else
                    {
                        analysis.AppendLine($"   🔍 ERROR TYPE: {ex.GetType().Name}");
                        analysis.AppendLine($"   📝 ERROR MESSAGE: {ex.Message}");

                        // Placeholders only; they are used only after locationFound is set by one
                        // of the two regex branches.
                        int errorLine = 1;
                        int errorColumn = 1;
                        bool locationFound = false;
                        Match location = Regex.Match(ex.Message, "(?:\\((\\d+),\\s*(\\d+)\\)|Line\\s+(\\d+),\\s*Position\\s+(\\d+))");
                        if (location.Success)
                        {
                            if (location.Groups[1].Success && location.Groups[2].Success)
                            {
                                // The groups hold only digits, but a very long number would make
                                // int.Parse throw; the outer catch turns that into a warning line.
                                errorLine = int.Parse(location.Groups[1].Value);
                                errorColumn = int.Parse(location.Groups[2].Value);
                                locationFound = true;
                            }
                            else if (location.Groups[3].Success && location.Groups[4].Success)
                            {
                                errorLine = int.Parse(location.Groups[3].Value);
                                errorColumn = int.Parse(location.Groups[4].Value);
                                locationFound = true;
                            }
                        }

                        if (locationFound)
                        {
                            analysis.AppendLine($"   🎯 EXTRACTED LOCATION: Line {errorLine}, Position {errorColumn}");
                            AppendSurroundingLines(errorLine, errorColumn);
                        }
                        else
                        {
                            analysis.AppendLine("   ⚠ Could not extract exact location from error message");
                            analysis.AppendLine("   🔍 SHOWING FIRST FEW LINES FOR MANUAL INSPECTION:");
                            // Shows at most the first five lines; a shorter file is shown whole.
                            for (int lineNumber = 1; lineNumber <= Math.Min(5, lines.Length); lineNumber++)
                                analysis.AppendLine($"      Line {lineNumber}: {lines[lineNumber - 1]}");
                            // The whole-file scan runs only in this branch, when the exception is
                            // not an XmlException and no location could be extracted.
                            AnalyzeCommonXmlIssues(analysis, lines, ex.Message);
                        }
                    }
                }
                else
                {
                    // When the file is missing, the header block is skipped and the report holds
                    // only this line plus the suggestions.
                    analysis.AppendLine($"   ❌ File not found: {filePath}");
                }
            }
            catch (Exception analysisError)
            {
                analysis.AppendLine($"   ⚠ Error during analysis: {analysisError.Message}");
            }

            // The suggestions are appended in every case, including a missing file or a failed
            // analysis.
            analysis.AppendLine("💡 Troubleshooting suggestions:");
            analysis.AppendLine("   - Check if the file is a valid XML format");
            analysis.AppendLine("   - Verify database connection is working");
            analysis.AppendLine("   - Ensure file is not corrupted or empty");
            analysis.AppendLine("   - Check if the XML contains expected Key elements");
            return analysis.ToString();
        }

        /// <summary>
        /// Describes the character context at the error position of a single line.
        /// </summary>
        private static void AnalyzeErrorLineInUI(StringBuilder analysis, string lineContent, int errorPosition)
        {
            // Requires a 1-based column that falls inside the line. A column of 0, or one past the
            // last character, stops here, so the Substring and index calls below stay in range.
            if (string.IsNullOrEmpty(lineContent) || errorPosition <= 0 || errorPosition > lineContent.Length)
            {
                analysis.AppendLine($"      ⚠ Cannot analyze line content at position {errorPosition}");
                return;
            }

            // Example: for the line <Key Id="5"> (12 characters) and position 9, the error
            // character is the opening quote. beforeError is <Key Id= and afterError is 5">, so
            // the error character itself appears in neither part.
            string beforeError = lineContent.Substring(0, Math.Min(lineContent.Length, errorPosition - 1));
            string afterError = lineContent.Substring(Math.Min(lineContent.Length, errorPosition));
            analysis.AppendLine($"      📍 Position {errorPosition}: '{beforeError}'[ERROR]'{afterError}'");

            // Takes up to 15 characters ending with the error character. At position 9 the start
            // clamps to 0, giving <Key Id=" with the quote included.
            int contextStart = Math.Max(0, errorPosition - 15);
            string contextBefore = lineContent.Substring(contextStart, errorPosition - contextStart);
            char errorChar = lineContent[errorPosition - 1];
            // Starts at the error character and takes up to 15 characters, or fewer near the end
            // of the line. In the example above this is "5">, which is four characters.
            string contextAfter = lineContent.Substring(errorPosition - 1, Math.Min(lineContent.Length - errorPosition + 1, 15));
            analysis.AppendLine("      🔤 CHARACTER CONTEXT:");
            analysis.AppendLine($"         Before: '{contextBefore}'");
            analysis.AppendLine($"         Error:  '{errorChar}' (position {errorPosition})");
            analysis.AppendLine($"         After:  '{contextAfter}'");

            // Each character is shown as its decimal UTF-16 code, so characters outside ASCII also
            // appear here, despite the label.
            string beforeCodes = string.Join(",", contextBefore.Select(c => (int)c));
            int errorCode = errorChar;
            string afterCodes = string.Join(",", contextAfter.Select(c => (int)c));
            analysis.AppendLine($"         ASCII: Before[{beforeCodes}] Error[{errorCode}] After[{afterCodes}]");

            analysis.AppendLine("      🔍 ENHANCED ERROR ANALYSIS:");
            AnalyzeErrorType(analysis, lineContent, errorPosition, errorChar);
            // The attribute breakdown is added only when the line contains an '='.
            if (lineContent.Contains("="))
                AnalyzeAttributesInUI(analysis, lineContent, errorPosition);

            analysis.AppendLine("      🏗\uFE0F ENHANCED STRUCTURE ANALYSIS:");
            analysis.AppendLine($"         📍 Character at position {errorPosition}: '{errorChar}' (ASCII: {errorCode})");
            analysis.AppendLine($"         📏 Line length: {lineContent.Length} characters");
            // The position as a percentage of the line length, rounded to one decimal place;
            // position 9 of 12 gives 75%.
            analysis.AppendLine($"         📐 Error position ratio: {Math.Round((double)errorPosition / lineContent.Length * 100d, 1)}% through line");
            AnalyzeCharacterContext(analysis, errorChar);
            AnalyzeCommonXMLErrors(analysis, lineContent, errorPosition);
        }

        /// <summary>
        /// Guesses the kind of syntax error from the characters around the error position.
        /// </summary>
        private static void AnalyzeErrorType(StringBuilder analysis, string lineContent, int errorPosition, char errorChar)
        {
            // The five characters ending with the error character. The string is empty when the
            // position is 5 or less, so the Contains checks below then fail.
            string preceding = errorPosition > 5 ? lineContent.Substring(errorPosition - 5, 5) : "";
            // The five characters starting at the error character. The string is empty unless at
            // least four more characters follow the error character.
            string following = errorPosition + 5 <= lineContent.Length ? lineContent.Substring(errorPosition - 1, 5) : "";

            // The checks run in order and the first one that matches is the only one reported; if
            // none matches, nothing is added.
            if (errorChar == '<' && following.Contains("/"))
            {
                analysis.AppendLine("         🎯 LIKELY ERROR: Closing tag syntax issue");
                return;
            }
            if (errorChar == '>' && preceding.Contains("/"))
            {
                analysis.AppendLine("         🎯 LIKELY ERROR: Self-closing tag syntax issue");
                return;
            }
            if (errorChar == '"' && preceding.Contains("="))
            {
                analysis.AppendLine("         🎯 LIKELY ERROR: Attribute value quoting issue");
                return;
            }
            if (errorChar == '=' && following.Contains('"'))
            {
                analysis.AppendLine("         🎯 LIKELY ERROR: Attribute assignment syntax issue");
                return;
            }
            // A letter after a '<' with no '>' among the next characters suggests a tag name that
            // was cut off.
            if (char.IsLetter(errorChar) && preceding.Contains("<") && !following.Contains(">"))
            {
                analysis.AppendLine("         🎯 LIKELY ERROR: Incomplete tag name or malformed element");
            }
        }

        /// <summary>
        /// Describes what kind of character sits at the error position.
        /// </summary>
        private static void AnalyzeCharacterContext(StringBuilder analysis, char errorChar)
        {
            // Letters are checked first, and char.IsLetter also accepts letters outside the Latin
            // alphabet; the punctuation checks apply only to non-letters, non-digits and
            // non-whitespace.
            if (char.IsLetter(errorChar))
            {
                analysis.AppendLine("         📝 TEXT CONTENT: Position is in text content");
                if (char.IsUpper(errorChar))
                {
                    analysis.AppendLine("         🔠 UPPERCASE LETTER: May be part of tag name or attribute name");
                    return;
                }
                analysis.AppendLine("         🔡 LOWERCASE LETTER: May be part of content or attribute name");
                return;
            }
            if (char.IsDigit(errorChar))
            {
                analysis.AppendLine("         🔢 NUMERIC CONTENT: Position is in numeric content");
                return;
            }
            if (char.IsWhiteSpace(errorChar))
            {
                analysis.AppendLine("         📄 WHITESPACE: Position is in whitespace");
                return;
            }
            if (errorChar == '<')
            {
                analysis.AppendLine("         🏷\uFE0F TAG START: Position is at tag start");
                return;
            }
            if (errorChar == '>')
            {
                analysis.AppendLine("         🏷\uFE0F TAG END: Position is at tag end");
                return;
            }
            if (errorChar == '=')
            {
                analysis.AppendLine("         🔗 ATTRIBUTE ASSIGNMENT: Position is at attribute assignment");
                return;
            }
            if (errorChar == '"')
            {
                analysis.AppendLine("         📝 QUOTE MARK: Position is at quote mark");
                return;
            }
            if (errorChar == '/')
            {
                analysis.AppendLine("         🔄 SLASH: May indicate closing tag or self-closing tag");
                return;
            }
            // Reached for any other character, such as '&', ';' or control characters.
            analysis.AppendLine($"         ❓ SPECIAL CHARACTER: '{errorChar}' (unusual character in XML context)");
        }

        /// <summary>
        /// Scans the whole file for common XML problems when the error location is unknown.
        /// </summary>
        private static void AnalyzeCommonXmlIssues(StringBuilder analysis, string[] lines, string errorMessage)
        {
            try
            {
                analysis.AppendLine("   🔍 COMMON XML ISSUE ANALYSIS:");

                // Matches a word-character name followed by an empty quoted value, for example
                // EffectiveDate="".
                string emptyAttributePattern = "(\\w+)=\"\"";
                bool emptyAttributesFound = false;
                for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                {
                    MatchCollection emptyAttributes = Regex.Matches(lines[lineIndex], emptyAttributePattern);
                    if (emptyAttributes.Count == 0)
                        continue;

                    // The heading is written once, before the first line that has an empty
                    // attribute.
                    if (!emptyAttributesFound)
                    {
                        analysis.AppendLine("      ⚠ EMPTY ATTRIBUTES FOUND:");
                        emptyAttributesFound = true;
                    }
                    foreach (Match emptyAttribute in emptyAttributes)
                    {
                        string attributeName = emptyAttribute.Groups[1].Value;
                        analysis.AppendLine($"         📍 Line {lineIndex + 1}: Empty attribute '{attributeName}=\"\"'");
                        // Names are compared exactly and case-sensitively; empty values on these
                        // names get the optional note instead of a warning.
                        string[] optionalAttributes = { "EffectiveDate", "SupersessionDate", "SupersessionDuration", "SupersessionUnits", "CryptoDuration", "CryptoUnits" };
                        bool isOptional = optionalAttributes.Contains(attributeName);
                        // The numeric guess is based on substrings of the name. KeyCount would be
                        // flagged, while CryptoDuration is excluded because it is on the optional
                        // list. A name that matches neither case gets only its location line.
                        if (!isOptional
                            && (attributeName.Contains("Duration") || attributeName.Contains("Units") || attributeName.Contains("Size")
                                || attributeName.Contains("Count") || attributeName.Contains("Number") || attributeName.Contains("Id")))
                        {
                            analysis.AppendLine($"            💡 LIKELY ISSUE: '{attributeName}' appears to be a numeric field but is empty");
                            continue;
                        }
                        if (isOptional)
                            analysis.AppendLine($"            ✅ OPTIONAL ATTRIBUTE: '{attributeName}' is optional (required=\"no\") - empty value is acceptable");
                    }
                }

                // The negative lookahead flags '&' unless it starts one of the five predefined
                // entity names. A numeric reference such as "&#38;" is therefore flagged as well.
                string unescapedAmpersandPattern = "&(?!(amp|lt|gt|quot|apos);)";
                // At most one warning per line, however many ampersands the line contains.
                for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                {
                    if (Regex.IsMatch(lines[lineIndex], unescapedAmpersandPattern))
                        analysis.AppendLine($"      ⚠ Line {lineIndex + 1}: Unescaped ampersand (&) found - should be &");
                }

                for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                {
                    // An odd number of double quotes on a line is flagged. This includes a quoted
                    // value that legitimately continues onto the next line.
                    int quoteCount = lines[lineIndex].Count(c => c == '"');
                    if (quoteCount % 2 != 0)
                        analysis.AppendLine($"      ⚠ Line {lineIndex + 1}: Unmatched quote marks ({quoteCount} quotes found)");
                }

                if (errorMessage.Contains("input string") && errorMessage.Contains("not in a correct format"))
                {
                    analysis.AppendLine("      💡 FORMAT ERROR HINT: The error suggests an empty string where a value is expected.");
                    analysis.AppendLine("      🔧 RECOMMENDATION: Check for empty attributes that should have numeric values");
                }

                // The all-clear line depends only on the empty-attribute scan; the ampersand and
                // quote warnings above do not affect it.
                if (!emptyAttributesFound)
                    analysis.AppendLine("      ✅ No obvious common issues detected in file structure");
            }
            catch (Exception analysisError)
            {
                // Any failure inside the scan adds a single warning line, and whatever was already
                // written to the report is kept.
                analysis.AppendLine($"      ⚠ Error during common issue analysis: {analysisError.Message}");
            }
        }

        /// <summary>
        /// Checks a single line for common XML syntax errors.
        /// </summary>
        private static void AnalyzeCommonXMLErrors(StringBuilder analysis, string lineContent, int errorPosition)
        {
            // Same ampersand pattern as the whole-file scan, but applied only to the error line.
            if (Regex.IsMatch(lineContent, "&(?!(amp|lt|gt|quot|apos);)"))
                analysis.AppendLine("         ⚠ POTENTIAL ERROR: Unescaped ampersand (&) found - should be &");

            if (lineContent.Count(c => c == '"') % 2 != 0)
                analysis.AppendLine("         ⚠ POTENTIAL ERROR: Unmatched quote marks in line");

            // Brackets are compared only when the line contains a '<'. Example: <a><b has two '<'
            // and one '>', so it is flagged.
            if (lineContent.Contains("<") && lineContent.Count(c => c == '<') != lineContent.Count(c => c == '>'))
                analysis.AppendLine("         ⚠ POTENTIAL ERROR: Mismatched tag brackets (< and > count don't match)");

            // Collects control characters below space other than tab, line feed and carriage
            // return; each is printed as two-digit hex, such as 0x01.
            List<char> invalidChars = lineContent.Where(c => c < ' ' && c != '\t' && c != '\n' && c != '\r').ToList();
            if (invalidChars.Any())
                analysis.AppendLine($"         ⚠ POTENTIAL ERROR: Invalid XML characters found: {string.Join(", ", invalidChars.Select(c => $"0x{(int)c:X2}"))}");
        }

        /// <summary>
        /// Lists the attributes of a line and reports which one, if any, contains the error position.
        /// </summary>
        private static void AnalyzeAttributesInUI(StringBuilder analysis, string lineContent, int errorPosition)
        {
            try
            {
                // Strict form: a word-character name, '=', then a double-quoted value that
                // contains no quote.
                string attributePattern = "(\\w+(?:\\w+)*?)=\"([^\"]*)\"";
                MatchCollection attributes = Regex.Matches(lineContent, attributePattern);
                analysis.AppendLine($"      🔍 ENHANCED ATTRIBUTE ANALYSIS AT POSITION {errorPosition}:");
                analysis.AppendLine($"      📋 Found {attributes.Count} attribute(s) in this line:");

                bool errorInAttribute = false;
                foreach (Match attribute in attributes)
                {
                    string name = attribute.Groups[1].Value;
                    string value = attribute.Groups[2].Value;
                    // Converts the 0-based match index to the 1-based column used by the error
                    // position. Id="5" at index 5 gives start 6 and end 11.
                    int start = attribute.Index + 1;
                    int end = start + attribute.Length - 1;
                    analysis.AppendLine($"      📄 Attribute: {name}=\"{value}\" (positions {start}-{end})");

                    // Because of the else, a value is reported either as empty or as padded with
                    // spaces, never both.
                    if (string.IsNullOrEmpty(value))
                        analysis.AppendLine($"         ⚠ EMPTY VALUE: Attribute '{name}' has empty value");
                    else if (value.StartsWith(" ") || value.EndsWith(" "))
                        analysis.AppendLine($"         ⚠ TRAILING/LEADING SPACES: Attribute '{name}' value has leading/trailing spaces");

                    // All returns true for an empty value, so an empty attribute also gets the
                    // digits-only line.
                    if (value.All(char.IsDigit))
                        analysis.AppendLine($"         🔢 NUMERIC VALUE: Attribute '{name}' contains only digits");
                    else if (value.Contains(" "))
                        analysis.AppendLine($"         📝 MULTI-WORD VALUE: Attribute '{name}' contains spaces (may need CDATA)");

                    // The range is inclusive and covers the name, the '=' and both quotes, not
                    // just the value.
                    if (errorPosition >= start && errorPosition <= end)
                    {
                        errorInAttribute = true;
                        analysis.AppendLine($"      🎯 ERROR ATTRIBUTE: {name}=\"{value}\"");
                        analysis.AppendLine($"         📍 Attribute spans positions {start}-{end}");
                        analysis.AppendLine($"         🔍 Error at position {errorPosition} is within this attribute");
                        if (string.IsNullOrEmpty(value))
                        {
                            analysis.AppendLine($"         ℹ EMPTY VALUE: Attribute '{name}' has empty value - this may cause XML parsing errors");
                        }
                        else
                        {
                            // start + name.Length + 2 is the column of the first value character,
                            // skipping '=' and the opening quote. For Id="5" starting at 6, that
                            // column is 10. An error at column 9 (the quote) gives -1, so no value
                            // character is reported.
                            int valueOffset = errorPosition - (start + name.Length + 2);
                            if (valueOffset >= 0 && valueOffset < value.Length)
                                analysis.AppendLine($"         📍 Error is at character '{value[valueOffset]}' in attribute value (position {valueOffset + 1} of value)");
                        }
                    }
                }

                // The separator hints are given only when the line has at least one well-formed
                // attribute and none of them contains the position.
                if (!errorInAttribute && attributes.Count > 0)
                {
                    analysis.AppendLine($"      🔍 ERROR NOT IN ATTRIBUTES: Error position {errorPosition} is not within any attribute value");
                    analysis.AppendLine("      🔍 CHECKING ATTRIBUTE SEPARATORS:");
                    if (errorPosition > 0 && errorPosition <= lineContent.Length)
                    {
                        char separator = lineContent[errorPosition - 1];
                        analysis.AppendLine($"         📍 Character at error position: '{separator}'");
                        if (separator == ' ')
                            analysis.AppendLine("         💡 SPACE BETWEEN ATTRIBUTES: May indicate missing attribute or malformed syntax");
                        else if (separator == '=')
                            analysis.AppendLine("         💡 EQUALS SIGN: May indicate incomplete attribute assignment");
                        else if (separator == '"')
                            analysis.AppendLine("         💡 QUOTE MARK: May indicate unclosed attribute value");
                    }
                }

                // The value part is optional, so this counts every name= in the line. Example: a=1
                // b="x" gives two loose matches against one strict match, which is reported as one
                // malformed attribute.
                string looseAttributePattern = "(\\w+)=([^\"]?)";
                MatchCollection looseAttributes = Regex.Matches(lineContent, looseAttributePattern);
                if (looseAttributes.Count > attributes.Count)
                    analysis.AppendLine($"      ⚠ MALFORMED ATTRIBUTES: Found {looseAttributes.Count - attributes.Count} potentially malformed attribute(s)");
            }
            catch (Exception analysisError)
            {
                // A failure here adds one line and returns, so the remaining checks in
                // AnalyzeErrorLineInUI still run.
                analysis.AppendLine($"      ⚠ Error analyzing attributes: {analysisError.Message}");
            }
        }
    }
}
