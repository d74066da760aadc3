/*
 * Moves TR tag templates between the database and standalone JSON files. Export reads the TR
 * templates through TrTagTemplateService and expands each row's stored JSON columns into field
 * lists and a last-used dictionary. It then writes them as one indented TrTemplateExport document.
 * Import reverses this: it deserializes the document, settles name clashes with existing templates
 * according to ImportConflictResolution, turns the lists back into JSON columns and creates or
 * updates rows, reporting counts instead of throwing. The dialog helpers return an empty string on
 * cancel, so callers should check for that before passing a path on.
 */
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Import/export for TR tag templates only (separate file type).
/// </summary>
public class TrTagTemplateImportExportService
{
    /// <summary>
    /// Every database read and write goes through this service, and each of its calls opens and
    /// disposes its own context.
    /// </summary>
    private readonly TrTagTemplateService _templateService;

    public TrTagTemplateImportExportService(TrTagTemplateService templateService)
    {
        _templateService = templateService;
    }

    public string ShowExportFileDialog()
    {
        var dialog = new SaveFileDialog
        {
            Filter = "TR tag template files (*.trtag.json)|*.trtag.json|JSON files (*.json)|*.json|All files (*.*)|*.*",
            FileName = "tr_tag_templates.trtag.json"
        };

        // ShowDialog returns bool?, so comparing with true treats both false and null as a cancel
        // and yields an empty path.
        return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
    }

