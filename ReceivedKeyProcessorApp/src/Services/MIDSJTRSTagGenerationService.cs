using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Turns a stored tag template into the tag of one key: the template's fields are resolved for a
/// short title, edition, segment and WII (PlaceholderResolutionService), then built into a 103-byte
/// MIDS JTRS tag (MIDS_JTRS_TagDecoder) or a 104-byte TR tag (TrTagEncoder). MIDS and TR templates
/// share the template table and its field lists.
/// </summary>
public class MIDSJTRSTagGenerationService
{
    private readonly MIDSJTRSTagTemplateService _templateService;
    private readonly PlaceholderResolutionService _placeholderService;
    private readonly MIDS_JTRS_TagDecoder _tagDecoder;
    private readonly TrTagEncoder _trTagEncoder = new();

    public MIDSJTRSTagGenerationService(MIDSJTRSTagTemplateService templateService, PlaceholderResolutionService placeholderService, MIDS_JTRS_TagDecoder tagDecoder)
    {
        _templateService = templateService;
        _placeholderService = placeholderService;
        _tagDecoder = tagDecoder;
    }

    /// <summary>The MIDS template's control and extension fields resolved for the key.</summary>
    public Task<(List<MIDSJTRSTemplateField> ControlFields, List<MIDSJTRSTemplateField> ExtensionFields, string Error)> ResolveTemplateFieldsAsync(
        int templateId, ShortTitle? shortTitle, Edition? edition, Segment? segment, string? wii)
        => ResolveAsync(templateId, Context(shortTitle, edition, segment, wii, null));

    /// <summary>The TR template's mini tag and extension fields resolved for the key; the key slot
    /// reference is the ECU location number.</summary>
    public Task<(List<MIDSJTRSTemplateField> ControlFields, List<MIDSJTRSTemplateField> ExtensionFields, string Error)> ResolveTRTemplateFieldsAsync(
        int templateId, ShortTitle? shortTitle, Edition? edition, Segment? segment, string? wii, uint locationNumber)
        => ResolveAsync(templateId, Context(shortTitle, edition, segment, wii, locationNumber.ToString()));

    /// <summary>
    /// The 103-byte MIDS JTRS tag of the key, or null and the reason. A classification given here
    /// replaces the template's.
    /// </summary>
    public async Task<(byte[]? Tag, string Error)> GenerateMIDSJTRSTagAsync(
        int templateId, ShortTitle? shortTitle, Edition? edition, Segment? segment, string? wii, int? classification = null)
    {
        var (control, extension, error) = await ResolveTemplateFieldsAsync(templateId, shortTitle, edition, segment, wii);
        if (error.Length > 0)
            return (null, error);
        try
        {
            var tag = BuildTagFromFields(control, extension, edition!, segment);
            if (classification != null)
                tag.ControlTag.Classification = classification.Value;
            return (_tagDecoder.Encode(tag), string.Empty);
        }
        catch (Exception ex)
        {
            return (null, ex.Message);
        }
    }

    /// <summary>The 104-byte TR tag of the key, or null and the reason.</summary>
    public async Task<(byte[]? Tag, string Error)> GenerateTRTagAsync(
        int templateId, ShortTitle? shortTitle, Edition? edition, Segment? segment, string? wii, uint locationNumber)
    {
        var (mini, extension, error) = await ResolveTRTemplateFieldsAsync(templateId, shortTitle, edition, segment, wii, locationNumber);
        if (error.Length > 0)
            return (null, error);
        try
        {
            var fields = mini.Concat(extension).ToList();
            string Text(string name) => fields.LastOrDefault(f => f.FieldName == name)?.Value ?? string.Empty;
            uint Number(string name) => ParseNumber(Text(name), 0);
            var tag = new TRModel
            {
                InternalTRKeyId = Number("Internal TR Key ID"),
                KeyFunction = (int)Number("Key Function"),
                Classification = (int)Number("Classification"),
                Compartment = (int)Number("Compartment"),
                CEAAffiliation = (int)Number("CEA Affiliation"),
                WaveformAffiliation = (int)Number("Waveform Affiliation"),
                KeySlotReferenceId = Number("Key Slot Reference ID"),
                UpdateMethod = (int)Number("Update Method"),
                UpdateRule = (int)Number("Update Rule"),
                UpdateCount = (int)Number("Update Count"),
                SourceTagDataFormat = (int)Number("Source Tag Data Format"),
                WaveformInstanceId = Text("Waveform Instance ID"),
                EcuKekId = Number("ECU KEK ID"),
                ShortTitle = Text("Short Title"),
                Edition = Text("Edition"),
                Register = Number("Register"),
                SegmentNumber = (int)Number("Segment Number"),
                TextField = segment?.TextID ?? Text("TagDS-100-1 Text Field"),
                KeyEffectivityStartTime = StartTime(Text("Start Time")),
                CryptoPeriod = (int)Number("Crypto Period"),
                ControlMethod = (int)Number("Control Method"),
            };
            return (_trTagEncoder.Encode(tag), string.Empty);
        }
        catch (Exception ex)
        {
            return (null, ex.Message);
        }
    }

