using System;
using System.Linq;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services.Soi;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// The CT3 messages that name a data item (key tag, EP messages, data start, cross
    /// references), the SOI header and the hex preview.
    /// </summary>
    public static partial class CommandFDUParser
    {
        /// <summary>
        /// Text ID(16) + designator(4) + suffix(1): the prefix SoiCt3Transfer.BuildEpMessage
        /// writes ahead of its cells. The key tag, data start and cross-reference messages name
        /// their data item the same way.
        /// </summary>
        private const int Ct3DataRefLength = 21;

        /// <summary>The MIDS JTRS tag MIDS_JTRS_TagDecoder encodes.</summary>
        private const int MidsJtrsTagLength = 103;

        /// <summary>
        /// Callers check the length first. The body needs at least 21 bytes, or the slices and
        /// body[20] throw. Field positions are absolute, so baseOffset is where the reference
        /// begins in the message.
        /// </summary>
        private static void AddCt3DataRef(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            // SoiCt3Transfer pads the text fields with spaces, so they are trimmed here.
            info.Fields.Add(FieldAt("Text ID", FormatFixedString(body.Slice(0, 16)).TrimEnd(), baseOffset, baseOffset + 16));
            info.Fields.Add(FieldAt("Designator", FormatFixedString(body.Slice(16, 4)).TrimEnd(), baseOffset + 16, baseOffset + 20));
            info.Fields.Add(FieldAt("Suffix", body[20].ToString(), baseOffset + 20, baseOffset + 21));
        }

        private static void DecodeCt3KeyTag(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            // The payload needs the 21-byte reference plus the 32-byte tag, 53 bytes in all. Any
            // bytes past that are ignored.
            if (body.Length < Ct3DataRefLength + 32)
            {
                info.Warnings.Add($"Key Tag payload too short: {body.Length} bytes, expected {Ct3DataRefLength + 32}");
                return;
            }
            AddCt3DataRef(info, body, baseOffset);
            var tag = body.Slice(Ct3DataRefLength, 32).ToArray();
            info.Fields.Add(FieldAt("DS-100-1 Tag", FormatDs100_1Tag(tag), baseOffset + Ct3DataRefLength, baseOffset + Ct3DataRefLength + 32));
        }

        private static void DecodeCt3HopsetLockout(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
            => DecodeCt3EpCells(info, body, baseOffset, frequencies: false);

        private static void DecodeCt3Frequency(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
            => DecodeCt3EpCells(info, body, baseOffset, frequencies: true);

        /// <summary>
        /// The EP message layout of SoiCt3Transfer.BuildEpMessage: data reference, radio type,
        /// cell count and that many 16-byte cells. A frequency cell starts with the 3-byte
        /// record of SincgarsFrequencyCodec.
        /// </summary>
        private static void DecodeCt3EpCells(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset, bool frequencies)
        {
            // The 23 bytes cover the reference, radio type and cell count. The cells are checked
            // one by one below.
            if (body.Length < Ct3DataRefLength + 2)
            {
                info.Warnings.Add($"EP message payload too short: {body.Length} bytes, expected at least {Ct3DataRefLength + 2}");
                return;
            }
            AddCt3DataRef(info, body, baseOffset);
            info.Fields.Add(FieldAt("Radio Type", FormatRadioType(body[21]), baseOffset + 21, baseOffset + 22));
            int count = body[22];
            info.Fields.Add(FieldAt("Cell Count", count.ToString(), baseOffset + 22, baseOffset + 23));
            // The count is one byte, so there are at most 255 cells. Cell i (from 0) starts at 23
            // + 16·i, so cell 1 is at 23 and cell 2 at 39.
            for (int i = 0; i < count; i++)
            {
                int start = 23 + i * 16;
                // A short cell ends decoding with a warning. Cells already added stay in Fields.
                if (start + 16 > body.Length)
                {
                    info.Warnings.Add($"Cell {i + 1} of {count} is missing");
                    break;
                }
                var cell = body.Slice(start, 16);
                string value;
                if (frequencies)
                {
                    var pair = SincgarsFrequencyCodec.Unpack(cell.ToArray(), 0);
                    value = $"Manual {FormatMhz(pair.Manual)}, Cue {FormatMhz(pair.Cue)}";
                }
                else
                {
                    // Lockout cells are not decoded here. Their 16 bytes become 32 hex digits with
                    // no separators.
                    value = BitConverter.ToString(cell.ToArray()).Replace("-", "");
                }
                info.Fields.Add(FieldAt($"Cell {i + 1}", value, baseOffset + start, baseOffset + start + 16));
            }
        }

        /// <summary>
        /// A zero frequency prints as "none" rather than going through FormatFrequency.
        /// </summary>
        private static string FormatMhz(uint frequency)
            => frequency == 0 ? "none" : SincgarsFrequencyCodec.FormatFrequency(frequency) + " MHz";

        private static void DecodeCt3DataStart(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            // The payload needs the 21-byte reference plus one data type byte, 22 bytes in all.
            if (body.Length < Ct3DataRefLength + 1)
            {
                info.Warnings.Add($"Data Start payload too short: {body.Length} bytes, expected {Ct3DataRefLength + 1}");
                return;
            }
            AddCt3DataRef(info, body, baseOffset);
            info.Fields.Add(FieldAt("Data Type", FormatCt3DataType(body[Ct3DataRefLength]), baseOffset + Ct3DataRefLength, baseOffset + Ct3DataRefLength + 1));
        }

        private static void DecodeCt3MissionDateDataXref(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 4 + Ct3DataRefLength)
            {
                info.Warnings.Add($"Mission Date-Data Xref payload too short: {body.Length} bytes, expected {4 + Ct3DataRefLength}");
                return;
            }
            DecodeCt3MissionDate(info, body, baseOffset);
            // The slice puts the data reference at index 0 for AddCt3DataRef. Passing baseOffset +
            // 4 keeps the reported positions relative to the whole message.
            AddCt3DataRef(info, body.Slice(4), baseOffset + 4);
        }

        private static void DecodeCt3NetIdDataXref(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 20 + Ct3DataRefLength)
            {
                info.Warnings.Add($"Net ID-Data Xref payload too short: {body.Length} bytes, expected {20 + Ct3DataRefLength}");
                return;
            }
            DecodeCt3NetId(info, body, baseOffset);
            // This works like the mission date form, with the 20-byte net ID ahead of the
            // reference.
            AddCt3DataRef(info, body.Slice(20), baseOffset + 20);
        }

        private static void DecodeCt3LocationDataXref(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            // The 41 bytes of the Location message, then the data reference.
            if (body.Length < 41 + Ct3DataRefLength)
            {
                info.Warnings.Add($"Location-Data Xref payload too short: {body.Length} bytes, expected {41 + Ct3DataRefLength}");
                return;
            }
            DecodeCt3Location(info, body, baseOffset);
            AddCt3DataRef(info, body.Slice(41), baseOffset + 41);
        }

        /// <summary>
        /// The 37-byte header SoiCt3Transfer.BuildSoiTransfer writes: file name(12), TP start,
        /// TP end, edition(2), five little-endian TP image sizes(4 each), classification.
        /// </summary>
        private static void DecodeCt3SoiHeader(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 37)
            {
                info.Warnings.Add($"SOI Header payload too short: {body.Length} bytes, expected 37");
                return;
            }
            info.Fields.Add(FieldAt("File Name", FormatFixedString(body.Slice(0, 12)).TrimEnd(), baseOffset, baseOffset + 12));
            info.Fields.Add(FieldAt("TP Start", body[12].ToString(), baseOffset + 12, baseOffset + 13));
            info.Fields.Add(FieldAt("TP End", body[13].ToString(), baseOffset + 13, baseOffset + 14));
            info.Fields.Add(FieldAt("Edition", FormatFixedString(body.Slice(14, 2)).TrimEnd(), baseOffset + 14, baseOffset + 16));
            for (int i = 0; i < 5; i++)
            {
                int p = 16 + i * 4;
                // This reads the size as little-endian, so bytes 00 10 00 00 give 4096. A top byte
                // of 0x80 or more makes the int, and so the shown size, negative.
                int size = body[p] | (body[p + 1] << 8) | (body[p + 2] << 16) | (body[p + 3] << 24);
                info.Fields.Add(FieldAt($"TP {i + 1} Image Size", $"{size} bytes", baseOffset + p, baseOffset + p + 4));
            }
            // The classification is shown as raw hex, not decoded.
            info.Fields.Add(FieldAt("Classification", $"0x{body[36]:X2}", baseOffset + 36, baseOffset + 37));
        }

        private static void DecodeCt3MidsJtrsKeyTag(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < Ct3DataRefLength + MidsJtrsTagLength)
            {
                info.Warnings.Add($"MIDS JTRS Key Tag payload too short: {body.Length} bytes, expected {Ct3DataRefLength + MidsJtrsTagLength}");
                return;
            }
            AddCt3DataRef(info, body, baseOffset);
            var tagBytes = body.Slice(Ct3DataRefLength, MidsJtrsTagLength).ToArray();
            var decoder = new MIDS_JTRS_TagDecoder();
            var tag = decoder.Decode(tagBytes);
            info.Fields.Add(FieldAt("MIDS JTRS Tag",
                $"KeyID=0x{tag.ControlTag.InternalJTRSKeyID:X8}, WII='{tag.ControlTag.WaveformInstanceID}', ShortTitle='{tag.ExtensionTag.ShortTitle}', Edition='{tag.ExtensionTag.Edition}', Segment={tag.ExtensionTag.SegmentNumber}",
                baseOffset + Ct3DataRefLength, baseOffset + Ct3DataRefLength + MidsJtrsTagLength));
            // Verify runs after the decoded field is added. A tag that fails verification is still
            // shown, with the reason as a warning.
            var (isValid, message) = decoder.Verify(tagBytes);
            if (!isValid)
                info.Warnings.Add("MIDS JTRS tag: " + message.Trim());
        }

        /// <summary>
        /// The key named as the MIDS JTRS L16CM commands name one (CEA, waveform instance ID,
        /// slot reference ID), then the data reference.
        /// </summary>
        private static void DecodeCt3MidsJtrsDataXref(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 21 + Ct3DataRefLength)
            {
                info.Warnings.Add($"MIDS JTRS-Data Xref payload too short: {body.Length} bytes, expected {21 + Ct3DataRefLength}");
                return;
            }
            info.Fields.Add(FieldAt("Equipment Type (CEA)", $"0x{body[0]:X2}", baseOffset, baseOffset + 1));
            // Unlike the data reference text fields, these are not trimmed, so any padding stays
            // in the shown value.
            info.Fields.Add(FieldAt("Waveform Instance ID", FormatFixedString(body.Slice(1, 16)), baseOffset + 1, baseOffset + 17));
            info.Fields.Add(FieldAt("Slot Reference ID", FormatFixedString(body.Slice(17, 4)), baseOffset + 17, baseOffset + 21));
            AddCt3DataRef(info, body.Slice(21), baseOffset + 21);
        }

        /// <summary>
        /// The first 16 bytes in hex, with "..." when there are more.
        /// </summary>
        private static string FormatHexPreview(ReadOnlySpan<byte> bytes)
        {
            // An empty span gives an empty string. Exactly 16 bytes get no "...".
            var shown = bytes.Slice(0, Math.Min(16, bytes.Length)).ToArray();
            var hex = string.Join(" ", shown.Select(b => b.ToString("X2")));
            return bytes.Length > 16 ? hex + " ..." : hex;
        }
    }
}
