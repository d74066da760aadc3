/*
 * Reads and writes TR-kind rows of the MIDSJTRSTagTemplates table through Entity Framework Core.
 * Each method creates and disposes its own KeyContext, so returned entities are detached and
 * updates work by attaching the passed object. Create and update stamp TemplateKind as TR and
 * refresh timestamps, and the list, by-id and delete lookups filter on that kind. Field lists and
 * last-used values live in JSON string columns, and the helpers here convert them, turning
 * malformed JSON into empty collections.
 */
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// CRUD and persistence for TR tag templates only (Kind = TR).
/// </summary>
public class TrTagTemplateService
{
    /// <summary>
    /// This value is written to TemplateKind on create and update and used as the query filter; the
    /// import/export document carries it too.
    /// </summary>
    public const string KindTr = "TR";

    public async Task<List<MIDSJTRSTagTemplate>> GetAllTemplatesAsync()
    {
        using var context = new KeyContext();
        // Results are sorted by name, so callers get an alphabetical order.
        return await context.MIDSJTRSTagTemplates
            .Where(t => t.TemplateKind == KindTr)
            .OrderBy(t => t.TemplateName)
            .ToListAsync();
    }

    public async Task<MIDSJTRSTagTemplate?> GetTemplateByIdAsync(int id)
    {
        using var context = new KeyContext();
        return await context.MIDSJTRSTagTemplates
            .FirstOrDefaultAsync(t => t.TemplateId == id && t.TemplateKind == KindTr);
    }

    public async Task<MIDSJTRSTagTemplate> CreateTemplateAsync(MIDSJTRSTagTemplate template)
    {
        template.TemplateKind = KindTr;
        using var context = new KeyContext();
        // Any CreatedAt the caller set, including one carried in from an import file, is replaced
        // with the current UTC time.
        template.CreatedAt = DateTime.UtcNow;
        template.UpdatedAt = DateTime.UtcNow;
        context.MIDSJTRSTagTemplates.Add(template);
        // The passed object is returned after saving, so the caller sees values the database
        // generated, such as the key.
        await context.SaveChangesAsync();
        return template;
    }

    public async Task<MIDSJTRSTagTemplate> UpdateTemplateAsync(MIDSJTRSTagTemplate template)
    {
        using var context = new KeyContext();
        template.TemplateKind = KindTr;
        template.UpdatedAt = DateTime.UtcNow;
        // Update attaches the detached entity and marks all its properties modified, so every
        // column is written from this object. It must therefore carry the TemplateId of an
        // existing row.
        context.MIDSJTRSTagTemplates.Update(template);
        await context.SaveChangesAsync();
        return template;
    }

    public async Task DeleteTemplateAsync(int id)
    {
        using var context = new KeyContext();
        var template = await context.MIDSJTRSTagTemplates
            .FirstOrDefaultAsync(t => t.TemplateId == id && t.TemplateKind == KindTr);
        // A missing id or a non-TR row leaves nothing to remove and is ignored.
        if (template != null)
        {
            context.MIDSJTRSTagTemplates.Remove(template);
            await context.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Updates LastUsedAt for this TR template row.
    /// </summary>
    public async Task UpdateLastUsedAtAsync(int templateId)
    {
        using var context = new KeyContext();
        // FindAsync looks up by primary key, and an unknown id makes the call do nothing.
        var template = await context.MIDSJTRSTagTemplates.FindAsync(templateId);
        if (template != null)
        {
            template.LastUsedAt = DateTime.UtcNow;
            await context.SaveChangesAsync();
        }
    }

    public async Task UpdateLastUsedValuesAsync(int templateId, Dictionary<string, string> lastUsedValues)
    {
        using var context = new KeyContext();
        var template = await context.MIDSJTRSTagTemplates.FindAsync(templateId);
        if (template != null)
        {
            // The stored dictionary is replaced rather than merged, and the save also counts as a
            // use by refreshing LastUsedAt.
            template.LastUsedValuesJson = JsonSerializer.Serialize(lastUsedValues);
            template.LastUsedAt = DateTime.UtcNow;
            await context.SaveChangesAsync();
        }
    }

    public async Task<Dictionary<string, string>> GetLastUsedValuesAsync(int templateId)
    {
        using var context = new KeyContext();
        var template = await context.MIDSJTRSTagTemplates.FindAsync(templateId);
        // A missing row, an empty column, a JSON null and malformed JSON all give an empty
        // dictionary.
        if (template != null && !string.IsNullOrEmpty(template.LastUsedValuesJson))
        {
            try
            {
                return JsonSerializer.Deserialize<Dictionary<string, string>>(template.LastUsedValuesJson)
                    ?? new Dictionary<string, string>();
            }
            catch (JsonException)
            {
                return new Dictionary<string, string>();
            }
        }
        return new Dictionary<string, string>();
    }

    /// <summary>
    /// Both field kinds share one parser; the method names only tell callers which column they are
    /// reading.
    /// </summary>
    public List<MIDSJTRSTemplateField> GetMiniTagFieldsFromJson(string json) => FromJson(json);

    public List<MIDSJTRSTemplateField> GetExtensionTagFieldsFromJson(string json) => FromJson(json);

    public string SerializeFieldsToJson(List<MIDSJTRSTemplateField> fields) => JsonSerializer.Serialize(fields);

    /// <summary>
    /// Default TR template (see <see cref="TrTagTemplateCatalog"/>).
    /// </summary>
    public MIDSJTRSTagTemplate CreateDefaultTemplate()
    {
        // The first spec from TrTagTemplateCatalog is used, and First throws if the catalog yields
        // none.
        var spec = TrTagTemplateCatalog.BuildSpecs().First();
        var t = TrTagTemplateCatalog.CreateTemplate(spec);
        return t;
    }

    /// <summary>
    /// Malformed JSON or a JSON null gives an empty list, so callers can iterate without null
    /// checks.
    /// </summary>
    private static List<MIDSJTRSTemplateField> FromJson(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<List<MIDSJTRSTemplateField>>(json)
                ?? new List<MIDSJTRSTemplateField>();
        }
        catch (JsonException)
        {
            return new List<MIDSJTRSTemplateField>();
        }
    }
}
