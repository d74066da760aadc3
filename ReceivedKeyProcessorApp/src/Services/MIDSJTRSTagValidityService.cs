/*
 * Checks a received MIDS/JTRS key tag against the rules for one radio type and returns a status of
 * Valid, Invalid or Unknown, with a reason. ValidateForRadio picks one of three rule sets from the
 * control tag's key-function byte. Each rule set runs its checks in a fixed order and returns at
 * the first one that fails, so the reason names only the first problem found. The rule sets share
 * helpers that decode the start time, split the extension tag's short title into segments and test
 * characters. No state is kept between calls, and each call builds a fresh result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calls and tags.
    /// </summary>
    public class MIDSJTRSTagValidityService
    {
        /// <summary>
        /// The local result is used only by the default branch, because each known key-function
        /// byte hands the whole decision to its own routine. An unrecognised byte such as 0x05
        /// gives Unknown, not Invalid, with the reason "Unknown Key Function (0x05)".
        /// </summary>
        public RadioValidityResult ValidateForRadio(MIDS_JTRS_Tag tag, RadioType radioType)
        {
            var result = new RadioValidityResult { Status = RadioValidityStatus.Valid };

            switch (tag.ControlTag.KeyFunction)
            {
                case 0x0C: return ValidateTEK(tag, radioType);
                case 0x11: return ValidateECUKEK(tag, radioType);
                case 0x23: return ValidateUnknown(tag, radioType);
                default:
                    result.Status = RadioValidityStatus.Unknown;
                    result.Reason = $"Unknown Key Function (0x{tag.ControlTag.KeyFunction:X2})";
                    return result;
            }
        }

        /// <summary>
        /// The fixed-field checks run first and can only give Invalid. The short-title pattern and
        /// the classification checks come after them and can give Unknown. So a tag that breaks
        /// both kinds of rule is reported as Invalid.
        /// </summary>
        private RadioValidityResult ValidateTEK(MIDS_JTRS_Tag tag, RadioType radioType)
        {
            var result = new RadioValidityResult { Status = RadioValidityStatus.Valid };

            if (tag.ControlTag.InternalJTRSKeyID != 0x00000000)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Internal JTRS Key ID must be 0x00000000, found 0x{tag.ControlTag.InternalJTRSKeyID:X8}";
                return result;
            }

            if (tag.ControlTag.Compartment != 0xFF)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Compartment must be 0xFF, found 0x{tag.ControlTag.Compartment:X2}";
                return result;
            }

            // A null ID also fails this check, and the reason then reports its length as 0.
            if (string.IsNullOrEmpty(tag.ControlTag.WaveformInstanceID) || tag.ControlTag.WaveformInstanceID.Length != 9)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Waveform Instance ID must be exactly 9 characters, found {tag.ControlTag.WaveformInstanceID?.Length ?? 0}";
                return result;
            }

            if (!IsValidStartTime(tag.ControlTag.KeyEffectivity.StartTime))
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Start Time is invalid (0x{tag.ControlTag.KeyEffectivity.StartTime:X8})";
                return result;
            }

            if (tag.ControlTag.CEAAffiliation != 0xA2)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"CEA Affiliation must be 0xA2 (Link16CM), found 0x{tag.ControlTag.CEAAffiliation:X2}";
                return result;
            }

            // This block applies only when the short title splits into exactly three segments and
            // the middle one starts with "BL". Any other title skips it and goes on to the
            // classification checks.
            var segments = ParseShortTitleSegments(tag.ExtensionTag.ShortTitle);
            if (segments.Count == 3)
            {
                var middleSegment = segments[1];
                if (middleSegment.Length >= 2 && middleSegment.StartsWith("BL"))
                {
                    var blValue = middleSegment.Substring(2);
                    // The block needs exactly six uppercase letters or digits after "BL". With
                    // "BL12345" (five characters) or "BL01234a", the whole block is skipped.
                    if (blValue.Length == 6 && Is6BitASCII(blValue))
                    {
                        // Index 2 is the third character after "BL". For "ABC BL012345 XYZ" it is
                        // '2', which leaves the status Valid and goes on. For "BL013345" it is
                        // '3', which returns Unknown. If that character is a letter, neither
                        // branch matches and the checks go on.
                        char thirdDigit = blValue[2];
                        if (thirdDigit == '2')
                        {
                            result.Status = RadioValidityStatus.Valid;
                        }
                        else if (thirdDigit == '0' || thirdDigit == '1' || (thirdDigit >= '3' && thirdDigit <= '9'))
                        {
                            result.Status = RadioValidityStatus.Unknown;
                            result.Reason = $"TEK with BL pattern and 3rd integer {thirdDigit} - Unknown validity";
                            return result;
                        }
                    }
                }
            }

            // For KOR89, classifications 0x03, 0x0A and 0x0C pass and any other gives Unknown. For
            // KOR2526, 0x03 is Invalid, 0x0A and 0x0C pass, and any other gives Unknown. Any other
            // radio type has no classification rule here.
            if (radioType == RadioType.KOR89)
            {
                if (tag.ControlTag.Classification != 0x03 && tag.ControlTag.Classification != 0x0A && tag.ControlTag.Classification != 0x0C)
                {
                    result.Status = RadioValidityStatus.Unknown;
                    result.Reason = $"Classification 0x{tag.ControlTag.Classification:X2} - Unknown validity for KOR-8/9/9X";
                    return result;
                }
            }
            else if (radioType == RadioType.KOR2526)
            {
                if (tag.ControlTag.Classification == 0x03)
                {
                    result.Status = RadioValidityStatus.Invalid;
                    result.Reason = "Unclassified (0x03) is invalid for KOR-25/26A";
                    return result;
                }

                if (tag.ControlTag.Classification != 0x0A && tag.ControlTag.Classification != 0x0C)
                {
                    result.Status = RadioValidityStatus.Unknown;
                    result.Reason = $"Classification 0x{tag.ControlTag.Classification:X2} - Unknown validity for KOR-25/26A";
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// The short title has to be parsed first, because its middle segment decides the key kind.
        /// The rules that depend on the kind run before the shared field checks, so a kind mismatch
        /// is reported ahead of field errors.
        /// </summary>
        private RadioValidityResult ValidateECUKEK(MIDS_JTRS_Tag tag, RadioType radioType)
        {
            var result = new RadioValidityResult { Status = RadioValidityStatus.Valid };

            var segments = ParseShortTitleSegments(tag.ExtensionTag.ShortTitle);
            // With fewer or more than three segments, for example "ABC SP0212" (two), the result
            // is Unknown rather than Invalid.
            if (segments.Count != 3)
            {
                result.Status = RadioValidityStatus.Unknown;
                result.Reason = $"Short Title must have exactly 3 segments, found {segments.Count}";
                return result;
            }

            var keyTypeSegment = segments[1];
            if (string.IsNullOrEmpty(keyTypeSegment) || keyTypeSegment.Length < 2)
            {
                result.Status = RadioValidityStatus.Unknown;
                result.Reason = "2nd segment of Short Title is too short";
                return result;
            }

            var keyTypePrefix = keyTypeSegment.Substring(0, 2);
            // Only the first two characters are compared, and case matters. "SP0212" is in the
            // first group, "jm0001" is in neither, and any prefix outside both groups returns
            // Unknown just below.
            bool isWKEK = keyTypePrefix == "SP" || keyTypePrefix == "SV" || keyTypePrefix == "LR";
            bool isWBKEK = keyTypePrefix == "JM" || keyTypePrefix == "SC" || keyTypePrefix == "SD" || keyTypePrefix == "JS";

            if (!isWKEK && !isWBKEK)
            {
                result.Status = RadioValidityStatus.Unknown;
                result.Reason = $"Unknown key type prefix '{keyTypePrefix}' in Short Title";
                return result;
            }

            if (isWKEK)
            {
                if (radioType == RadioType.KOR89)
                {
                    result.Status = RadioValidityStatus.Invalid;
                    result.Reason = "WKEK is invalid for KOR-8/9/9X";
                    return result;
                }

                // The digit check runs only when the segment has at least four characters. A
                // segment like "SP1" passes through with no CEA check for this group.
                if (keyTypeSegment.Length >= 4)
                {
                    // The character read is at index 3, the second one after the two-letter
                    // prefix. For "SP0212" that is '2', so CEA must be 0xE4. For "SP0112" it is
                    // '1', so CEA must be 0xA2.
                    char thirdDigit = keyTypeSegment[3];
                    if (thirdDigit == '2')
                    {
                        if (tag.ControlTag.CEAAffiliation != 0xE4)
                        {
                            result.Status = RadioValidityStatus.Invalid;
                            result.Reason = $"CEA Affiliation must be 0xE4 for WKEK with 3rd digit 2, found 0x{tag.ControlTag.CEAAffiliation:X2}";
                            return result;
                        }
                    }
                    else if (thirdDigit == '0' || thirdDigit == '1')
                    {
                        if (tag.ControlTag.CEAAffiliation != 0xA2)
                        {
                            result.Status = RadioValidityStatus.Invalid;
                            result.Reason = $"CEA Affiliation must be 0xA2 for WKEK with 3rd digit {thirdDigit}, found 0x{tag.ControlTag.CEAAffiliation:X2}";
                            return result;
                        }
                    }
                    else
                    {
                        result.Status = RadioValidityStatus.Unknown;
                        result.Reason = $"Unknown 3rd digit '{thirdDigit}' in WKEK Short Title";
                        return result;
                    }
                }
            }
            else if (isWBKEK)
            {
                if (radioType == RadioType.KOR2526)
                {
                    result.Status = RadioValidityStatus.Invalid;
                    result.Reason = "WBKEK is invalid for KOR-25/26A";
                    return result;
                }

                if (tag.ControlTag.CEAAffiliation != 0xA2)
                {
                    result.Status = RadioValidityStatus.Invalid;
                    result.Reason = $"CEA Affiliation must be 0xA2 for WBKEK, found 0x{tag.ControlTag.CEAAffiliation:X2}";
                    return result;
                }
            }

            // These three field checks are the same as in ValidateTEK but run later, after the
            // short-title checks. There is no waveform-instance-ID check in this routine.
            if (tag.ControlTag.InternalJTRSKeyID != 0x00000000)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Internal JTRS Key ID must be 0x00000000, found 0x{tag.ControlTag.InternalJTRSKeyID:X8}";
                return result;
            }

            if (tag.ControlTag.Compartment != 0xFF)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Compartment must be 0xFF, found 0x{tag.ControlTag.Compartment:X2}";
                return result;
            }

            if (!IsValidStartTime(tag.ControlTag.KeyEffectivity.StartTime))
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Start Time is invalid (0x{tag.ControlTag.KeyEffectivity.StartTime:X8})";
                return result;
            }

            // These conditions are written with the key kind, but the other combinations (the
            // first group on KOR89, the second on KOR2526) have already returned Invalid above. So
            // any tag that reaches here on either of those radios gets its classification checked.
            if (radioType == RadioType.KOR89 && isWBKEK)
            {
                if (tag.ControlTag.Classification != 0x03 && tag.ControlTag.Classification != 0x0A && tag.ControlTag.Classification != 0x0C)
                {
                    result.Status = RadioValidityStatus.Unknown;
                    result.Reason = $"Classification 0x{tag.ControlTag.Classification:X2} - Unknown validity for KOR-8/9/9X";
                    return result;
                }
            }
            else if (radioType == RadioType.KOR2526 && isWKEK)
            {
                if (tag.ControlTag.Classification == 0x03)
                {
                    result.Status = RadioValidityStatus.Invalid;
                    result.Reason = "Unclassified (0x03) is invalid for KOR-25/26A";
                    return result;
                }

                if (tag.ControlTag.Classification != 0x0A && tag.ControlTag.Classification != 0x0C)
                {
                    result.Status = RadioValidityStatus.Unknown;
                    result.Reason = $"Classification 0x{tag.ControlTag.Classification:X2} - Unknown validity for KOR-25/26A";
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// KOR2526 is rejected before any field is read. For other radio types, only the fixed
        /// fields are checked, and CEA is checked before the start time. The short title, waveform
        /// instance ID and classification are not looked at.
        /// </summary>
        private RadioValidityResult ValidateUnknown(MIDS_JTRS_Tag tag, RadioType radioType)
        {
            var result = new RadioValidityResult { Status = RadioValidityStatus.Valid };

            if (radioType == RadioType.KOR2526)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = "Unknown (KS0) is invalid for KOR-25/26A";
                return result;
            }

            if (tag.ControlTag.InternalJTRSKeyID != 0x00000000)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Internal JTRS Key ID must be 0x00000000, found 0x{tag.ControlTag.InternalJTRSKeyID:X8}";
                return result;
            }

            if (tag.ControlTag.Compartment != 0xFF)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Compartment must be 0xFF, found 0x{tag.ControlTag.Compartment:X2}";
                return result;
            }

            if (tag.ControlTag.CEAAffiliation != 0xA2)
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"CEA Affiliation must be 0xA2 (Link16CM), found 0x{tag.ControlTag.CEAAffiliation:X2}";
                return result;
            }

            if (!IsValidStartTime(tag.ControlTag.KeyEffectivity.StartTime))
            {
                result.Status = RadioValidityStatus.Invalid;
                result.Reason = $"Start Time is invalid (0x{tag.ControlTag.KeyEffectivity.StartTime:X8})";
                return result;
            }

            return result;
        }

        /// <summary>
        /// Reads the value as whole seconds after 2000-01-01 00:00 UTC. 2022-01-01 is 8036 days
        /// later (22 years plus 6 leap days), which is 694,310,400 seconds. Any value below that
        /// fails. The largest value that gets past the first check lands in the 2130s, so the
        /// DateTime addition stays in range.
        /// </summary>
        private bool IsValidStartTime(uint startTime)
        {
            // Both all-zero and all-one values are rejected before any date maths is done.
            if (startTime == 0x00000000 || startTime == 0xFFFFFFFF)
                return false;

            var startDate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var timeSpan = TimeSpan.FromSeconds(startTime);
            var actualDateTime = startDate + timeSpan;

            return actualDateTime.Year >= 2022;
        }

        /// <summary>
        /// Returns an empty list for null, empty or whitespace-only input, so callers see a count
        /// of 0 and not an exception.
        /// </summary>
        private List<string> ParseShortTitleSegments(string? shortTitle)
        {
            if (string.IsNullOrWhiteSpace(shortTitle))
                return new List<string>();

            // Only the space character splits the title, and runs of spaces give no empty
            // segments. "A  B C" yields three segments, while a tab stays inside its segment.
            return shortTitle.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Accepts only uppercase A–Z and digits 0–9. Lowercase letters, punctuation or an empty
        /// string return false.
        /// </summary>
        private bool Is6BitASCII(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            foreach (char c in value)
            {
                if ((c < 'A' || c > 'Z') && (c < '0' || c > '9'))
                    return false;
            }
            return true;
        }
    }
}
