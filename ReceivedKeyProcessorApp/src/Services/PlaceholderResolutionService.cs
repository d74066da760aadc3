using System;
using System.Collections.Generic;
using System.Linq;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Service for resolving control tag template placeholders to their calculated values.
    /// </summary>
    public class PlaceholderResolutionService
    {
        private readonly MIDS_JTRS_TagDecoder _tagDecoder;
        
        public PlaceholderResolutionService(MIDS_JTRS_TagDecoder tagDecoder)
        {
            _tagDecoder = tagDecoder;
        }
        
        /// <summary>
        /// Resolves a placeholder value to its calculated/derived value.
        /// </summary>
        /// <param name="value">The placeholder value (e.g., "<<Effective Date Of Key>>")</param>
        /// <param name="context">Context containing calculated values from related tags</param>
        /// <returns>The resolved value, or empty string if not resolvable</returns>
        public string ResolvePlaceholder(string value, ResolutionContext context)
        {
            // Null and empty input both give an empty string, never null.
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            
            // Handle [last used] - should be resolved by the caller before calling this method
            if (value.Equals("[last used]", StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            
            // Handle calculated placeholders
            if (value.Equals("<<Effective Date Of Key>>", StringComparison.OrdinalIgnoreCase))
            {
                // Each recognized placeholder falls back to its own literal text when the context
                // value is null. Callers can then run IsPlaceholder on the result to find fields
                // that are still unresolved.
                return context.EffectiveDateOfKey ?? "<<Effective Date Of Key>>";
            }
            
            if (value.Equals("<<Edition>>", StringComparison.OrdinalIgnoreCase))
            {
                return context.Edition ?? "<<Edition>>";
            }
            
            if (value.Equals("<<Register>>", StringComparison.OrdinalIgnoreCase))
            {
                // Register is a nullable long, so a missing value becomes the placeholder text and
                // not an empty string.
                return context.Register?.ToString() ?? "<<Register>>";
            }
            
            if (value.Equals("<<Segment Number>>", StringComparison.OrdinalIgnoreCase))
            {
                return context.SegmentNumber?.ToString() ?? "<<Segment Number>>";
            }
            
            if (value.Equals("<<Short Title>>", StringComparison.OrdinalIgnoreCase))
            {
                return context.ShortTitle ?? "<<Short Title>>";
            }
            
            // Nothing in this service sets TagDS1001TextField. It resolves only when the caller
            // sets it on the context.
            if (value.Equals("<<TagDS-100-1 Text Field>>", StringComparison.OrdinalIgnoreCase))
            {
                return context.TagDS1001TextField ?? "<<TagDS-100-1 Text Field>>";
            }
            
            if (value.Equals("<<ECU KEK ID>>", StringComparison.OrdinalIgnoreCase))
            {
                // Calculate ECU KEK ID from ShortTitle, Edition and SegmentNumber
                if (!string.IsNullOrEmpty(context.ShortTitle) && !string.IsNullOrEmpty(context.Edition) && context.SegmentNumber.HasValue)
            {                    
                // Computed only when short title, edition and segment number are all present. A
                // computed value always wins over a stored context.ECUKEKID, which is used only as
                // the fallback.
                uint ecuKekId = MIDS_JTRS_TagDecoder.CalculateECUKEKID(
                    context.ShortTitle, context.Edition, context.SegmentNumber.Value);
                    // Formats as "0x" plus eight uppercase hex digits, zero-padded. For example,
                    // 0x1A2B becomes "0x00001A2B".
                    return $"0x{ecuKekId:X8}";
                }
                // When the inputs for the calculation are incomplete and no stored ID exists, the
                // placeholder text comes back unchanged, so the field stays visibly unresolved.
                return context.ECUKEKID ?? "<<ECU KEK ID>>";
            }
            
            if (value.Equals("<<Waveform Instance ID>>", StringComparison.OrdinalIgnoreCase))
            {
                return context.WaveformInstanceId ?? "<<Waveform Instance ID>>";
            }
            
            if (value.Equals("<<Key Slot Reference ID>>", StringComparison.OrdinalIgnoreCase))
            {
                return context.KeySlotReferenceId ?? "<<Key Slot Reference ID>>";
            }
            
            // Both CRC placeholders are always returned unchanged. A CRC depends on the final tag
            // bytes, so it cannot be filled in at this stage.
            if (value.Equals("<<Control Tag CRC>>", StringComparison.OrdinalIgnoreCase))
            {
                // Not calculated here
                return "<<Control Tag CRC>>";
            }
            
            if (value.Equals("<<Overall Tag CRC>>", StringComparison.OrdinalIgnoreCase))
            {
                // Not calculated here
                return "<<Overall Tag CRC>>";
            }
            
            // Return the value as-is if it's not a recognized placeholder
            return value;
        }
        
        /// <summary>
        /// Resolves all placeholders in a list of template fields.
        /// </summary>
        public List<MIDSJTRSTemplateField> ResolvePlaceholders(List<MIDSJTRSTemplateField> fields, ResolutionContext context)
        {
            // Builds new field objects, so the input list and its items are never changed.
            // SpecialValues is assigned by reference, so the copies share it with the originals.
            var resolvedFields = new List<MIDSJTRSTemplateField>();
            
            foreach (var field in fields)
            {
                // A field added to MIDSJTRSTemplateField is dropped from the resolved copy unless
                // it is also listed here.
                var resolvedField = new MIDSJTRSTemplateField
                {
                    FieldName = field.FieldName,
                    Value = ResolvePlaceholder(field.Value, context),
                    IsEditable = field.IsEditable,
                    IsHardcoded = field.IsHardcoded,
                    Placeholder = field.Placeholder,
                    MaxLength = field.MaxLength,
                    SpecialValues = field.SpecialValues
                };
                resolvedFields.Add(resolvedField);
            }
            
            return resolvedFields;
        }
        
        /// <summary>
        /// Creates a resolution context from a DS-100-1 tag.
        /// </summary>
        public ResolutionContext CreateContextFromDS1001Tag(DS100_1_Tag ds1001Tag)
        {
            // A null tag gives an empty context, never null. Every placeholder then resolves to
            // its own text.
            var context = new ResolutionContext();
            
            // Each CreateContextFrom method fills only the fields its source provides. The caller
            // has to merge contexts to get values such as both Edition and SegmentNumber, which
            // the ECU KEK ID calculation needs.
            if (ds1001Tag != null)
            {
                context.ShortTitle = ds1001Tag.ShortTitle;
                context.Edition = ds1001Tag.Edition;
                context.Register = ds1001Tag.RegisterNumber;
                context.SegmentNumber = ds1001Tag.SegmentNumber;
            }
            
            return context;
        }
        
        /// <summary>
        /// Creates a resolution context from an Edition.
        /// </summary>
        public ResolutionContext CreateContextFromEdition(Edition edition)
        {
            var context = new ResolutionContext();
            
            if (edition != null)
            {
                context.Edition = edition.EditionName;
                context.EffectiveDateOfKey = edition.EffectiveDate;
                context.Register = edition.Register;
            }
            
            return context;
        }
        
        /// <summary>
        /// Creates a resolution context from a Segment.
        /// </summary>
        public ResolutionContext CreateContextFromSegment(Segment segment)
        {
            var context = new ResolutionContext();
            
            if (segment != null)
            {
                context.SegmentNumber = segment.Number;
            }
            
            return context;
        }
        
        /// <summary>
        /// Creates a resolution context from a ShortTitle.
        /// </summary>
        public ResolutionContext CreateContextFromShortTitle(ShortTitle shortTitle)
        {
            var context = new ResolutionContext();
            
            if (shortTitle != null)
            {
                context.ShortTitle = shortTitle.NationalShortTitle;
            }
            
            return context;
        }
        
        /// <summary>
        /// Checks if a value is a placeholder that needs resolution.
        /// </summary>
        public bool IsPlaceholder(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            
            // Structural check only: any "<<...>>" text counts, including names that
            // ResolvePlaceholder does not recognize. Matching of "<<" and ">>" is case-sensitive,
            // while "[last used]" is matched ignoring case.
            return (value.StartsWith("<<") && value.EndsWith(">>")) ||
                   value.Equals("[last used]", StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Gets a user-friendly display name for a placeholder.
        /// </summary>
        public string GetPlaceholderDisplayName(string value)
        {
            // The switch matches exact strings with case, unlike ResolvePlaceholder, which ignores
            // case. A differently cased placeholder therefore comes back unchanged.
            return value switch
            {
                "<<Effective Date Of Key>>" => "Effective Date Of Key",
                "<<Edition>>" => "Edition",
                "<<Register>>" => "Register",
                "<<Segment Number>>" => "Segment Number",
                "<<Short Title>>" => "Short Title",
                "<<TagDS-100-1 Text Field>>" => "DS-100-1 Text Field",
                "<<ECU KEK ID>>" => "ECU KEK ID",
                "<<Waveform Instance ID>>" => "Waveform Instance ID",
                "<<Key Slot Reference ID>>" => "Key Slot Reference ID",
                "<<Control Tag CRC>>" => "Control Tag CRC",
                "<<Overall Tag CRC>>" => "Overall Tag CRC",
                "[last used]" => "Last Used Value",
                _ => value
            };
        }
        
        /// <summary>
        /// Context for resolving placeholders with values from related tags.
        /// </summary>
        public class ResolutionContext
        {
            public string? EffectiveDateOfKey { get; set; }
            public string? Edition { get; set; }
            public long? Register { get; set; }
            public int? SegmentNumber { get; set; }
            public string? ShortTitle { get; set; }
            public string? TagDS1001TextField { get; set; }
            public string? ECUKEKID { get; set; }
            public string? WaveformInstanceId { get; set; }
            public string? KeySlotReferenceId { get; set; }
            
            // For [last used] placeholders
            public Dictionary<string, string> LastUsedValues { get; set; } = new Dictionary<string, string>();
        }
    }
}