    /// <summary>
    /// An effective date as the tags' Start Time: seconds since 2000-01-01, or 0xFFFFFFFF
    /// (immediate) when there is no date.
    /// </summary>
    public static uint ConvertEffectiveDatePublic(string effectiveDate)
    {
        var date = FDUExportService.ParseSegmentDate(effectiveDate);
        var y2k = new DateTime(2000, 1, 1);
        return date == null || date < y2k ? 0xFFFFFFFF : (uint)(date.Value - y2k).TotalSeconds;
    }

    /// <summary>
    /// A Start Time field: a resolved &lt;&lt;Effective Date Of Key&gt;&gt; holds a date, which
    /// becomes its seconds since 2000; anything else is read as hex.
    /// </summary>
    private static uint StartTime(string? value)
        => FDUExportService.ParseSegmentDate(value) != null ? ConvertEffectiveDatePublic(value!) : ParseHexValue(value, 0);

    private async Task<(List<MIDSJTRSTemplateField> ControlFields, List<MIDSJTRSTemplateField> ExtensionFields, string Error)> ResolveAsync(
        int templateId, PlaceholderResolutionService.ResolutionContext context)
    {
        var template = await _templateService.GetTemplateByIdAsync(templateId);
        if (template == null)
            return (new(), new(), $"Template {templateId} was not found.");
        var control = _templateService.GetControlTagFieldsFromJson(template.ControlTagFieldsJson);
        var extension = _templateService.GetExtensionTagFieldsFromJson(template.ExtensionTagFieldsJson);
        return (_placeholderService.ResolvePlaceholders(control, context), _placeholderService.ResolvePlaceholders(extension, context), string.Empty);
    }

    /// <summary>The key's values for the placeholders; the segment's own effective date comes before
    /// the edition's.</summary>
    private static PlaceholderResolutionService.ResolutionContext Context(ShortTitle? shortTitle, Edition? edition, Segment? segment, string? wii, string? keySlot) => new()
    {
        ShortTitle = shortTitle?.NationalShortTitle,
        Edition = edition?.EditionName,
        Register = edition?.Register,
        EffectiveDateOfKey = string.IsNullOrEmpty(segment?.SegmentEffectiveDate) ? edition?.EffectiveDate : segment.SegmentEffectiveDate,
        SegmentNumber = segment?.Number,
        TagDS1001TextField = segment?.TextID,
        WaveformInstanceId = wii,
        KeySlotReferenceId = keySlot,
    };

