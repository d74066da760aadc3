/*
 * Builds the default TR tag templates: BuildSpecs yields one spec per equipment name and key
 * function, and CreateTemplate turns a spec into a template entity whose two field lists are
 * stored as JSON. DefaultTemplateName picks which generated template name a location should use.
 * SeedMissingTemplates inserts only templates whose names are not already in the context. Every
 * path starts from a fresh BuildSpecs list, so there is no shared mutable state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services;

public static class TrTagTemplateCatalog
{
    /// <summary>
    /// Placeholder values sit in template fields until real data replaces them; the ones declared
    /// as constants here let other code match them exactly.
    /// </summary>
    public const string PlaceholderWaveformInstanceId = "<<Waveform Instance ID>>";
    public const string PlaceholderKeySlotReferenceId = "<<Key Slot Reference ID>>";
    public const string PlaceholderMiniTagCrc = "<<Mini Tag CRC>>";
    public const string PlaceholderOverallTagCrc = "<<Overall Tag CRC>>";
    /// <summary>
    /// These two key function bytes are the only ones BuildSpecs assigns, and each is rendered as a
    /// hex string in the mini tag.
    /// </summary>
    public const byte KeyFunctionTek = 0x0C;
    public const byte KeyFunctionEcuKek = 0x11;

    /// <summary>
    /// One spec produces both the template name and every spec-derived field value; the byte
    /// members are rendered later in the "0x" plus two-uppercase-hex-digit form.
    /// </summary>
    public sealed record TrTagTemplateSpec(
        string Equipment,
        string KeyFunctionName,
        byte KeyFunction,
        byte Classification,
        byte Compartment,
        byte CeaAffiliation,
        byte WaveformAffiliation,
        byte CryptoPeriod,
        byte ControlMethod,
        byte UpdateMethod,
        byte UpdateRule);

    /// <summary>
    /// Returns six specs: three equipment names, each with a TEK and an ECU KEK entry. The two
    /// entries share every byte except KeyFunction.
    /// </summary>
    public static List<TrTagTemplateSpec> BuildSpecs()
    {
        var specs = new List<TrTagTemplateSpec>();

        foreach (var equipment in new[] { "ARC-210M", "AN/PRC-162", "KOV-74A" })
        {
            specs.Add(new TrTagTemplateSpec(
                equipment,
                "TEK",
                KeyFunctionTek,
                0x0A,
                0xFF,
                0xA2,
                0x00,
                0x03,
                0x02,
                0x04,
                0x00));

            specs.Add(new TrTagTemplateSpec(
                equipment,
                "ECU KEK",
                KeyFunctionEcuKek,
                0x0A,
                0xFF,
                0xA2,
                0x00,
                0x03,
                0x02,
                0x04,
                0x00));
        }

        return specs;
    }

    public static string TemplateName(TrTagTemplateSpec spec)
    {
        // For example, equipment E with key function name "ECU KEK" gives "E TR ECU KEK", which
        // SeedMissingTemplates uses as the unique key.
        return $"{spec.Equipment} TR {spec.KeyFunctionName}";
    }

    /// <summary>
    /// Returns null for equipment outside EcuCatalog.TrTagEquipment. Otherwise "KEK", compared
    /// ignoring case, maps to the ECU KEK template, and any other location key type maps to TEK.
    /// </summary>
    public static string? DefaultTemplateName(string equipmentType, string locationKeyType)
    {
        if (!EcuCatalog.TrTagEquipment.Contains(equipmentType))
            return null;

        // locationKeyType must not be null here, because Equals is called on it directly.
        if (locationKeyType.Equals("KEK", StringComparison.OrdinalIgnoreCase))
        {
            // First throws if TrTagEquipment contains a name that has no spec in BuildSpecs.
            var matchingSpec = BuildSpecs().First(spec => spec.Equipment.Equals(equipmentType, StringComparison.OrdinalIgnoreCase)
                                                        && spec.KeyFunctionName == "ECU KEK");
            return TemplateName(matchingSpec);
        }

        var tekSpec = BuildSpecs().First(spec => spec.Equipment.Equals(equipmentType, StringComparison.OrdinalIgnoreCase)
                                                 && spec.KeyFunctionName == "TEK");
        return TemplateName(tekSpec);
    }

    /// <summary>
    /// Builds eleven control tag fields. Key Function and Mini Tag CRC are fixed, while the rest
    /// are editable starting values; for example, KeyFunctionTek renders as "0x0C".
    /// </summary>
    public static List<MIDSJTRSTemplateField> BuildMiniTagFields(TrTagTemplateSpec spec)
    {
        return new List<MIDSJTRSTemplateField>
        {
            new() { FieldName = "Internal TR Key ID", Value = "0x00000000", IsEditable = true, IsHardcoded = false, MaxLength = 8 },
            new() { FieldName = "Key Function", Value = $"0x{spec.KeyFunction:X2}", IsEditable = false, IsHardcoded = true, MaxLength = 4 },
            new() { FieldName = "Classification", Value = $"0x{spec.Classification:X2}", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
            new() { FieldName = "Compartment", Value = $"0x{spec.Compartment:X2}", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
            new() { FieldName = "CEA Affiliation", Value = $"0x{spec.CeaAffiliation:X2}", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
            new() { FieldName = "Waveform Affiliation", Value = $"0x{spec.WaveformAffiliation:X2}", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
            new() { FieldName = "Key Slot Reference ID", Value = PlaceholderKeySlotReferenceId, IsEditable = true, IsHardcoded = false, MaxLength = 8 },
            new() { FieldName = "Update Method", Value = $"0x{spec.UpdateMethod:X2}", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
            new() { FieldName = "Update Rule", Value = $"0x{spec.UpdateRule:X2}", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
            new() { FieldName = "Update Count", Value = "0", IsEditable = true, IsHardcoded = false, MaxLength = 3 },
            new() { FieldName = "Mini Tag CRC", Value = PlaceholderMiniTagCrc, IsEditable = false, IsHardcoded = true, MaxLength = 8 }
        };
    }

    /// <summary>
    /// Builds thirteen extension fields. Several placeholders are inline literals rather than
    /// constants. Start Time is neither editable nor hardcoded, which sets it apart from every
    /// other field in this list.
    /// </summary>
    public static List<MIDSJTRSTemplateField> BuildExtensionFields(TrTagTemplateSpec spec)
    {
        return new List<MIDSJTRSTemplateField>
        {
            new() { FieldName = "Internal TR Key ID", Value = "0x00000000", IsEditable = false, IsHardcoded = true, MaxLength = 8 },
            new() { FieldName = "Source Tag Data Format", Value = "3", IsEditable = false, IsHardcoded = true, MaxLength = 20 },
            new() { FieldName = "Waveform Instance ID", Value = PlaceholderWaveformInstanceId, IsEditable = true, IsHardcoded = false, MaxLength = 16 },
            new() { FieldName = "ECU KEK ID", Value = "<<ECU KEK ID>>", IsEditable = true, IsHardcoded = false, MaxLength = 8 },
            new() { FieldName = "Short Title", Value = "<<Short Title>>", IsEditable = true, IsHardcoded = false, MaxLength = 24 },
            new() { FieldName = "Edition", Value = "<<Edition>>", IsEditable = true, IsHardcoded = false, MaxLength = 6 },
            new() { FieldName = "Register", Value = "<<Register>>", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
            new() { FieldName = "Segment Number", Value = "<<Segment Number>>", IsEditable = true, IsHardcoded = false, MaxLength = 3 },
            new() { FieldName = "TagDS-100-1 Text Field", Value = "<<TagDS-100-1 Text Field>>", IsEditable = true, IsHardcoded = false, MaxLength = 16 },
            new() { FieldName = "Start Time", Value = "<<Effective Date Of Key>>", IsEditable = false, IsHardcoded = false, MaxLength = 50 },
            new() { FieldName = "Crypto Period", Value = $"0x{spec.CryptoPeriod:X2}", IsEditable = true, IsHardcoded = false, MaxLength = 20 },
            new() { FieldName = "Control Method", Value = $"0x{spec.ControlMethod:X2}", IsEditable = true, IsHardcoded = false, MaxLength = 30 },
            new() { FieldName = "Overall Tag CRC", Value = PlaceholderOverallTagCrc, IsEditable = false, IsHardcoded = true, MaxLength = 8 }
        };
    }

    /// <summary>
    /// Field lists are serialized to JSON, and the last-used values start as an empty JSON object,
    /// "{}".
    /// </summary>
    public static MIDSJTRSTagTemplate CreateTemplate(TrTagTemplateSpec spec)
    {
        return new MIDSJTRSTagTemplate
        {
            TemplateName = TemplateName(spec),
            Description = $"Default TR Key Tag Template for {spec.Equipment} {spec.KeyFunctionName} locations",
            TemplateKind = "TR",
            ControlTagFieldsJson = JsonSerializer.Serialize(BuildMiniTagFields(spec)),
            ExtensionTagFieldsJson = JsonSerializer.Serialize(BuildExtensionFields(spec)),
            LastUsedValuesJson = JsonSerializer.Serialize(new Dictionary<string, string>()),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };
    }

    public static int SeedMissingTemplates(KeyContext context)
    {
        // ToDictionary would throw on a duplicate name. The names stay unique because each
        // equipment and key function pair occurs once.
        var templates = BuildSpecs().ToDictionary(spec => TemplateName(spec), spec => spec);
        // The name comparison is ordinal and case-sensitive, so a stored name that differs only in
        // case does not count as present.
        var existing = new HashSet<string>(context.MIDSJTRSTagTemplates.Select(t => t.TemplateName));
        var added = 0;

        foreach (var (name, spec) in templates)
        {
            if (!existing.Contains(name))
            {
                context.MIDSJTRSTagTemplates.Add(CreateTemplate(spec));
                added++;
            }
        }

        // SaveChanges runs only when something was added. A repeat call after a successful save
        // finds all six names and returns 0 without writing.
        if (added > 0)
        {
            context.SaveChanges();
        }

        return added;
    }
}
