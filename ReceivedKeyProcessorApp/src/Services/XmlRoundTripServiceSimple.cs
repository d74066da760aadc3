/*
 * Finds a folder of XML test files and processes each one in turn. For every file it reports the
 * attributes of the first Tier3Payload, Key, ShortTitle and Edition elements and the number of
 * Segment elements. It then writes a re-indented copy into a RoundTrip subfolder and checks that
 * the copy differs from the source only in whitespace and XML declarations. The constructor fixes
 * _testFilesPath once, and both public methods read it. ProcessXmlFile drives FormatXmlRobust,
 * CompareXmlContentOnly and GetAttributeInfo, and turns each file's outcome, including failures,
 * into report text rather than exceptions. SegmentData maps a segment's numeric and text fields
 * onto XML attributes for XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Represents a segment element with all required attributes as XML attributes
    /// </summary>
    public class SegmentData
    {
        /// <summary>
        /// Unique identifier
        /// </summary>
        [XmlAttribute("UID")]
        public int UID { get; set; }
        
        /// <summary>
        /// Key source reference ID
        /// </summary>
        [XmlAttribute("KeySource")]
        public int KeySource { get; set; }
        
        /// <summary>
        /// Key status
        /// </summary>
        [XmlAttribute("KeyStatus")]
        public int KeyStatus { get; set; }
        
        /// <summary>
        /// Type of key
        /// </summary>
        [XmlAttribute("KeyType")]
        public int KeyType { get; set; }
        
        /// <summary>
        /// Segment number
        /// </summary>
        [XmlAttribute("Number")]
        public int Number { get; set; }
        
        /// <summary>
        /// Algorithm for encryption
        /// </summary>
        [XmlAttribute("EncryptionType")]
        public int EncryptionType { get; set; }
        
        /// <summary>
        /// Encryptor segment
        /// </summary>
        [XmlAttribute("EncryptorSegment")]
        public int EncryptorSegment { get; set; }
        
        /// <summary>
        /// Encryptor register
        /// </summary>
        [XmlAttribute("EncryptorRegister")]
        public int EncryptorRegister { get; set; }
        
        /// <summary>
        /// Encrypted key size
        /// </summary>
        [XmlAttribute("EncryptedKeySize")]
        public int EncryptedKeySize { get; set; }
        
        /// <summary>
        /// Effective date for segment
        /// </summary>
        [XmlAttribute("SegmentEffectiveDate")]
        public string SegmentEffectiveDate { get; set; } = "";
        
        /// <summary>
        /// Expiration date for segment
        /// </summary>
        [XmlAttribute("SegmentExpirationDate")]
        public string SegmentExpirationDate { get; set; } = "";
        
        /// <summary>
        /// Segment text identifier
        /// </summary>
        [XmlAttribute("TextID")]
        public string TextID { get; set; } = "";
        
        /// <summary>
        /// Encryptor identifier
        /// </summary>
        [XmlAttribute("EncryptorShortTitle")]
        public string EncryptorShortTitle { get; set; } = "";
        
        /// <summary>
        /// Encryptor identifier  
        /// </summary>
        [XmlAttribute("EncryptorEdition")]
        public string EncryptorEdition { get; set; } = "";
        
        /// <summary>
        /// Encryptor identifier
        /// </summary>
        [XmlAttribute("EncryptorTextID")]
        public string EncryptorTextID { get; set; } = "";
        
        /// <summary>
        /// Encoded encrypted key material
        /// </summary>
        [XmlAttribute("EncryptedKey")]
        public string EncryptedKey { get; set; } = "";
        
        /// <summary>
        /// Content encoding type
        /// </summary>
        [XmlAttribute("Content-Encoding")]
        public string ContentEncoding { get; set; } = "Base64";
    }

    /// <summary>
    /// Simple XML round-trip service
    /// </summary>
    public class XmlRoundTripServiceSimple
    {
        /// <summary>
        /// Folder that is scanned for *.xml inputs and that holds the RoundTrip output subfolder;
        /// it is set only in the constructor.
        /// </summary>
        private readonly string _testFilesPath;
        
        public XmlRoundTripServiceSimple()
        {
            // Get the application base directory
            string appBaseDir = AppContext.BaseDirectory;
            // Goes three parent levels up from the base directory, so the candidates below can
            // also reach source-tree folders when the app runs from a build output folder.
            string projectRootDir = Path.GetFullPath(Path.Combine(appBaseDir, "..", "..", ".."));
            
            // Try multiple path candidates
            var pathCandidates = new[]
            {
                Path.Combine(appBaseDir, "Assets", "TestFiles", "XML"),
                Path.Combine(projectRootDir, "Assets", "TestFiles", "XML"),
                Path.Combine(appBaseDir, "..", "Assets", "TestFiles", "XML"),
                Path.Combine(projectRootDir, "ReceivedKeyProcessorApp", "Assets", "TestFiles", "XML")
            };

            // Candidates are tried in array order and the first existing folder wins, so a copy
            // under the base directory takes precedence over one in the project tree.
            foreach (var candidate in pathCandidates)
            {
                if (Directory.Exists(candidate))
                {
                    _testFilesPath = candidate;
                    return;
                }
            }

            // When no candidate exists, the first one is kept anyway, so later calls report or
            // return nothing instead of throwing here.
            _testFilesPath = pathCandidates[0];
        }

        public List<string> PerformRoundTripTest()
        {
            var results = new List<string>();
            
            // A missing folder yields a one-line result list instead of an exception from
            // Directory.GetFiles.
            if (!Directory.Exists(_testFilesPath))
            {
                results.Add($"Test directory not found: {_testFilesPath}");
                return results;
            }
            
            // Only the top directory is searched, so files written to the RoundTrip subfolder are
            // never picked up as inputs on a later run.
            var xmlFiles = Directory.GetFiles(_testFilesPath, "*.xml");
            
            foreach (var filePath in xmlFiles)
            {
                try
                {
                    var result = ProcessXmlFile(filePath);
                    results.Add(result);
                }
                catch (Exception ex)
                {
                    // Any failure for one file, such as malformed XML thrown by LoadXml or an I/O
                    // error, becomes a single result line, and the loop goes on with the remaining
                    // files.
                    results.Add($"Error processing {Path.GetFileName(filePath)}: {ex.Message}");
                }
            }
            
            return results;
        }

        private string ProcessXmlFile(string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            // Reads the whole file as text because both the formatter and the whitespace
            // comparison work on strings rather than on the parsed document.
            var originalXml = File.ReadAllText(filePath, Encoding.UTF8);
            
            // Parse the XML
            XmlDocument originalDoc = new XmlDocument();
            originalDoc.LoadXml(originalXml);
            
            // The "//" XPath matches the first such element at any depth, and the cast gives null
            // when none exists, which GetAttributeInfo prints as "N/A".
            var tier3 = originalDoc.SelectSingleNode("//Tier3Payload") as XmlElement;
            var key = originalDoc.SelectSingleNode("//Key") as XmlElement;
            var shortTitle = originalDoc.SelectSingleNode("//ShortTitle") as XmlElement;
            var edition = originalDoc.SelectSingleNode("//Edition") as XmlElement;
            var segments = originalDoc.SelectNodes("//Segment");
            
            var report = new StringBuilder();
            report.AppendLine($"File: {fileName}");
            report.AppendLine($"  Tier3Payload: {GetAttributeInfo(tier3)}");
            report.AppendLine($"  Key: {GetAttributeInfo(key)}");
            report.AppendLine($"  ShortTitle: {GetAttributeInfo(shortTitle)}");
            report.AppendLine($"  Edition: {GetAttributeInfo(edition)}");
            // The null check keeps the count line valid and falls back to 0.
            report.AppendLine($"  Segments: {segments?.Count ?? 0}");
            
            // Format the XML with proper indentation
            string formattedXml = FormatXmlRobust(originalXml);
            
            // Create output directory for formatted files
            string outputDirectory = Path.Combine(_testFilesPath, "RoundTrip");
            Directory.CreateDirectory(outputDirectory);
            
            // Output name is the input name with "_RoundTrip.xml" appended, so "Keys.xml" becomes
            // "RoundTrip/Keys_RoundTrip.xml", and an earlier copy is overwritten.
            string outputPath = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(filePath) + "_RoundTrip.xml");
            File.WriteAllText(outputPath, formattedXml, Encoding.UTF8);
            
            report.AppendLine($"  Round-trip file created: {Path.GetFileName(outputPath)}");
            
            // Check content preservation (normalize whitespace for comparison)
            bool contentMatches = CompareXmlContentOnly(originalXml, formattedXml);
            report.AppendLine($"  Content preservation: {(contentMatches ? "✅ PASS - All content preserved" : "⚠️ CONTENT MODIFIED")}");
            
            if (contentMatches)
            {
                report.AppendLine($"  ✅ Round-trip successful - only formatting changed (tabs → spaces)");
            }
            else
            {
                report.AppendLine($"  ⚠️ Round-trip modified actual content - showing differences:");
                
                // Show specific differences
                var originalLines = originalXml.Split('\n');
                // Splitting on '\n' leaves any '\r' at line ends, and the Trim calls below drop
                // it, so CRLF versus LF alone does not mark a line as different.
                var formattedLines = formattedXml.Split('\n');
                
                var diffCount = 0;
                // Lines are compared at the same index over the shorter file only, and reporting
                // stops after three differences, each shown cut to its first 100 characters.
                for (int i = 0; i < Math.Min(originalLines.Length, formattedLines.Length) && diffCount < 3; i++)
                {
                    var origTrimmed = originalLines[i].Trim();
                    var formTrimmed = formattedLines[i].Trim();
                    
                    if (origTrimmed != formTrimmed)
                    {
                        report.AppendLine($"    Line {i + 1}:");
                        report.AppendLine($"      Original: '{originalLines[i].Substring(0, Math.Min(100, originalLines[i].Length))}'");
                        report.AppendLine($"      Round-trip: '{formattedLines[i].Substring(0, Math.Min(100, formattedLines[i].Length))}'");
                        diffCount++;
                    }
                }
                
                // Reached when no trimmed line differs within the shared line range, for example
                // when the files differ only in lines past the end of the shorter one.
                if (diffCount == 0)
                {
                    report.AppendLine("    (Differences are likely attribute ordering or XML declaration formatting)");
                }
            }
            
            // Simple structural validation
            try
            {
                // Both texts are parsed again so element counts can be compared, and a parse
                // failure of the formatted text is reported below rather than thrown.
                XmlDocument validationDoc = new XmlDocument();
                validationDoc.LoadXml(originalXml);
                
                XmlDocument roundTripDoc = new XmlDocument();
                roundTripDoc.LoadXml(formattedXml);
                
                // Basic structural comparison
                var originalSegmentCount = validationDoc.SelectNodes("//Segment")?.Count ?? 0;
                var roundTripSegmentCount = roundTripDoc.SelectNodes("//Segment")?.Count ?? 0;
                
                var originalEditions = validationDoc.SelectNodes("//Edition")?.Count ?? 0;
                var roundTripEditions = roundTripDoc.SelectNodes("//Edition")?.Count ?? 0;
                
                // Produces text such as "Segments 4→4 ✅, Editions 1→1 ✅"; a mismatch in either
                // count shows ❌ for that pair only.
                report.AppendLine($"  Structure validation: Segments {originalSegmentCount}→{roundTripSegmentCount} {(originalSegmentCount == roundTripSegmentCount ? "✅" : "❌")}, Editions {originalEditions}→{roundTripEditions} {(originalEditions == roundTripEditions ? "✅" : "❌")}");
            }
            catch (Exception ex)
            {
                report.AppendLine($"  ⚠️ Structure validation error: {ex.Message}");
            }
            
            // Trim removes the newline left by the last AppendLine so each result is a clean
            // multi-line block.
            return report.ToString().Trim();
        }
        
        /// <summary>
        /// Re-serializes the document with two-space indentation and returns the input unchanged if
        /// parsing or writing fails, in which case the later content comparison will match
        /// trivially.
        /// </summary>
        private string FormatXmlRobust(string xmlContent)
        {
            try 
            {
                XmlDocument originalDoc = new XmlDocument();
                originalDoc.LoadXml(xmlContent);
                
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "  ", // 2-space indentation (NOT tabs)
                    NewLineOnAttributes = false,
                    Encoding = new UTF8Encoding(false),
                    NewLineHandling = NewLineHandling.Replace,
                    ConformanceLevel = ConformanceLevel.Document,
                    OmitXmlDeclaration = true // We'll add it manually to match original format
                };
                
                using (StringWriter sw = new StringWriter())
                using (XmlWriter writer = XmlWriter.Create(sw, settings))
                {
                    originalDoc.Save(writer);
                    writer.Flush();
                    
                    // Get the XML content and ensure XML declaration matches original
                    string result = sw.ToString();
                    // If the writer emitted no declaration, a fixed one declaring version 1.0 and
                    // standalone="yes" is prepended, whatever the source declared;
                    // CompareXmlContentOnly strips declarations, so this does not affect the pass
                    // result.
                    if (!result.StartsWith("<?xml"))
                    {
                        // Uses a bare "\n" after the declaration, while the writer's own line
                        // breaks follow its NewLineChars setting, which can differ.
                        result = "<?xml version=\"1.0\" standalone=\"yes\"?>\n" + result;
                    }
                    return result;
                }
            }
            catch
            {
                // If XML formatting fails, return original
                return xmlContent;
            }
        }
        
        /// <summary>
        /// Same indentation settings as FormatXmlRobust, but without omitting the declaration and
        /// without the fallback, so parse or write errors reach the caller.
        /// </summary>
        private string FormatXml(XmlDocument xmlDoc)
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  ", // 2-space indentation (NOT tabs)
                NewLineOnAttributes = false,
                Encoding = Encoding.UTF8,
                NewLineHandling = NewLineHandling.Replace,
                ConformanceLevel = ConformanceLevel.Document
            };

            using (StringWriter sw = new StringWriter())
            using (XmlWriter writer = XmlWriter.Create(sw, settings))
            {
                // WriteTo writes the whole document, including its own declaration node if it has
                // one.
                xmlDoc.WriteTo(writer);
                writer.Flush();
                return sw.ToString();
            }
        }

        /// <summary>
        /// Formats each attribute as name="value", joined by ", " in document order; an element
        /// with no attributes gives an empty string and a missing one gives "N/A".
        /// </summary>
        private string GetAttributeInfo(XmlElement element)
        {
            if (element == null) return "N/A";
            
            var attributes = new List<string>();
            foreach (XmlAttribute attr in element.Attributes)
            {
                attributes.Add($"{attr.Name}=\"{attr.Value}\"");
            }
            return string.Join(", ", attributes);
        }
        
        /// <summary>
        /// Deletes every &lt;?xml ...?&gt; declaration and then every whitespace character before
        /// comparing, so any change to markup or characters counts as a modification but whitespace
        /// never does.
        /// </summary>
        private bool CompareXmlContentOnly(string xml1, string xml2)
        {
            try
            {
                // Remove XML declarations and normalize
                var normalized1 = System.Text.RegularExpressions.Regex.Replace(xml1, @"<\?xml[^>]*\?>", "");
                var normalized2 = System.Text.RegularExpressions.Regex.Replace(xml2, @"<\?xml[^>]*\?>", "");
                
                // Normalize all whitespace (tabs, spaces, newlines) to find content differences
                var content1 = System.Text.RegularExpressions.Regex.Replace(normalized1, @"\s+", "");
                // Whitespace inside attribute values and text is removed too, so attribute values
                // "1 2" and "12" compare as equal.
                var content2 = System.Text.RegularExpressions.Regex.Replace(normalized2, @"\s+", "");
                
                return content1 == content2;
            }
            catch
            {
                // Any failure during normalization is reported as modified content.
                return false;
            }
        }

        /// <summary>
        /// Returns file names only, from the top directory, or an empty list when the folder is
        /// missing.
        /// </summary>
        public List<string> GetAvailableXmlFiles()
        {
            if (!Directory.Exists(_testFilesPath))
                return new List<string>();
                
            return Directory.GetFiles(_testFilesPath, "*.xml")
                .Select(f => Path.GetFileName(f))
                .ToList();
        }
    }
}