    /// <summary>
    /// Fields are matched by exact name; unknown names are ignored, and a repeated name lets the
    /// last one win. Missing fields leave the constructor defaults in place.
    /// </summary>
    public static MIDS_JTRS_Tag BuildTagFromFields(List<MIDSJTRSTemplateField> controlFields, List<MIDSJTRSTemplateField> extensionFields, Edition edition, Segment? segment)
    {
        var tag = new MIDS_JTRS_Tag
        {
            ControlTag = new MIDS_ControlTag(),
            ExtensionTag = new MIDS_ExtensionTag()
        };

        foreach (var field in controlFields)
        {
            switch (field.FieldName)
            {
                case "Internal JTRS Key ID":
                    tag.ControlTag.InternalJTRSKeyID = ParseHexValue(field.Value, 0);
                    break;
                case "Spare #1":
                    tag.ControlTag.Spare1 = (int)ParseHexValue(field.Value, 0);
                    break;
                case "Key Function":
                    tag.ControlTag.KeyFunction = (int)ParseHexValue(field.Value, 0x0C);
                    break;
                case "Spare #2":
                    tag.ControlTag.Spare2 = (int)ParseHexValue(field.Value, 0);
                    break;
                case "Classification":
                    tag.ControlTag.Classification = (int)ParseHexValue(field.Value, 0x0A);
                    break;
                case "Compartment":
                    tag.ControlTag.Compartment = (int)ParseHexValue(field.Value, 0xFF);
                    break;
                case "CEA Affiliation":
                    tag.ControlTag.CEAAffiliation = (int)ParseHexValue(field.Value, 0xA2);
                    break;
                case "Waveform Affiliation":
                    tag.ControlTag.WaveformAffiliation = (int)ParseHexValue(field.Value, 0x0F);
                    break;
                case "Waveform Instance ID":
                    // Text fields fall back to fixed defaults only when null; an empty string is
                    // kept as is.
                    tag.ControlTag.WaveformInstanceID = field.Value ?? "0000000000000000";
                    break;
                case "Key Slot Reference ID":
                    tag.ControlTag.KeySlotReferenceID = field.Value ?? "STB1";
                    break;
                case "Start Time":
                    tag.ControlTag.KeyEffectivity.StartTime = StartTime(field.Value);
                    break;
                case "Crypto Period":
                    tag.ControlTag.KeyEffectivity.CryptoPeriod = (int)ParseHexValue(field.Value, 0);
                    break;
                case "Control Method":
                    tag.ControlTag.KeyEffectivity.ControlMethod = (int)ParseHexValue(field.Value, 0);
                    break;
                case "Update Method":
                    tag.ControlTag.UpdateMethod = (int)ParseHexValue(field.Value, 0);
                    break;
                case "Update Rule":
                    tag.ControlTag.UpdateRule = (int)ParseHexValue(field.Value, 0);
                    break;
                case "Update Count":
                    tag.ControlTag.UpdateCount = (int)ParseHexValue(field.Value, 0);
                    break;
                case "Control Tag CRC":
                    tag.ControlTag.ControlTagCRC = (ushort)ParseHexValue(field.Value, 0);
                    break;
            }
        }

        foreach (var field in extensionFields)
        {
            switch (field.FieldName)
            {
                case "Internal JTRS Key ID":
                    tag.ExtensionTag.InternalJTRSKeyID = ParseHexValue(field.Value, 0);
                    break;
                case "Spare":
                    tag.ExtensionTag.Spare = (int)ParseHexValue(field.Value, 0);
                    break;
                case "Source Tag Data Format Type":
                    tag.ExtensionTag.SourceTagDataFormatType = (int)ParseHexValue(field.Value, 0x01);
                    break;
                case "ECU KEK ID":
                    tag.ExtensionTag.ECUKEKID = ParseHexValue(field.Value, 0);
                    break;
                case "Short Title":
                    tag.ExtensionTag.ShortTitle = field.Value ?? string.Empty;
                    break;
                case "Edition":
                    tag.ExtensionTag.Edition = field.Value ?? string.Empty;
                    break;
                case "Register":
                    // <<Register>> and <<Segment Number>> resolve to decimal numbers.
                    tag.ExtensionTag.Register = (int)ParseNumber(field.Value, 0);
                    break;
                case "Spare #2":
                    tag.ExtensionTag.Spare3 = (int)ParseHexValue(field.Value, 0);
                    break;
                case "Segment Number":
                    tag.ExtensionTag.SegmentNumber = (int)ParseNumber(field.Value, 0);
                    break;
                case "TagDS-100-1 Text Field":
                    // The segment's TextID takes precedence over the resolved template value
                    // whenever a segment is supplied.
                    tag.ExtensionTag.TagDS1001TextField = segment?.TextID ?? field.Value ?? string.Empty;
                    break;
                case "Overall Tag CRC":
                    tag.ExtensionTag.OverallTagCRC = ParseHexValue(field.Value, 0);
                    break;
            }
        }

        // The extension tag always carries the control tag's key ID, whatever the template's
        // extension fields held, so the two halves of one tag cannot disagree.
        tag.ExtensionTag.InternalJTRSKeyID = tag.ControlTag.InternalJTRSKeyID;
        return tag;
    }

    /// <summary>
    /// Accepts hex with or without a "0x" prefix in either case, e.g. "0x0C" and "0C" both give 12.
    /// Null, empty or unparsable text returns the given default, and values above uint.MaxValue
    /// fail parsing and also fall back.
    /// </summary>
    public static uint ParseHexValue(string? value, uint defaultValue)
    {
        if (string.IsNullOrEmpty(value))
            return defaultValue;
        
        var hexString = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? value.Substring(2) : value;
        
        if (uint.TryParse(hexString, System.Globalization.NumberStyles.HexNumber, null, out var result))
            return result;
        
        return defaultValue;
    }

    /// <summary>A number written "0x..." in hex and otherwise in decimal; the default when it is none.</summary>
    public static uint ParseNumber(string? value, uint defaultValue)
    {
        if (value != null && value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            return ParseHexValue(value, defaultValue);
        return uint.TryParse(value, out var number) ? number : defaultValue;
    }
}
