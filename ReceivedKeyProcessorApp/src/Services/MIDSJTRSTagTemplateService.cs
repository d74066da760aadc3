/*
 * Stores tag templates as database rows and turns their field lists to and from JSON. Each
 * database method opens its own short-lived KeyContext and disposes it before returning, so no
 * entity stays tracked between calls and callers pass detached objects back in for updates. Field
 * lists and last-used values are stored as JSON strings in the row and read back through tolerant
 * parsers that return empty collections instead of throwing on malformed JSON.
 * CreateDefaultTemplate builds an unsaved template whose control-tag defaults come partly from the
 * settings service, so it must be passed to CreateTemplateAsync to be stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services
{
    public class MIDSJTRSTagTemplateService
    {
        /// <summary>
        /// Read only by CreateDefaultTemplate, which reloads settings on each call so changed
        /// defaults apply to the next new template.
        /// </summary>
        private readonly ISettingsService _settingsService;

        public MIDSJTRSTagTemplateService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public async Task<List<MIDSJTRSTagTemplate>> GetAllTemplatesAsync()
        {
            using var context = new KeyContext();
            // Only rows whose TemplateKind is exactly "MIDS" are returned. A template never used
            // sorts by its UpdatedAt: one last used yesterday and one edited today but never used
            // come out as the edited one first.
            return await context.MIDSJTRSTagTemplates
                .Where(t => t.TemplateKind == "MIDS")
                .OrderByDescending(t => t.LastUsedAt ?? t.UpdatedAt)
                .ToListAsync();
        }

        public async Task<List<MIDSJTRSTagTemplate>> GetAllTemplatesOfAllKindsAsync()
        {
            using var context = new KeyContext();
            // Same most-recent-first ordering as GetAllTemplatesAsync, but with no TemplateKind
            // filter.
            return await context.MIDSJTRSTagTemplates
                .OrderByDescending(t => t.LastUsedAt ?? t.UpdatedAt)
                .ToListAsync();
        }

        public async Task<MIDSJTRSTagTemplate?> GetTemplateByIdAsync(int id)
        {
            using var context = new KeyContext();
            // Returns null when no row has this key.
            return await context.MIDSJTRSTagTemplates.FindAsync(id);
        }

        public async Task<MIDSJTRSTagTemplate> CreateTemplateAsync(MIDSJTRSTagTemplate template)
        {
            using var context = new KeyContext();
            // Both timestamps are set here, so any values the caller put in them are overwritten;
            // the instance passed in is the one returned.
            template.CreatedAt = DateTime.UtcNow;
            template.UpdatedAt = DateTime.UtcNow;
            context.MIDSJTRSTagTemplates.Add(template);
            await context.SaveChangesAsync();
            return template;
        }

        public async Task<MIDSJTRSTagTemplate> UpdateTemplateAsync(MIDSJTRSTagTemplate template)
        {
            using var context = new KeyContext();
            template.UpdatedAt = DateTime.UtcNow;
            // Update marks the detached entity as modified so all of its columns are written, and
            // UpdatedAt is refreshed first so the template rises in the most-recent-first lists.
            context.MIDSJTRSTagTemplates.Update(template);
            await context.SaveChangesAsync();
            return template;
        }

        public async Task DeleteTemplateAsync(int id)
        {
            using var context = new KeyContext();
            var template = await context.MIDSJTRSTagTemplates.FindAsync(id);
            // An unknown id is a silent no-op rather than an error.
            if (template != null)
            {
                context.MIDSJTRSTagTemplates.Remove(template);
                await context.SaveChangesAsync();
            }
        }

        public async Task UpdateLastUsedAtAsync(int templateId)
        {
            using var context = new KeyContext();
            var template = await context.MIDSJTRSTagTemplates.FindAsync(templateId);
            if (template != null)
            {
                // FindAsync leaves the row tracked by this context, so changing the property and
                // saving writes the change without an Update call; an unknown id does nothing.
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
                // The whole stored dictionary is replaced, not merged with earlier values, and
                // LastUsedAt is also refreshed so the template moves to the top of the lists.
                template.LastUsedValuesJson = JsonSerializer.Serialize(lastUsedValues);
                template.LastUsedAt = DateTime.UtcNow;
                await context.SaveChangesAsync();
            }
        }

        public async Task<Dictionary<string, string>> GetLastUsedValuesAsync(int templateId)
        {
            using var context = new KeyContext();
            var template = await context.MIDSJTRSTagTemplates.FindAsync(templateId);
            // Never returns null: a missing template, an empty or null JSON string, the JSON
            // literal null, and malformed JSON all yield an empty dictionary.
            if (template != null && !string.IsNullOrEmpty(template.LastUsedValuesJson))
            {
                try
                {
                    return JsonSerializer.Deserialize<Dictionary<string, string>>(template.LastUsedValuesJson) ?? new Dictionary<string, string>();
                }
                catch (JsonException)
                {
                    return new Dictionary<string, string>();
                }
            }
            return new Dictionary<string, string>();
        }

        public List<MIDSJTRSTemplateField> GetControlTagFieldsFromJson(string json)
        {
            try
            {
                // Only JsonException is caught, so a null argument surfaces as the serializer's
                // ArgumentNullException; the JSON literal null and malformed text give an empty
                // list.
                return JsonSerializer.Deserialize<List<MIDSJTRSTemplateField>>(json) ?? new List<MIDSJTRSTemplateField>();
            }
            catch (JsonException)
            {
                return new List<MIDSJTRSTemplateField>();
            }
        }

        public List<MIDSJTRSTemplateField> GetExtensionTagFieldsFromJson(string json)
        {
            try
            {
                // Same parsing as GetControlTagFieldsFromJson, with the same handling of
                // malformed, null-literal and null input.
                return JsonSerializer.Deserialize<List<MIDSJTRSTemplateField>>(json) ?? new List<MIDSJTRSTemplateField>();
            }
            catch (JsonException)
            {
                return new List<MIDSJTRSTemplateField>();
            }
        }

        public string SerializeFieldsToJson(List<MIDSJTRSTemplateField> fields)
        {
            return JsonSerializer.Serialize(fields);
        }

        public MIDSJTRSTagTemplate CreateDefaultTemplate()
        {
            // The returned entity has no database identity yet and nothing is saved here.
            var settings = _settingsService.LoadSettings();
            
            var controlTagFields = GetDefaultControlTagFields(settings);
            var extensionTagFields = GetDefaultExtensionTagFields();
            
            return new MIDSJTRSTagTemplate
            {
                TemplateName = "New Template",
                Description = "",
                ControlTagFieldsJson = JsonSerializer.Serialize(controlTagFields),
                ExtensionTagFieldsJson = JsonSerializer.Serialize(extensionTagFields),
                LastUsedValuesJson = JsonSerializer.Serialize(new Dictionary<string, string>()),
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Builds 17 fields in a fixed order, which is the order kept in the serialized JSON. Eight
        /// values come from settings and the rest are literals. The spares and the CRC are both
        /// non-editable and hardcoded, while Start Time is non-editable but not hardcoded and only
        /// holds a placeholder.
        /// </summary>
        private List<MIDSJTRSTemplateField> GetDefaultControlTagFields(SettingsModel settings)
        {
            return new List<MIDSJTRSTemplateField>
            {
                new() { FieldName = "Internal JTRS Key ID", Value = "0x00000000", IsEditable = true, IsHardcoded = false, MaxLength = 8 },
                new() { FieldName = "Spare #1", Value = "0", IsEditable = false, IsHardcoded = true, MaxLength = 1 },
                new() { FieldName = "Key Function", Value = settings.MidsJtrsDefaultKeyFunction, IsEditable = true, IsHardcoded = false, MaxLength = 4 },
                new() { FieldName = "Spare #2", Value = "0", IsEditable = false, IsHardcoded = true, MaxLength = 1 },
                new() { FieldName = "Classification", Value = settings.MidsJtrsDefaultClassification, IsEditable = true, IsHardcoded = false, MaxLength = 20 },
                new() { FieldName = "Compartment", Value = settings.MidsJtrsDefaultCompartment, IsEditable = true, IsHardcoded = false, MaxLength = 20 },
                new() { FieldName = "CEA Affiliation", Value = settings.MidsJtrsDefaultCEAAffiliation, IsEditable = true, IsHardcoded = false, MaxLength = 20 },
                new() { FieldName = "Waveform Affiliation", Value = settings.MidsJtrsDefaultWaveformAffiliation, IsEditable = true, IsHardcoded = false, MaxLength = 20 },
                new() { FieldName = "Waveform Instance ID", Value = "Enter 16 characters (e.g., LINK16CM001)", IsEditable = true, IsHardcoded = false, MaxLength = 16 },
                new() { FieldName = "Key Slot Reference ID", Value = settings.MidsJtrsDefaultKeySlotReferenceId, IsEditable = true, IsHardcoded = false, MaxLength = 4 },
                new() { FieldName = "Start Time", Value = "<<Effective Date Of Key>>", IsEditable = false, IsHardcoded = false, MaxLength = 50 },
                new() { FieldName = "Crypto Period", Value = settings.MidsJtrsDefaultCryptoPeriod, IsEditable = true, IsHardcoded = false, MaxLength = 20 },
                new() { FieldName = "Control Method", Value = settings.MidsJtrsDefaultControlMethod, IsEditable = true, IsHardcoded = false, MaxLength = 30 },
                new() { FieldName = "Update Method", Value = settings.MidsJtrsDefaultUpdateMethod, IsEditable = true, IsHardcoded = false, MaxLength = 20 },
                new() { FieldName = "Update Rule", Value = settings.MidsJtrsDefaultUpdateRule, IsEditable = true, IsHardcoded = false, MaxLength = 20 },
                new() { FieldName = "Update Count", Value = "0", IsEditable = true, IsHardcoded = false, MaxLength = 3 },
                new() { FieldName = "Control Tag CRC", Value = "<<Control Tag CRC>>", IsEditable = false, IsHardcoded = true, MaxLength = 8 }
            };
        }

        /// <summary>
        /// Builds 11 fields without reading settings. ECU KEK ID is the only field in either
        /// default list with SpecialValues set, listing its placeholder and an all-zero value.
        /// </summary>
        private List<MIDSJTRSTemplateField> GetDefaultExtensionTagFields()
        {
            return new List<MIDSJTRSTemplateField>
            {
                new() { FieldName = "Internal JTRS Key ID", Value = "0x00000000", IsEditable = true, IsHardcoded = false, MaxLength = 8 },
                new() { FieldName = "Spare", Value = "0", IsEditable = false, IsHardcoded = true, MaxLength = 1 },
                new() { FieldName = "Source Tag Data Format Type", Value = "1=DS-100-1", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
                new() { FieldName = "ECU KEK ID", Value = "<<ECU KEK ID>>", IsEditable = true, IsHardcoded = false, MaxLength = 8, SpecialValues = new string[] { "<<ECU KEK ID>>", "0x00000000" } },
                new() { FieldName = "Short Title", Value = "<<Short Title>>", IsEditable = true, IsHardcoded = false, MaxLength = 24 },
                new() { FieldName = "Edition", Value = "<<Edition>>", IsEditable = true, IsHardcoded = false, MaxLength = 6 },
                new() { FieldName = "Register", Value = "<<Register>>", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
                new() { FieldName = "Spare #2", Value = "0", IsEditable = false, IsHardcoded = true, MaxLength = 1 },
                new() { FieldName = "Segment Number", Value = "<<Segment Number>>", IsEditable = true, IsHardcoded = false, MaxLength = 3 },
                new() { FieldName = "TagDS-100-1 Text Field", Value = "<<TagDS-100-1 Text Field>>", IsEditable = true, IsHardcoded = false, MaxLength = 16 },
                new() { FieldName = "Overall Tag CRC", Value = "<<Overall Tag CRC>>", IsEditable = false, IsHardcoded = true, MaxLength = 8 }
            };
        }
    }
}
