/*
 * Checks a mapped Tier3Payload against fixed rules and collects the findings in one
 * ValidationResult. ValidateTier2Payload checks the payload's own fields. It then walks the key,
 * its short titles, each short title's editions and segments and its KMID, and the benign fill
 * messages, passing the same result down to each helper so they all add to the shared Errors and
 * Warnings lists. Only errors make the payload invalid, and that is decided once at the end from
 * the error count.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Service for validating parsed Tier2 payloads
    /// </summary>
    public static class Tier2ValidationService
    {
        /// <summary>
        /// Validates Tier2 payload
        /// </summary>
        /// <param name="payload">Tier3 payload to validate (PayloadFormat=1 for Tier2)</param>
        /// <returns>ValidationResult</returns>
        public static ValidationResult ValidateTier2Payload(Tier3Payload payload)
        {
            // IsValid starts as false and is set only at the end, or on the null path below.
            var result = new ValidationResult();

            // A null payload returns with this single error and no other checks.
            if (payload == null)
            {
                result.Errors.Add("Payload is null");
                result.IsValid = false;
                return result;
            }

            // Validate PayloadFormat (Tier2 uses PayloadFormat=1)
            if (payload.PayloadFormat != 1) // Tier2Payload
            {
                // A format other than 1 is only a warning, so the remaining checks still run and
                // can pass.
                result.Warnings.Add($"Expected PayloadFormat=1 (Tier2), got {payload.PayloadFormat}");
            }

            // Validate Version
            if (payload.Version <= 0)
            {
                result.Errors.Add("Version must be greater than 0");
            }

            // Validate Origin
            if (string.IsNullOrEmpty(payload.Origin) || payload.Origin != "CUAS")
            {
                // The comparison is exact and case-sensitive, so "cuas" or " CUAS" fails. The
                // empty check only makes the intent explicit.
                result.Errors.Add("Origin must be 'CUAS'");
            }

            // Validate Destination
            if (string.IsNullOrEmpty(payload.Destination) || payload.Destination != "TIER3")
            {
                result.Errors.Add("Destination must be 'TIER3'");
            }

            // Validate Timestamp
            if (string.IsNullOrEmpty(payload.Timestamp))
            {
                result.Errors.Add("Timestamp is required");
            }
            else
            {
                // DateTime.TryParse uses the current culture, so whether a text parses can depend
                // on the machine. An unparseable timestamp is only a warning, while a missing one
                // is an error.
                if (!DateTime.TryParse(payload.Timestamp, out _))
                {
                    result.Warnings.Add($"Timestamp may not be in valid format");
                }
            }

            // Validate Key
            if (payload.Key != null)
            {
                // A missing Key is allowed. Nothing below it is checked.
                ValidateKey(payload.Key, result);
            }

            // Validate BenignFillMessage
            if (payload.BenignFillMessage != null)
            {
                foreach (var benignFill in payload.BenignFillMessage)
                {
                    ValidateBenignFillMessage(benignFill, result);
                }
            }

            // Validity depends only on errors. A payload with three warnings and no errors is
            // valid.
            result.IsValid = result.Errors.Count == 0;
            return result;
        }

        /// <summary>
        /// Every check on the key itself is a warning. Errors under a key can only come from its
        /// short titles and what they contain.
        /// </summary>
        private static void ValidateKey(Key key, ValidationResult result)
        {
            // Validate IssueDate
            if (string.IsNullOrEmpty(key.IssueDate))
            {
                result.Warnings.Add("Key IssueDate is empty");
            }

            // Validate EkmsUID
            if (key.EkmsUID.HasValue && key.EkmsUID.Value <= 0)
            {
                // Null values skip the check. A value of 0 or less warns.
                result.Warnings.Add($"EkmsUID should be positive, got {key.EkmsUID}");
            }

            // Validate ReceivingEKMSUID if present
            if (key.ReceivingEKMSUID.HasValue && key.ReceivingEKMSUID.Value <= 0)
            {
                result.Warnings.Add($"ReceivingEKMSUID should be positive, got {key.ReceivingEKMSUID}");
            }

            // Validate TRITransactionNumber if present
            if (key.TRITransactionNumber.HasValue && key.TRITransactionNumber.Value < 0)
            {
                // Zero is accepted here, unlike the UID checks above, which need a value above 0.
                result.Warnings.Add($"TRITransactionNumber should be non-negative, got {key.TRITransactionNumber}");
            }

            // Validate ShortTitle entries
            if (key.ShortTitle != null)
            {
                foreach (var shortTitle in key.ShortTitle)
                {
                    ValidateShortTitle(shortTitle, result);
                }
            }
        }

        /// <summary>
        /// A missing name or an out-of-range MaterialType is an error. The nested editions and KMID
        /// add their own findings.
        /// </summary>
        private static void ValidateShortTitle(ShortTitle shortTitle, ValidationResult result)
        {
            // Validate NationalShortTitle (required)
            if (string.IsNullOrEmpty(shortTitle.NationalShortTitle))
            {
                result.Errors.Add("ShortTitle NationalShortTitle is required");
            }

            // Validate MaterialType (0-5)
            if (shortTitle.MaterialType < 0 || shortTitle.MaterialType > 5)
            {
                // Both bounds are inclusive: 5 passes and 6 fails.
                result.Errors.Add($"Invalid MaterialType: {shortTitle.MaterialType}. Valid range is 0-5.");
            }

            // Validate Edition entries
            if (shortTitle.Edition != null)
            {
                foreach (var edition in shortTitle.Edition)
                {
                    ValidateEdition(edition, result);
                }
            }

            // Validate KMID
            if (shortTitle.KMID != null)
            {
                ValidateKMID(shortTitle.KMID, result);
            }
        }

        /// <summary>
        /// Names and dates only warn. ALC, Classification and KeyUse outside their allowed values
        /// are errors.
        /// </summary>
        private static void ValidateEdition(Edition edition, ValidationResult result)
        {
            // Validate EditionName
            if (string.IsNullOrEmpty(edition.EditionName))
            {
                result.Warnings.Add("Edition name is empty");
            }

            // Validate EffectiveDate and SupersessionDate are parseable
            if (!string.IsNullOrEmpty(edition.EffectiveDate) && !DateTime.TryParse(edition.EffectiveDate, out _))
            {
                // Empty dates are skipped, and only non-empty text that does not parse warns.
                result.Warnings.Add($"Edition EffectiveDate may not be valid: {edition.EffectiveDate}");
            }

            if (!string.IsNullOrEmpty(edition.SupersessionDate) && !DateTime.TryParse(edition.SupersessionDate, out _))
            {
                result.Warnings.Add($"Edition SupersessionDate may not be valid: {edition.SupersessionDate}");
            }

            // Validate ALC (2-digit numeric: 00, 01, 02, 04, 06, 07)
            var validAlcValues = new[] { 0, 1, 2, 4, 6, 7 };
            // ALC is checked against a set, not a range, so 3 and 5 are rejected even though they
            // lie between allowed values. The same set appears in ValidateKMID and both must be
            // kept the same.
            if (!validAlcValues.Contains(edition.ALC))
            {
                result.Errors.Add($"Invalid ALC: {edition.ALC}. Valid values are {string.Join(", ", validAlcValues)}.");
            }

            // Validate Classification (0-5)
            if (edition.Classification < 0 || edition.Classification > 5)
            {
                result.Errors.Add($"Invalid Classification: {edition.Classification}. Valid range is 0-5.");
            }

            // Validate KeyUse (0-11)
            if (edition.KeyUse < 0 || edition.KeyUse > 11)
            {
                // Inclusive range: 11 passes and 12 fails.
                result.Errors.Add($"Invalid KeyUse: {edition.KeyUse}. Valid range is 0-11.");
            }

            // Validate Segment entries
            if (edition.Segment != null)
            {
                foreach (var segment in edition.Segment)
                {
                    ValidateSegment(segment, result);
                }
            }
        }

        /// <summary>
        /// A missing KMIDValue and an out-of-set ALC or out-of-range KeyUse are errors. The key
        /// material and level checks only warn.
        /// </summary>
        private static void ValidateKMID(KMID kmid, ValidationResult result)
        {
            // Validate KMID value (required)
            if (string.IsNullOrEmpty(kmid.KMIDValue))
            {
                result.Errors.Add("KMID value is required");
            }

            // Validate KeyTypeLevel
            if (kmid.KeyTypeLevel < 0)
            {
                result.Warnings.Add($"KMID KeyTypeLevel should be non-negative, got {kmid.KeyTypeLevel}");
            }

            // Validate EncryptedKey is present
            if (string.IsNullOrEmpty(kmid.EncryptedKey))
            {
                result.Warnings.Add("KMID EncryptedKey is empty");
            }

            // Validate EncryptedKeySize
            if (kmid.EncryptedKeySize <= 0)
            {
                result.Warnings.Add($"KMID EncryptedKeySize should be positive, got {kmid.EncryptedKeySize}");
            }

            // Validate ALC (2-digit numeric: 00, 01, 02, 04, 06, 07)
            var validAlcValues = new[] { 0, 1, 2, 4, 6, 7 };
            // Same allowed set as in ValidateEdition.
            if (!validAlcValues.Contains(kmid.ALC))
            {
                result.Errors.Add($"Invalid KMID ALC: {kmid.ALC}. Valid values are {string.Join(", ", validAlcValues)}.");
            }

            // Validate KeyUse (0-11)
            if (kmid.KeyUse < 0 || kmid.KeyUse > 11)
            {
                result.Errors.Add($"Invalid KMID KeyUse: {kmid.KeyUse}. Valid range is 0-11.");
            }
        }

        /// <summary>
        /// Every segment check only warns, so segments never make a payload invalid.
        /// </summary>
        private static void ValidateSegment(Segment segment, ValidationResult result)
        {
            // Validate Number
            if (segment.Number <= 0)
            {
                result.Warnings.Add($"Segment Number should be positive, got {segment.Number}");
            }

            // Validate EncryptedKey
            if (string.IsNullOrEmpty(segment.EncryptedKey))
            {
                // The message uses Number as given, even when it is zero or negative.
                result.Warnings.Add($"Segment {segment.Number} EncryptedKey is empty");
            }

            // Validate EncryptedKeySize
            if (segment.EncryptedKeySize <= 0)
            {
                result.Warnings.Add($"Segment {segment.Number} EncryptedKeySize should be positive, got {segment.EncryptedKeySize}");
            }

            // Validate EncryptorRegister if present
            if (!string.IsNullOrEmpty(segment.EncryptorRegister) && !long.TryParse(segment.EncryptorRegister, out _))
            {
                // The register must parse as a decimal long, with an optional sign and surrounding
                // spaces. "12345" passes, while "0x1A" or a value beyond the long range warns.
                result.Warnings.Add($"Segment EncryptorRegister may not be valid: {segment.EncryptorRegister}");
            }
        }

        /// <summary>
        /// Every benign fill check only warns, so these messages never make a payload invalid.
        /// </summary>
        private static void ValidateBenignFillMessage(BenignFillMessage benignFill, ValidationResult result)
        {
            // Validate UID
            if (benignFill.UID <= 0)
            {
                result.Warnings.Add($"BenignFillMessage UID should be positive, got {benignFill.UID}");
            }

            // Validate MessageType
            if (benignFill.MessageType <= 0)
            {
                result.Warnings.Add($"BenignFillMessage MessageType should be positive, got {benignFill.MessageType}");
            }

            // Validate Data
            if (string.IsNullOrEmpty(benignFill.Data))
            {
                result.Warnings.Add("BenignFillMessage Data is empty");
            }

            // Validate DataSize
            if (benignFill.DataSize <= 0)
            {
                result.Warnings.Add($"BenignFillMessage DataSize should be positive, got {benignFill.DataSize}");
            }
        }

        /// <summary>
        /// Validation result
        /// </summary>
        public class ValidationResult
        {
            /// <summary>
            /// Defaults to false and is only set by ValidateTier2Payload. A result built elsewhere
            /// reads as invalid until it is set.
            /// </summary>
            public bool IsValid { get; set; }
            /// <summary>
            /// Both lists are created up front, so the helpers can add to them without null checks.
            /// </summary>
            public List<string> Errors { get; set; } = new List<string>();
            public List<string> Warnings { get; set; } = new List<string>();
        }
    }
}
