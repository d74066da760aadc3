using System.Text.Json;
using static ReceivedKeyProcessorApp.Services.TrTagTemplateImportExportService;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Import/export for MIDS JTRS tag templates only (Kind = MIDS). The file has the TR export's
/// layout with TemplateKind "MIDS"; MiniTagFields holds the control tag fields.
/// </summary>
public class MIDSJTRSTagTemplateImportExportService
{
    public const string KindMids = "MIDS";

    private readonly MIDSJTRSTagTemplateService _templateService;

    public MIDSJTRSTagTemplateImportExportService(MIDSJTRSTagTemplateService templateService)
    {
        _templateService = templateService;
    }

    /// <summary>
    /// Any failure, including reading the stored fields, returns false. The file is written only
    /// after every template has been gathered.
    /// </summary>
    public async Task<bool> ExportAllTemplatesAsync(string filePath)
    {
        try
        {
            // The kind is set so that ValidateImportSchema accepts this file. The control tag
            // fields go into MiniTagFields.
            var export = new TrTemplateExport { TemplateKind = KindMids };
            foreach (var template in await _templateService.GetAllTemplatesAsync())
            {
                export.Templates.Add(new ExportedTrTemplate
                {
                    TemplateName = template.TemplateName,
                    Description = template.Description,
                    CreatedAt = template.CreatedAt,
                    UpdatedAt = template.UpdatedAt,
                    LastUsedAt = template.LastUsedAt,
                    MiniTagFields = _templateService.GetControlTagFieldsFromJson(template.ControlTagFieldsJson),
                    ExtensionTagFields = _templateService.GetExtensionTagFieldsFromJson(template.ExtensionTagFieldsJson),
                    LastUsedValues = await _templateService.GetLastUsedValuesAsync(template.TemplateId)
                });
            }

            await File.WriteAllTextAsync(filePath, JsonSerializer.Serialize(export, new JsonSerializerOptions { WriteIndented = true }));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>Schema check only: the file is a non-empty MIDS template export.</summary>
    public bool ValidateImportSchema(string filePath)
    {
        try
        {
            var export = JsonSerializer.Deserialize<TrTemplateExport>(File.ReadAllText(filePath));
            // The kind matches in any case, and an empty template list is rejected.
            // ImportTemplatesAsync checks neither of these itself.
            return export?.Templates is { Count: > 0 }
                && string.Equals(export.TemplateKind, KindMids, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public async Task<(int Imported, int Skipped, int Errors)> ImportTemplatesAsync(
        string filePath,
        ImportConflictResolution conflictResolution)
    {
        int imported = 0, skipped = 0, errors = 0;

        try
        {
            var export = JsonSerializer.Deserialize<TrTemplateExport>(File.ReadAllText(filePath));
            // An unreadable shape counts as one error, and nothing is imported.
            if (export?.Templates == null)
                return (0, 0, 1);

            // Names match case-sensitively. If two stored templates share a name, ToDictionary
            // throws; the outer catch then counts one error and nothing is imported.
            var existingMap = (await _templateService.GetAllTemplatesAsync()).ToDictionary(t => t.TemplateName, t => t);

            foreach (var exportedTemplate in export.Templates)
            {
                try
                {
                    var templateName = exportedTemplate.TemplateName;
                    if (existingMap.ContainsKey(templateName))
                    {
                        if (conflictResolution == ImportConflictResolution.Skip)
                        {
                            skipped++;
                            continue;
                        }
                        if (conflictResolution == ImportConflictResolution.Rename)
                        {
                            // The first free copy number is used. For example, with "A (Copy 1)"
                            // stored, "A" imports as "A (Copy 2)".
                            int copyNumber = 1;
                            while (existingMap.ContainsKey($"{templateName} (Copy {copyNumber})"))
                                copyNumber++;
                            templateName = $"{templateName} (Copy {copyNumber})";
                        }
                    }

                    var template = new Domain.Entities.MIDSJTRSTagTemplate
                    {
                        TemplateName = templateName,
                        Description = exportedTemplate.Description,
                        TemplateKind = KindMids,
                        ControlTagFieldsJson = JsonSerializer.Serialize(exportedTemplate.MiniTagFields),
                        ExtensionTagFieldsJson = JsonSerializer.Serialize(exportedTemplate.ExtensionTagFields),
                        LastUsedValuesJson = JsonSerializer.Serialize(exportedTemplate.LastUsedValues),
                        CreatedAt = exportedTemplate.CreatedAt,
                        LastUsedAt = exportedTemplate.LastUsedAt
                    };

                    // Only Overwrite still matches an existing name here; it replaces that row.
                    if (existingMap.TryGetValue(templateName, out var existing))
                    {
                        // Keeping the stored ID makes the update replace that row instead of
                        // adding one.
                        template.TemplateId = existing.TemplateId;
                        await _templateService.UpdateTemplateAsync(template);
                    }
                    else
                    {
                        await _templateService.CreateTemplateAsync(template);
                        // Because the new name is added, a later entry with the same name in this
                        // file is handled as a conflict.
                        existingMap[templateName] = template;
                    }
                    imported++;
                }
                catch (Exception)
                {
                    // A failing entry is counted, and the remaining entries still import.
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
}