    public string ShowImportFileDialog()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Template files (*.trtag.json;*.json)|*.trtag.json;*.json|All files (*.*)|*.*",
            Title = "Import TR Tag Templates"
        };

        return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
    }

    /// <summary>
    /// Any failure, whether reading templates, serializing or writing the file, is caught and
    /// reported as false instead of being thrown.
    /// </summary>
    public async Task<bool> ExportAllTemplatesAsync(string filePath)
    {
        try
        {
            var templates = await _templateService.GetAllTemplatesAsync();
            var export = new TrTemplateExport();

            foreach (var template in templates)
            {
                // Stored JSON columns are parsed back into objects, so the file holds structured
                // fields rather than nested JSON strings. Unparseable columns become empty
                // collections instead of failing the export.
                export.Templates.Add(new ExportedTrTemplate
                {
                    TemplateName = template.TemplateName,
                    Description = template.Description,
                    CreatedAt = template.CreatedAt,
                    UpdatedAt = template.UpdatedAt,
                    LastUsedAt = template.LastUsedAt,
                    MiniTagFields = _templateService.GetMiniTagFieldsFromJson(template.ControlTagFieldsJson),
                    ExtensionTagFields = _templateService.GetExtensionTagFieldsFromJson(template.ExtensionTagFieldsJson),
                    LastUsedValues = ParseLastUsed(template.LastUsedValuesJson)
                });
            }

            var options = new JsonSerializerOptions { WriteIndented = true };
            var json = JsonSerializer.Serialize(export, options);
            await File.WriteAllTextAsync(filePath, json);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// A null column is treated as "{}", and both a JSON null literal and malformed JSON give an
    /// empty dictionary, so an exported entry never carries a null map.
    /// </summary>
    private static Dictionary<string, string> ParseLastUsed(string? json)
    {
        try
        {
            var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json ?? "{}");
            return dict ?? new Dictionary<string, string>();
        }
        catch (JsonException)
        {
            return new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Schema check only — does not store anything. Confirms the file is a TR template export.
    /// </summary>
    public bool ValidateImportSchema(string filePath)
    {
        try
        {
            var json = File.ReadAllText(filePath);
            var export = JsonSerializer.Deserialize<TrTemplateExport>(json);
            // An export with no templates is rejected, and so is one whose TemplateKind differs
            // from TR, ignoring case. Any read or parse exception also yields false.
            if (export?.Templates == null || export.Templates.Count == 0)
                return false;

            return string.Equals(export.TemplateKind, TrTagTemplateService.KindTr, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Per-template failures add to Errors while the loop goes on, and a failure before the loop,
    /// such as an unreadable file, counts as one error. This method does not check TemplateKind
    /// itself, so callers wanting that guard call ValidateImportSchema first.
    /// </summary>
    public async Task<(int Imported, int Skipped, int Errors)> ImportTemplatesAsync(
        string filePath,
        ImportConflictResolution conflictResolution)
    {
        int imported = 0, skipped = 0, errors = 0;

        try
        {
            var json = File.ReadAllText(filePath);
            var export = JsonSerializer.Deserialize<TrTemplateExport>(json);
            // A document without a Templates list is reported as a single error with nothing
            // imported.
            if (export?.Templates == null)
                return (0, 0, 1);

            var existingTemplates = await _templateService.GetAllTemplatesAsync();
            // The map is keyed by name for conflict checks. If two stored templates share a name,
            // ToDictionary throws and the outer catch reports one error with nothing imported.
            var existingMap = existingTemplates.ToDictionary(t => t.TemplateName, t => t);

            foreach (var exportedTemplate in export.Templates)
            {
                try
                {
                    var templateName = exportedTemplate.TemplateName;
                    if (existingMap.ContainsKey(templateName))
                    {
                        switch (conflictResolution)
                        {
                            case ImportConflictResolution.Skip:
                                skipped++;
                                continue;
                            case ImportConflictResolution.Overwrite:
                                break;
                            case ImportConflictResolution.Rename:
                                // The loop finds the first free suffix. With "Alpha" and "Alpha
                                // (Copy 1)" already present, 1 is taken, 2 is free, and the
                                // template is stored as "Alpha (Copy 2)".
                                int copyNumber = 1;
                                while (existingMap.ContainsKey($"{templateName} (Copy {copyNumber})"))
                                    copyNumber++;
                                templateName = $"{templateName} (Copy {copyNumber})";
                                break;
                        }
                    }

                    // The kind is forced to TR and UpdatedAt to now. The field lists and last-used
                    // values are serialized back into the JSON column format the service stores.
                    var template = new Domain.Entities.MIDSJTRSTagTemplate
                    {
                        TemplateName = templateName,
                        Description = exportedTemplate.Description,
                        TemplateKind = TrTagTemplateService.KindTr,
                        ControlTagFieldsJson = JsonSerializer.Serialize(exportedTemplate.MiniTagFields),
                        ExtensionTagFieldsJson = JsonSerializer.Serialize(exportedTemplate.ExtensionTagFields),
                        LastUsedValuesJson = JsonSerializer.Serialize(exportedTemplate.LastUsedValues),
                        CreatedAt = exportedTemplate.CreatedAt,
                        UpdatedAt = DateTime.UtcNow,
                        LastUsedAt = exportedTemplate.LastUsedAt
                    };

                    // Only Overwrite reaches the update path. A renamed or new name is not in the
                    // map, so that template is created instead.
                    if (existingMap.ContainsKey(templateName) && 
                        conflictResolution == ImportConflictResolution.Overwrite)
                    {
                        var existing = existingMap[templateName];
                        // Copying the existing key makes Update modify that row rather than insert
                        // a new one.
                        template.TemplateId = existing.TemplateId;
                        await _templateService.UpdateTemplateAsync(template);
                    }
                    else
                    {
                        await _templateService.CreateTemplateAsync(template);
                        // Adding the new name to the map makes a later entry with the same name in
                        // this file count as a conflict. Under Rename, that entry then moves on to
                        // the next copy number.
                        existingMap[templateName] = template;
                    }
                    imported++;
                }
                catch (Exception)
                {
                    errors++;
                }
            }
        }
        catch (Exception)
        {
            errors++;
        }

        return (imported, skipped, errors);
    }

    public class TrTemplateExport
    {
        public string Version { get; set; } = "1.0";
        /// <summary>
        /// These defaults stamp a newly built export as TR kind with the current UTC time. On
        /// import they apply only when the file omits the property.
        /// </summary>
        public string TemplateKind { get; set; } = TrTagTemplateService.KindTr;
        public DateTime ExportDate { get; set; } = DateTime.UtcNow;
        public List<ExportedTrTemplate> Templates { get; set; } = new List<ExportedTrTemplate>();
    }

    public class ExportedTrTemplate
    {
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? LastUsedAt { get; set; }
        public string TemplateName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public List<Domain.Models.MIDSJTRSTemplateField> MiniTagFields { get; set; } = new List<Domain.Models.MIDSJTRSTemplateField>();
        public List<Domain.Models.MIDSJTRSTemplateField> ExtensionTagFields { get; set; } = new List<Domain.Models.MIDSJTRSTemplateField>();
        public Dictionary<string, string> LastUsedValues { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Set by the caller of ImportTemplatesAsync and consulted only when an imported name already
    /// exists.
    /// </summary>
    public enum ImportConflictResolution
    {
        Skip,
        Overwrite,
        Rename
    }
}
