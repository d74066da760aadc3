/*
 * Writes a list of short-title summaries to a file the user picks, in CSV, JSON or XML. ExportData
 * asks for a path through a save dialog, sends the data to one writer method for the chosen format
 * and then shows a message box for success or error. The Excel choice uses the CSV writer and the
 * CSV file filter. Each writer builds the whole output in memory and writes it to the chosen path
 * in one call.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Text.Json;
using Microsoft.Win32;
using AppModels = ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Service for exporting short title data to various formats
    /// </summary>
    public class ExportService
    {
        /// <summary>
        /// Export formats supported
        /// </summary>
        public enum ExportFormat
        {
            CSV,
            Excel,
            JSON,
            XML
        }

        /// <summary>
        /// Export data to the specified format
        /// </summary>
        /// <param name="data">Data to export</param>
        /// <param name="format">Export format</param>
        /// <returns>True if export successful, false otherwise</returns>
        public bool ExportData(System.Collections.Generic.List<AppModels.ShortTitleSummaryModel> data, ExportFormat format)
        {
            // The try block covers the dialog, the dispatch and the file write, so any exception
            // becomes an error message box and a false result instead of reaching the caller.
            try
            {
                var filePath = GetSaveFilePath(format);
                // A cancelled dialog gives null, so the method returns false here without showing
                // any message box.
                if (string.IsNullOrEmpty(filePath))
                    return false;

                switch (format)
                {
                    case ExportFormat.CSV:
                        ExportToCsv(data, filePath);
                        break;
                    case ExportFormat.JSON:
                        ExportToJson(data, filePath);
                        break;
                    case ExportFormat.XML:
                        ExportToXml(data, filePath);
                        break;
                    case ExportFormat.Excel:
                        ExportToExcel(data, filePath);
                        break;
                    default:
                        // The four declared values never reach this branch. A format cast from
                        // another integer would first show the dialog with the "All Files" filter
                        // and a .txt name, then throw here, and the catch below turns that into an
                        // error box.
                        throw new ArgumentException("Unsupported export format");
                }

                System.Windows.MessageBox.Show($"Data successfully exported to {filePath}", 
                    "Export Successful", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error exporting data: {ex.Message}", 
                    "Export Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Get save file path from user
        /// </summary>
        /// <param name="format">Export format</param>
        /// <returns>Selected file path or null if cancelled</returns>
        private string? GetSaveFilePath(ExportFormat format)
        {
            // Each filter is "description|pattern", the two-part form SaveFileDialog expects.
            // Excel maps to the CSV filter because its writer produces CSV.
            string filter = format switch
            {
                ExportFormat.CSV => "CSV Files (*.csv)|*.csv",
                ExportFormat.JSON => "JSON Files (*.json)|*.json",
                ExportFormat.XML => "XML Files (*.xml)|*.xml",
                ExportFormat.Excel => "CSV Files (*.csv)|*.csv", // Excel export is written as CSV
                _ => "All Files (*.*)|*.*"
            };

            // The extension is added to the suggested file name and is used by the dialog as its
            // default extension.
            string defaultExt = format switch
            {
                ExportFormat.CSV => "csv",
                ExportFormat.JSON => "json",
                ExportFormat.XML => "xml",
                ExportFormat.Excel => "csv",
                _ => "txt"
            };

            var saveFileDialog = new SaveFileDialog
            {
                Filter = filter,
                DefaultExt = defaultExt,
                FileName = $"ShortTitles_Export_{DateTime.Now:yyyyMMdd_HHmmss}.{defaultExt}"
            };

            // ShowDialog returns a nullable bool. Only an explicit true counts as a choice; false
            // and null both return null.
            return saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : null;
        }

        /// <summary>
        /// Export data to CSV format
        /// </summary>
        /// <param name="data">Data to export</param>
        /// <param name="filePath">File path to export to</param>
        private void ExportToCsv(System.Collections.Generic.List<AppModels.ShortTitleSummaryModel> data, string filePath)
        {
            var csv = new StringBuilder();
            
            // Header
            csv.AppendLine("Short Title,Number of Editions,Number of Keys,Classification,First Effective Date,Last Supersession Date,Material Type");

            // Data rows
            foreach (var item in data)
            {
                // Every field is wrapped in double quotes, and only ShortTitle goes through
                // EscapeCsvField. For example, the short title AB"C is written as "AB""C". The
                // other values are written using their default string form.
                csv.AppendLine($"\"{EscapeCsvField(item.ShortTitle)}\",\"{item.NumberOfEditions}\"," +
                              $"\"{item.NumberOfKeys}\",\"{item.Classification}\"," +
                              $"\"{item.FirstEffectiveDate}\",\"{item.LastSupersessionDate}\"," +
                              $"\"{item.MaterialTypeDisplay}\"");
            }

            // WriteAllText replaces any existing file at the path. With Encoding.UTF8 the file
            // starts with a byte-order mark.
            System.IO.File.WriteAllText(filePath, csv.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Export data to JSON format
        /// </summary>
        /// <param name="data">Data to export</param>
        /// <param name="filePath">File path to export to</param>
        private void ExportToJson(System.Collections.Generic.List<AppModels.ShortTitleSummaryModel> data, string filePath)
        {
            // The file holds a wrapper object with the local export time and a record count,
            // followed by the short titles. Editions is written as null when a summary's Editions
            // list is null, and as an empty array when that list is empty.
            var exportData = new
            {
                ExportDate = DateTime.Now,
                TotalRecords = data.Count,
                ShortTitles = data.Select(st => new
                {
                    ShortTitle = st.ShortTitle,
                    NumberOfEditions = st.NumberOfEditions,
                    NumberOfKeys = st.NumberOfKeys,
                    Classification = st.Classification,
                    FirstEffectiveDate = st.FirstEffectiveDate,
                    LastSupersessionDate = st.LastSupersessionDate,
                    MaterialType = st.MaterialTypeDisplay,
                    Editions = st.Editions?.Select(e => new
                    {
                        EditionName = e.EditionName,
                        ALC = e.ALC,
                        Classification = e.Classification,
                        EffectiveDate = e.EffectiveDate,
                        SupersessionDate = e.SupersessionDate,
                        NATOOwnership = e.NATOOwnershipDisplay,
                        KeyUse = e.KeyUseDisplay
                    }).ToList()
                }).ToList()
            };

            // CamelCase renames the properties: ShortTitles becomes shortTitles and ALC becomes
            // alc.
            var json = JsonSerializer.Serialize(exportData, new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

            System.IO.File.WriteAllText(filePath, json, Encoding.UTF8);
        }

        /// <summary>
        /// Export data to XML format
        /// </summary>
        /// <param name="data">Data to export</param>
        /// <param name="filePath">File path to export to</param>
        private void ExportToXml(System.Collections.Generic.List<AppModels.ShortTitleSummaryModel> data, string filePath)
        {
            var xmlDoc = new XmlDocument();
            var root = xmlDoc.CreateElement("ShortTitlesExport");
            // The timestamp is local time with no offset or time-zone marker.
            root.SetAttribute("ExportDate", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            root.SetAttribute("TotalRecords", data.Count.ToString());

            foreach (var item in data)
            {
                var shortTitleNode = xmlDoc.CreateElement("ShortTitle");
                shortTitleNode.SetAttribute("Title", item.ShortTitle);
                shortTitleNode.SetAttribute("NumberOfEditions", item.NumberOfEditions.ToString());
                shortTitleNode.SetAttribute("NumberOfKeys", item.NumberOfKeys.ToString());
                shortTitleNode.SetAttribute("Classification", item.Classification);
                shortTitleNode.SetAttribute("FirstEffectiveDate", item.FirstEffectiveDate);
                shortTitleNode.SetAttribute("LastSupersessionDate", item.LastSupersessionDate);
                shortTitleNode.SetAttribute("MaterialType", item.MaterialTypeDisplay);

                // Add editions if they exist
                if (item.Editions != null && item.Editions.Any())
                {
                    // The Editions element is added only when the list is non-null and non-empty,
                    // so it is left out instead of appearing empty.
                    var editionsNode = xmlDoc.CreateElement("Editions");
                    foreach (var edition in item.Editions)
                    {
                        var editionNode = xmlDoc.CreateElement("Edition");
                        editionNode.SetAttribute("Name", edition.EditionName);
                        editionNode.SetAttribute("ALC", edition.ALC.ToString());
                        editionNode.SetAttribute("Classification", edition.Classification);
                        editionNode.SetAttribute("EffectiveDate", edition.EffectiveDate);
                        editionNode.SetAttribute("SupersessionDate", edition.SupersessionDate);
                        editionNode.SetAttribute("NATOOwnership", edition.NATOOwnershipDisplay);
                        editionNode.SetAttribute("KeyUse", edition.KeyUseDisplay);
                        editionsNode.AppendChild(editionNode);
                    }
                    shortTitleNode.AppendChild(editionsNode);
                }

                root.AppendChild(shortTitleNode);
            }

            // The root element is attached only after all children are built. Save then writes the
            // whole document to the path, replacing any existing file.
            xmlDoc.AppendChild(root);
            xmlDoc.Save(filePath);
        }

        /// <summary>
        /// Export data to Excel format (written as CSV)
        /// </summary>
        /// <param name="data">Data to export</param>
        /// <param name="filePath">File path to export to</param>
        private void ExportToExcel(System.Collections.Generic.List<AppModels.ShortTitleSummaryModel> data, string filePath)
        {
            // Excel output is the CSV writer unchanged. This matches the .csv filter and extension
            // that GetSaveFilePath uses for this format.
            ExportToCsv(data, filePath);
        }

        /// <summary>
        /// Escapes existing quotes in a CSV field
        /// </summary>
        /// <param name="field">Field to escape</param>
        /// <returns>Escaped field</returns>
        private string EscapeCsvField(string field)
        {
            // A null or empty title gives "", which the caller writes as "".
            if (string.IsNullOrEmpty(field))
                return "";

            // The caller always wraps the field in quotes, so commas and line breaks stay inside
            // one field. The only change needed is doubling each quote: a field such as KG,1 is
            // returned unchanged, and say "x" becomes say ""x"".
            if (field.Contains("\"") || field.Contains(",") || field.Contains("\n") || field.Contains("\r"))
            {
                return field.Replace("\"", "\"\"");
            }
            
            return field;
        }
    }
}
