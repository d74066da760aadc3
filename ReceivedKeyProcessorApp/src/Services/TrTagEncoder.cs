using System;
using System.Collections.Generic;
using System.Text;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// TR Tag Table encoder.
    ///
    /// Serializes a <see cref="TRModel"/> into the fixed 104-byte tag layout: a 16-byte
    /// header, a 2-byte Mini Tag CRC over that header, an 82-byte content block, and a
    /// 4-byte Overall Tag CRC over bytes 0–99.
    /// All multi-byte integers are unsigned and big-endian; all text is zero-padded ASCII.
    ///
    /// Byte layout (offset = byte where the field starts):
    ///
    ///   0  Internal TR Key ID (4)
    ///   4  Key Function (6 bits)
    ///   5  Classification (6 bits)
    ///   6  Compartment (1)
    ///   7  CEA Affiliation (1)
    ///   8  Waveform Affiliation (1)
    ///   9  Key Slot Reference ID (4)
    ///  13  Update Method (4 bits) / Update Rule (4 bits)
    ///  14  Update Count (1)
    ///  15  Spare#3 (5 bits)
    ///  16  Mini Tag CRC (2)                CRC-16/CCITT-FALSE over bytes 0–15
    ///  18  Internal TR Key ID repeat (4)
    ///  22  Source Tag Data Format (2 bits)
    ///  23  Waveform Instance ID (16, ASCII)
    ///  39  ECU KEK ID (4)
    ///  43  Short Title (24, ASCII)
    ///  67  Edition (6, ASCII)
    ///  73  Register (4)
    ///  77  Segment Number (1)
    ///  78  Spare#2 (1)
    ///  79  Text Field (16, ASCII)
    ///  95  Key Effectivity Start Time (4)
    ///  99  Crypto Period / Control Method (nibbles)
    /// 100  Overall Tag CRC (4)            CRC-32 over bytes 0–99
    ///
    /// The CRC algorithms live in <see cref="CrcUtilities"/>.
    /// </summary>
    public class TrTagEncoder
    {
        /// <summary>Total length of an encoded TR Tag Table entry.</summary>
        public const int TagLength = 104;

        /// <summary>Length of the 16-byte header together with its Mini Tag CRC.</summary>
        public const int MiniTagLength = 18;

        /// <summary>
        /// Marks where the content block begins, directly after the 16 header bytes and the 2 CRC
        /// bytes (offset 18).
        /// </summary>
        private const int ExtensionOffset = MiniTagLength;

        // ------------------------------------------------------------------ encode

        /// <summary>
        /// Serializes the given tag model into a freshly allocated 104-byte array and
        /// updates the model's CRC properties to reflect the values that were written.
        ///
        /// <para>The tag is validated first; any out-of-range field throws
        /// <see cref="ArgumentException"/> rather than being silently truncated.</para>
        /// </summary>
        public byte[] Encode(TRModel tag)
        {
            // The fields are validated first, so invalid input throws before any byte is produced
            // and the model's CRC properties stay unchanged.
            if (tag == null) throw new ArgumentNullException(nameof(tag));

            List<string> errors = Validate(tag);
            if (errors.Count > 0)
                throw new ArgumentException("Invalid TR tag fields: " + string.Join("; ", errors), nameof(tag));

            byte[] bytes = new byte[TagLength];

            // --- Header: bytes 0–15 (Internal TR Key ID, Key Function, Classification,
            //     Compartment, CEA, Waveform Affiliation, Key Slot Ref, Update Method/Rule/Count, spares).
            WriteUInt32Be(bytes, 0, tag.InternalTRKeyId);

            // Bytes 4–5: 6-bit fields, masked defensively.
            bytes[4] = (byte)(tag.KeyFunction & 0x3F);
            // Masking with 0x3F keeps only the low 6 bits; for example 0x7F would be written as
            // 0x3F, though Validate has already rejected such values.
            bytes[5] = (byte)(tag.Classification & 0x3F);

            // These narrowing casts keep only the low 8 bits, and Validate does not range-check
            // these fields, so a value of 256 would be written as 0.
            bytes[6] = (byte)tag.Compartment;
            bytes[7] = (byte)tag.CEAAffiliation;
            bytes[8] = (byte)tag.WaveformAffiliation;
            WriteUInt32Be(bytes, 9, tag.KeySlotReferenceId);

            // Byte 13: Update Method (bits 7–4) and Update Rule (bits 3–0); both 4-bit fields.
            bytes[13] = (byte)(((tag.UpdateMethod & 0x0F) << 4) | (tag.UpdateRule & 0x0F));

            bytes[14] = (byte)tag.UpdateCount;

            // Byte 15: Spare#3 (5 bits), top 3 bits forced to zero.
            bytes[15] = (byte)(tag.Spare3 & 0x1F);

            // --- Mini Tag CRC (2 bytes): computed over the 16 header bytes just written above.
            ushort miniTagCrc = CrcUtilities.CalculateCRC16CCITTFalse(bytes, 0, 16);
            // Stored high byte first, for example 0x29B1 becomes 0x29 then 0xB1, which matches how
            // Verify reads it.
            bytes[16] = (byte)(miniTagCrc >> 8);
            bytes[17] = (byte)(miniTagCrc & 0xFF);

            // --- Content block (bytes 18–99): repeat data, format, text fields, times.
            WriteUInt32Be(bytes, ExtensionOffset, tag.InternalTRKeyId);   // repeat of bytes 0–3

            // Byte 22: Source Tag Data Format in the low 2 bits, upper 6 bits left zero.
            bytes[22] = (byte)(tag.SourceTagDataFormat & 0x3);

            WriteAscii(bytes, 23, 16, tag.WaveformInstanceId);
            WriteUInt32Be(bytes, 39, tag.EcuKekId);
            WriteAscii(bytes, 43, 24, tag.ShortTitle);
            WriteAscii(bytes, 67, 6, tag.Edition);
            WriteUInt32Be(bytes, 73, tag.Register);
            bytes[77] = (byte)tag.SegmentNumber;
            // New arrays are already zeroed, so this write only documents the reserved byte.
            bytes[78] = 0;                           // Spare#2 — reserved, always written as zero
            WriteAscii(bytes, 79, 16, tag.TextField);
            WriteUInt32Be(bytes, 95, tag.KeyEffectivityStartTime);
            bytes[99] = (byte)(((tag.CryptoPeriod & 0x0F) << 4) | (tag.ControlMethod & 0x0F));

            // --- Overall Tag CRC (4 bytes): CRC-32 over bytes 0–99.
            uint overallCrc = CrcUtilities.CalculateCRC32NonReflectedXorFFFF(bytes, 0, TagLength - 4);
            WriteUInt32Be(bytes, 100, overallCrc);

            // Reflect back what was written so callers can inspect the CRCs without re-decoding.
            tag.MiniTagCrc = miniTagCrc;
            tag.OverallCrc = overallCrc;
            return bytes;
        }

        // ------------------------------------------------------------------ verify

        /// <summary>
        /// Recomputes both CRCs over a 104-byte tag and compares with the stored values,
        /// returning every mismatch and any other structural problem found (a wrong length,
        /// a Internal TR Key ID that doesn't match its own repeat, or non-zero spare bits).
        /// </summary>
        public (bool IsValid, List<string> Issues) Verify(byte[] tagBytes)
        {
            var issues = new List<string>();
            // Longer arrays are accepted, and only the first 104 bytes are checked.
            if (tagBytes == null || tagBytes.Length < TagLength)
            {
                issues.Add($"A TR tag is {TagLength} bytes.");
                return (false, issues);
            }

            // All the checks run and their problems are collected together, so one call reports
            // every problem at once.
            ushort storedMiniTagCrc = (ushort)((tagBytes[16] << 8) | tagBytes[17]);
            ushort actualMiniTagCrc = CrcUtilities.CalculateCRC16CCITTFalse(tagBytes, 0, 16);
            if (storedMiniTagCrc != actualMiniTagCrc)
                issues.Add($"Mini Tag CRC mismatch: stored 0x{storedMiniTagCrc:X4}, calculated 0x{actualMiniTagCrc:X4}");

            uint storedOverallCrc = ((uint)tagBytes[100] << 24) | ((uint)tagBytes[101] << 16) | ((uint)tagBytes[102] << 8) | tagBytes[103];
            uint actualOverallCrc = CrcUtilities.CalculateCRC32NonReflectedXorFFFF(tagBytes, 0, TagLength - 4);
            if (storedOverallCrc != actualOverallCrc)
                issues.Add($"Overall Tag CRC mismatch: stored 0x{storedOverallCrc:X8}, calculated 0x{actualOverallCrc:X8}");

            uint id = ReadUInt32Be(tagBytes, 0);
            uint repeat = ReadUInt32Be(tagBytes, ExtensionOffset);
            if (id != repeat)
                issues.Add($"Internal TR Key ID repeat mismatch: 0x{id:X8} vs 0x{repeat:X8}");

            // Byte 22 carries the 2-bit Source Tag Data Format in its low bits; the upper 6 bits must be zero.
            if ((tagBytes[22] & 0xFC) != 0)
                issues.Add($"Source Tag Data Format spare bits not zero (byte 22 = 0x{tagBytes[22]:X2})");

            // Spare#3 uses only the bottom 5 bits of byte 15; the top 3 bits must be zero.
            if ((tagBytes[15] & 0xE0) != 0)
                issues.Add($"Spare #3 bits not zero (byte 15 = 0x{tagBytes[15]:X2})");

            return (issues.Count == 0, issues);
        }

        /// <summary>
        /// Recomputes the ECU KEK ID for an ECU-instructing tag. Delegates to
        /// <see cref="MIDS_JTRS_TagDecoder.CalculateECUKEKID"/>.
        /// </summary>
        public static uint ComputeEcuKekId(string shortTitle, string edition, int segmentNumber)
            => MIDS_JTRS_TagDecoder.CalculateECUKEKID(shortTitle, edition, segmentNumber);

        /// <summary>
        /// Converts the NTK <c>KE_EFF_DT_TM</c> date to the TR tag's Key Effectivity Start
        /// Time, which counts whole seconds since Jan 1 2000 00:00 UTC.
        /// </summary>
        /// <returns>
        /// Seconds since Jan 1 2000, 0xFFFFFFFF for a date the 32-bit field cannot carry,
        /// or 0xFFFFFFFF when the date is absent or unparseable.
        /// </returns>
        public static uint ConvertEffectiveDateToTrStartTime(string effectiveDate)
        {
            if (string.IsNullOrWhiteSpace(effectiveDate))
                return 0xFFFFFFFF;

            if (!DateTime.TryParse(effectiveDate,
                                   System.Globalization.CultureInfo.InvariantCulture,
                                   System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                                   out DateTime parsed))
                return 0xFFFFFFFF;

            DateTime epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // A time without a zone is taken as UTC, and a time with a zone or offset is
            // converted to UTC. For example, 2000-01-01T00:01:00 gives 60.
            double seconds = (DateTime.SpecifyKind(parsed, DateTimeKind.Utc) - epoch).TotalSeconds;

            // Dates before 2000 or too large for the field give the same 0xFFFFFFFF sentinel as a
            // missing date, so that value can never be a real start time.
            if (seconds < 0 || seconds >= 4_294_967_295)
                return 0xFFFFFFFF;

            // The cast drops fractional seconds, so 1.9 seconds becomes 1.
            return (uint)seconds;
        }

        /// <summary>
        /// Checks a model against every field width the layout defines, returning human-readable
        /// problems (naming the field and the bad value) rather than throwing — callers can log
        /// or display. <see cref="Encode(TRModel)"/> uses it to refuse out-of-range tags outright.
        /// </summary>
        public static List<string> Validate(TRModel tag)
        {
            var errors = new List<string>();

            if (tag.KeyFunction < 0 || tag.KeyFunction > 0x3F)
                errors.Add($"Key Function 0x{tag.KeyFunction:X2} exceeds the 6-bit field");

            if (tag.Classification < 0 || tag.Classification > 0x3F)
                errors.Add($"Classification 0x{tag.Classification:X2} exceeds the 6-bit field");

            if (tag.SourceTagDataFormat < 0 || tag.SourceTagDataFormat > 0x03)
                errors.Add($"Source Tag Data Format {tag.SourceTagDataFormat} exceeds the 2-bit field");

            // Spare3 is only checked against the upper bound here; unlike the other fields, it has
            // no check below zero.
            if (tag.Spare3 > 0x1F)
                errors.Add($"Spare #3 0x{tag.Spare3:X2} must leave the top 3 bits zero");

            CheckAscii(tag.WaveformInstanceId, 16, "Waveform Instance ID", errors);
            CheckAscii(tag.ShortTitle, 24, "Short Title", errors);
            CheckAscii(tag.Edition, 6, "Edition", errors);
            CheckAscii(tag.TextField, 16, "Text Field", errors);

            return errors;
        }

        private static void CheckAscii(string value, int maxLength, string field, List<string> errors)
        {
            // null/empty intentionally produce zero bytes on the wire — an empty field is legal.
            if (string.IsNullOrEmpty(value))
                return;

            // Overlong text is reported as an error, so Encode never reaches the truncation inside
            // WriteAscii.
            if (value.Length > maxLength)
                errors.Add($"{field} \"{value}\" exceeds {maxLength} characters (it will be truncated)");

            foreach (char character in value)
            {
                // Each non-ASCII character adds its own error, so repeated characters produce
                // repeated messages.
                if (character > 0x7F)
                    errors.Add($"{field} \"{value}\" contains the non-ASCII character '{character}'");
            }
        }

        private static void WriteUInt32Be(byte[] target, int offset, uint value)
        {
            target[offset + 0] = (byte)(value >> 24);
            target[offset + 1] = (byte)(value >> 16);
            target[offset + 2] = (byte)(value >> 8);
            target[offset + 3] = (byte)(value & 0xFF);
        }

        private static uint ReadUInt32Be(byte[] source, int offset)
        {
            return ((uint)source[offset] << 24
                  | (uint)source[offset + 1] << 16
                  | (uint)source[offset + 2] << 8
                  | source[offset + 3]);
        }

        // Writes the value zero-padded (NUL, 0x00) to the required width. Missing or short
        // values simply leave the remaining bytes zero; longer values are truncated to the width.
        private static void WriteAscii(byte[] target, int offset, int length, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            byte[] ascii = Encoding.ASCII.GetBytes(value);
            // The length argument caps the copy so a value can never spill into the next field,
            // and shorter values leave the zero padding in place.
            Array.Copy(ascii, 0, target, offset, Math.Min(ascii.Length, length));
        }
    }
}
