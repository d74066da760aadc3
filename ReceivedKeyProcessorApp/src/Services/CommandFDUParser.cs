/*
 * Turns a raw Command FDU byte array into a CommandFDUInfo record of named fields, warnings and
 * CRC status for display. Parse reads the first byte as the command type and passes the rest to
 * one decoder per command family: EKMS 608 time, extended-data, status and extended commands, MIDS
 * JTRS L16CM commands, and CT3 application messages when the first byte is a source id of 7 or
 * 0x82. Each decoder adds fields through FieldAt, which records the frame byte positions a field
 * covers, so payload offsets are shifted by one (or by two for a CT3 body) back to frame
 * coordinates. A payload too short for its layout typically produces a warning in place of the
 * missing fields, and most MIDS decoders finish by checking the trailing CRC-32 in DecodeMidsCrc.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// CommandFDUParser - Decodes a Command FDU into its expected fields per
    /// NSA EKMS 608 for the commands defined in that document, per the CT3
    /// application messages, and per NSA MIDS JTRS L16CM for the MIDS
    /// communication commands.
    /// </summary>
    public static partial class CommandFDUParser
    {
        /// <summary>
        /// Returns null for a null or empty array; any non-empty array yields an info object, with
        /// unrecognized first bytes routed to the program-specific dump instead of failing.
        /// Decoders only add fields and warnings, so the caller reads validity from Warnings and
        /// CrcText rather than from the return value.
        /// </summary>
        public static CommandFDUInfo? Parse(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            // CommandType keeps byte 0 on every path, including CT3 where that byte is a source
            // id, and DecodeMidsCrc reads it back to rebuild the CRC input.
            var info = new CommandFDUInfo { CommandType = data[0] };
            var cmdType = data[0];
            // Payload index i is frame byte i + 1, which is why the payload decoders pass
            // positions starting at 1 to FieldAt.
            var payload = data.AsSpan(1);

            switch (cmdType)
            {
                // A Get-Time request has no payload to decode, so only the name and source are
                // set.
                case 0x11:
                    info.CommandName = "Get-Time.request";
                    info.Source = "EKMS 608 Time Transfer";
                    break;
                case 0x12:
                    info.CommandName = "Get-Time.response";
                    info.Source = "EKMS 608 Time Transfer";
                    DecodeTime(info, payload, "Time of Day");
                    break;
                case 0x13:
                    info.CommandName = "Set-Time.request";
                    info.Source = "EKMS 608 Time Transfer";
                    DecodeTime(info, payload, "Time of Day");
                    break;
                case 0x14:
                    // Fill and Issue share one decoder; isIssue only changes the Transfer Initiate
                    // layout, which gains a 16-byte Dest Ident for Issue.
                    info.CommandName = "Extended-Data.request (Fill)";
                    info.Source = "EKMS 608 Extended Data";
                    DecodeExtendedData(info, payload, isIssue: false);
                    break;
                case 0x15:
                    info.CommandName = "Extended-Data.request (Issue)";
                    info.Source = "EKMS 608 Extended Data";
                    DecodeExtendedData(info, payload, isIssue: true);
                    break;
                case 0x16:
                    info.CommandName = "ECU Status Check";
                    info.Source = "EKMS 608 ECU Status Check";
                    DecodeEcuStatusCheck(info, payload);
                    break;
                case 0x17:
                    info.CommandName = "Extended Command.request";
                    info.Source = "EKMS 608 Extended Commands";
                    DecodeEcsinCommand(info, payload);
                    break;
                // MIDS JTRS L16CM communication commands
                case 0xe2:
                    // Get Status, Key Status and Level Three Zeroize requests carry nothing but
                    // the CRC-32, so they share DecodeMidsCommand.
                    info.CommandName = "Get Status.request";
                    info.Source = "MIDS JTRS L16CM";
                    DecodeMidsCommand(info, payload);
                    break;
                case 0xe3:
                    info.CommandName = "Get Status.response";
                    info.Source = "MIDS JTRS L16CM";
                    DecodeMidsStatusResponse(info, payload);
                    break;
                case 0xe4:
                    info.CommandName = "Key Status.request";
                    info.Source = "MIDS JTRS L16CM";
                    DecodeMidsCommand(info, payload);
                    break;
                case 0xe5:
                    info.CommandName = "Zeroize All (Filtered)";
                    info.Source = "MIDS JTRS L16CM";
                    DecodeMidsZeroizeAll(info, payload);
                    break;
                case 0xe6:
                    info.CommandName = "Zeroize Select Key";
                    info.Source = "MIDS JTRS L16CM";
                    DecodeMidsZeroizeSelect(info, payload);
                    break;
                case 0xe7:
                    info.CommandName = "Level Three Zeroize";
                    info.Source = "MIDS JTRS L16CM";
                    DecodeMidsCommand(info, payload);
                    break;
                case 0xe8:
                    info.CommandName = "Set Battery Date/Time";
                    info.Source = "MIDS JTRS L16CM";
                    // Battery Date/Time reuses the same 8-byte EKMS 608 time layout as Get-Time
                    // and Set-Time, not the little-endian date found in key status entries.
                    DecodeTime(info, payload, "Battery Date/Time");
                    break;
                case 0xe9:
                    info.CommandName = "Key Status.response";
                    info.Source = "MIDS JTRS L16CM";
                    DecodeMidsKeyStatusResponse(info, payload);
                    break;
                // CT3 (Common Tier 3) application data command FDU
                case 7:
                // For CT3 frames byte 0 is the Source Id (0x07, or 0x82 which is 130) rather than
                // a command code, so the whole array goes to DecodeCt3 and its offsets count from
                // the frame start.
                case 130:
                    DecodeCt3(info, data);
                    break;
                default:
                    // Values that are not defined in any shipped reference
                    DecodeProgramSpecific(info, data, payload);
                    break;
            }

            return info;
        }

        /// <summary>
        /// Builds a field tagged with the half-open frame range start to end: FieldAt(label, value,
        /// 1, 3) records positions 1 and 2, and start equal to end records none. Every position
        /// passed in is a frame offset, so callers add the header size to their payload offsets.
        /// </summary>
        private static CommandField FieldAt(string label, string value, int start, int end)
        {
            var field = new CommandField(label, value);
            for (int i = start; i < end; i++)
                field.BytePositions.Add(i);
            return field;
        }

        // ============================================================
        // NSA EKMS 608 CT3 Application Message FDU (Msg Id follows Source Id)
        // ============================================================

        private static void DecodeCt3(CommandFDUInfo info, byte[] data)
        {
            // The source text is set before any length check, so even a frame that stops after the
            // Source Id is labelled as CT3.
            info.Source = "CT3 (Common Tier 3) application";

            byte sourceId = data[0];
            // Byte 0 was already used by Parse as the command type; here the same byte is shown as
            // the CT3 Source Id at frame position 0.
            info.Fields.Add(FieldAt("Source Id", FormatCt3SourceId(sourceId), 0, 1));

            // Parse only calls this with a non-empty array, so data[0] is always readable, but a
            // lone Source Id byte leaves no Msg Id and no message decoder runs.
            if (data.Length < 2)
            {
                info.Warnings.Add("CT3 payload too short for the Msg Id byte");
                info.CommandName = "CT3 Message (no Msg Id)";
                return;
            }

            // Msg Id is the second frame byte and selects the body layout; it is shown at frame
            // position 1.
            byte msgId = data[1];
            info.Fields.Add(FieldAt("Msg Id", $"0x{msgId:X2}", 1, 2));

            // The body starts after Source Id and Msg Id, which is why every CT3 decoder receives
            // a baseOffset of 2: body index 0 is frame position 2.
            var body = data.AsSpan(2);
            switch (msgId)
            {
                case 0xC0: DecodeCt3Platform(info, body, 2); break;
                case 0xC1: DecodeCt3Equipment(info, body, 2); break;
                case 0xC2: DecodeCt3PlatformEquipmentXref(info, body, 2); break;
                case 0xC3: DecodeCt3MissionDate(info, body, 2); break;
                case 0xC4: DecodeCt3NetId(info, body, 2); break;
                case 0xC5: DecodeCt3KeyTag(info, body, 2); break;
                // Hopset and Lockout share one decoder, as do Single Channel and Cue Frequency
                // further down; their names still differ because Ct3MsgNames lists each Msg Id
                // separately.
                case 0xC6:
                case 0xC7: DecodeCt3HopsetLockout(info, body, 2); break;
                case 0xC8: DecodeCt3DataStart(info, body, 2); break;
                case 0xC9: DecodeCt3Data(info, body, 2, "Data"); break;
                case 0xCB: DecodeCt3MissionDateDataXref(info, body, 2); break;
                case 0xCC: DecodeCt3NetIdDataXref(info, body, 2); break;
                case 0xCD: DecodeCt3Location(info, body, 2); break;
                case 0xCE: DecodeCt3LocationDataXref(info, body, 2); break;
                case 0xD1: DecodeCt3AuditData(info, body, 2); break;
                case 0xD4: DecodeCt3Data(info, body, 2, "KLS Data"); break;
                case 0xD7: DecodeCt3DatabaseStatus(info, body, 2); break;
                case 0xD8: DecodeCt3SoiHeader(info, body, 2); break;
                case 0xD9: DecodeCt3Data(info, body, 2, "SOI Data"); break;
                case 0xDA:
                case 0xDB: DecodeCt3Frequency(info, body, 2); break;
                case 0xDC: DecodeCt3EcursAssignment(info, body, 2); break;
                case 0xEA: DecodeCt3MidsJtrsKeyTag(info, body, 2); break;
                case 0xEB: DecodeCt3MidsJtrsDataXref(info, body, 2); break;
                // Nothing in the body is decoded for these Msg Ids, so they get only the Source Id
                // and Msg Id fields plus their name from Ct3MsgNames.
                case 0xCA:
                case 0xCF:
                case 0xD0:
                case 0xD2:
                case 0xD3:
                case 0xD5:
                case 0xD6:
                    break;
                default:
                    // Msg Ids outside every case above are dumped whole: one Data field spanning
                    // frame positions 2 to the end, plus hex and printable-ASCII copies of the
                    // body. With an empty body the field records no positions and both dumps are
                    // empty strings.
                    info.IsProgramSpecific = true;
                    info.Fields.Add(FieldAt("Data", $"{body.Length} bytes", 2, data.Length));
                    // The hex dump joins bytes with no separator, so bytes 0x41 and 0x00 become
                    // "4100".
                    info.RawPayloadHex = body.Length > 0 ? BitConverter.ToString(body.ToArray()).Replace("-", "") : "";
                    // FormatPrintableDump keeps one character per byte, zeros included as dots, so
                    // it lines up with the hex dump; FormatFixedString would stop at the first
                    // zero.
                    info.RawPayloadAscii = body.Length > 0 ? FormatPrintableDump(body) : "";
                    info.CommandName = $"CT3 Message (Msg Id 0x{msgId:X2} - not in reference)";
                    break;
            }
            // The lookup runs after the switch and sets the final name for each Msg Id the table
            // lists; the default branch's name stays because its Msg Ids are not in the table.
            if (Ct3MsgNames.TryGetValue(msgId, out var name))
                info.CommandName = "CT3 " + name;
        }

        /// <summary>
        /// Only the two source values that route a frame here get names; any other byte is shown as
        /// unknown, though Parse only sends 7 or 130.
        /// </summary>
        private static string FormatCt3SourceId(byte sourceId)
        {
            return sourceId switch
            {
                0x07 => "0x07 (CT3 device)",
                0x82 => "0x82 (Workstation, WS)",
                _ => $"0x{sourceId:X2} (unknown source)",
            };
        }

        /// <summary>
        /// Body layout: Platform Name 20 bytes, Distribution Path 20, Bussed 1, then an optional
        /// MIDS JTRS flag and bus address; a body of 41 or 42 bytes decodes only the first three
        /// fields.
        /// </summary>
        private static void DecodeCt3Platform(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 41)
            {
                info.Warnings.Add($"Platform payload too short: {body.Length} bytes, expected at least 41");
                return;
            }
            info.Fields.Add(FieldAt("Platform Name", FormatFixedString(body.Slice(0, 20)), baseOffset, baseOffset + 20));
            info.Fields.Add(FieldAt("Distribution Path", FormatFixedString(body.Slice(20, 20)), baseOffset + 20, baseOffset + 40));
            info.Fields.Add(FieldAt("Bussed", FormatBussed(body[40]), baseOffset + 40, baseOffset + 41));
            if (body.Length >= 43)
            {
                info.Fields.Add(FieldAt("MIDS JTRS", FormatBussed(body[41]), baseOffset + 41, baseOffset + 42));
                info.Fields.Add(FieldAt("MIDS JTRS Bus Address", $"0x{body[42]:X2}", baseOffset + 42, baseOffset + 43));
            }
        }

        /// <summary>
        /// Body layout is Equipment Type 1, Equipment Name 16, Distribution Path 20 and Bus Address
        /// 1, for 38 bytes; extra bytes are ignored.
        /// </summary>
        private static void DecodeCt3Equipment(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 38)
            {
                info.Warnings.Add($"Equipment payload too short: {body.Length} bytes, expected at least 38");
                return;
            }
            info.Fields.Add(FieldAt("Equipment Type", $"0x{body[0]:X2}", baseOffset, baseOffset + 1));
            info.Fields.Add(FieldAt("Equipment Name", FormatFixedString(body.Slice(1, 16)), baseOffset + 1, baseOffset + 17));
            info.Fields.Add(FieldAt("Distribution Path", FormatFixedString(body.Slice(17, 20)), baseOffset + 17, baseOffset + 37));
            info.Fields.Add(FieldAt("Bus Address", $"0x{body[37]:X2}", baseOffset + 37, baseOffset + 38));
        }

        /// <summary>
        /// The 77 bytes are a platform block (name 20, distribution 20) followed by an equipment
        /// block (type 1, name 16, distribution 20), so Equipment Type lands at body offset 40,
        /// frame position 42.
        /// </summary>
        private static void DecodeCt3PlatformEquipmentXref(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 77)
            {
                info.Warnings.Add($"Platform-Equipment Xref payload too short: {body.Length} bytes, expected at least 77");
                return;
            }
            info.Fields.Add(FieldAt("Platform Name", FormatFixedString(body.Slice(0, 20)), baseOffset, baseOffset + 20));
            info.Fields.Add(FieldAt("Platform Distribution", FormatFixedString(body.Slice(20, 20)), baseOffset + 20, baseOffset + 40));
            info.Fields.Add(FieldAt("Equipment Type", $"0x{body[40]:X2}", baseOffset + 40, baseOffset + 41));
            info.Fields.Add(FieldAt("Equipment Name", FormatFixedString(body.Slice(41, 16)), baseOffset + 41, baseOffset + 57));
            info.Fields.Add(FieldAt("Equipment Distribution", FormatFixedString(body.Slice(57, 20)), baseOffset + 57, baseOffset + 77));
        }

        /// <summary>
        /// Only the first 4 bytes are read, and FormatCt3Date chooses the byte order of the year.
        /// </summary>
        private static void DecodeCt3MissionDate(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 4)
            {
                info.Warnings.Add($"Mission Date payload too short: {body.Length} bytes, expected 4");
                return;
            }
            info.Fields.Add(FieldAt("Mission Date", FormatCt3Date(body.Slice(0, 4)), baseOffset, baseOffset + 4));
        }

        private static void DecodeCt3NetId(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 20)
            {
                info.Warnings.Add($"Net ID payload too short: {body.Length} bytes, expected 20");
                return;
            }
            // FormatFixedString stops at the first zero byte, so a zero-padded Net ID shows only
            // its text while the byte range still covers all 20 bytes.
            info.Fields.Add(FieldAt("Net ID", FormatFixedString(body.Slice(0, 20)), baseOffset, baseOffset + 20));
        }

        /// <summary>
        /// The size field spans the whole body, even when empty; the (1-250) text is fixed in the
        /// value string. The preview field is built without FieldAt and so records no byte
        /// positions.
        /// </summary>
        private static void DecodeCt3Data(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset, string dataLabel)
        {
            info.Fields.Add(FieldAt(dataLabel, $"{body.Length} bytes (1-250)", baseOffset, baseOffset + body.Length));
            info.Fields.Add(new CommandField($"{dataLabel} (first bytes)", FormatHexPreview(body)));
        }

        /// <summary>
        /// Same first 37 bytes as the Equipment message, followed by a 4-byte Location read as
        /// text, for 41 bytes.
        /// </summary>
        private static void DecodeCt3Location(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 41)
            {
                info.Warnings.Add($"Location payload too short: {body.Length} bytes, expected 41");
                return;
            }
            info.Fields.Add(FieldAt("Equipment Type", $"0x{body[0]:X2}", baseOffset, baseOffset + 1));
            info.Fields.Add(FieldAt("Equipment Name", FormatFixedString(body.Slice(1, 16)), baseOffset + 1, baseOffset + 17));
            info.Fields.Add(FieldAt("Distribution Path", FormatFixedString(body.Slice(17, 20)), baseOffset + 17, baseOffset + 37));
            info.Fields.Add(FieldAt("Location", FormatFixedString(body.Slice(37, 4)), baseOffset + 37, baseOffset + 41));
        }

        private static void DecodeCt3AuditData(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            // Length alone picks the form: a body of exactly 22 bytes is read as the header's DTD
            // ID, and every other length, including 0, is shown as audit data.
            if (body.Length == 22)
            {
                info.Fields.Add(FieldAt("DTD ID", FormatFixedString(body.Slice(0, 22)), baseOffset, baseOffset + 22));
                info.CommandName = "CT3 Audit Header Message";
                return;
            }
            info.Fields.Add(FieldAt("Audit Data", $"{body.Length} bytes (1-250)", baseOffset, baseOffset + body.Length));
            info.Fields.Add(new CommandField("Audit Data (first bytes)", FormatHexPreview(body)));
        }

        private static void DecodeCt3DatabaseStatus(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 12)
            {
                info.Warnings.Add($"Database Status payload too short: {body.Length} bytes, expected 12");
                return;
            }
            // Each of the three counters is a 4-byte big-endian unsigned value, e.g. 00 01 00 00
            // reads as 65536 bytes.
            info.Fields.Add(FieldAt("DB Free Space", FormatBigEndianUint(body.Slice(0, 4)) + " bytes", baseOffset, baseOffset + 4));
            info.Fields.Add(FieldAt("Current SOI TP Expanded Size", FormatBigEndianUint(body.Slice(4, 4)) + " bytes", baseOffset + 4, baseOffset + 8));
            info.Fields.Add(FieldAt("Largest SOI TP Decompressed", FormatBigEndianUint(body.Slice(8, 4)) + " bytes", baseOffset + 8, baseOffset + 12));
        }

        private static void DecodeCt3EcursAssignment(CommandFDUInfo info, ReadOnlySpan<byte> body, int baseOffset)
        {
            if (body.Length < 6)
            {
                info.Warnings.Add($"ECURS Assignment payload too short: {body.Length} bytes, expected 6");
                return;
            }
            // The six bytes are wrapped in quotes so padding spaces stay visible; a zero byte
            // still ends the text early.
            info.Fields.Add(FieldAt("BF Fill Location", "'" + FormatFixedString(body.Slice(0, 6)) + "'", baseOffset, baseOffset + 6));
        }

        /// <summary>
        /// Decodes a CT3 Mission Date: Month is a plain uint8, Day is a plain uint8,
        /// and Year is a 16-bit value stored big endian; a little-endian year is
        /// accepted when only that reading falls in range.
        /// </summary>
        private static string FormatCt3Date(ReadOnlySpan<byte> bytes)
        {
            // Month and day are single bytes; the year is read both ways from bytes 2-3. Example:
            // 03 0F 07 E8 reads big endian as 0x07E8 = 2024 and returns 2024-03-15.
            int month = bytes[0];
            int day = bytes[1];
            int year = (bytes[2] << 8) | bytes[3];
            int yearLe = bytes[2] | (bytes[3] << 8);
            int effectiveYear = year;
            string note = "";
            // Big endian is used whenever it lands in 1980-2079; the little-endian reading is
            // tried only otherwise. Example: 03 0F E8 07 gives 0xE807 = 59399 big endian but
            // 0x07E8 = 2024 little endian, so the result is 2024-03-15 (LE).
            if (year < 1980 || year > 2079)
            {
                if (yearLe >= 1980 && yearLe <= 2079)
                {
                    effectiveYear = yearLe;
                    note = " (LE)";
                }
            }
            // When neither order gives a year in range, the big-endian value is kept and the raw
            // parts are shown as MM/DD/YYYY with an out-of-range note. The day limit is 31 for
            // every month, so 02/30 passes.
            if (day < 1 || day > 31 || month < 1 || month > 12 || effectiveYear < 1980 || effectiveYear > 2079)
                return $"{month:00}/{day:00}/{effectiveYear:0000}{note} (out of range)";
            return $"{effectiveYear:0000}-{month:00}-{day:00}{note}";
        }

        /// <summary>
        /// One decoder instance is shared by every call to FormatDs100_1Tag.
        /// </summary>
        private static readonly DS100_1_TagDecoder Ct3TagDecoder = new DS100_1_TagDecoder();

        /// <summary>
        /// A null result from the decoder becomes a fixed placeholder string, so a caller always
        /// gets a value to add as a field.
        /// </summary>
        private static string FormatDs100_1Tag(byte[] tagBytes)
        {
            var decoded = Ct3TagDecoder.Decode(tagBytes);
            if (decoded == null)
                return "<decode failed>";
            return $"ShortTitle='{decoded.ShortTitle}', Edition='{decoded.Edition}', Segment={decoded.SegmentNumber}, Use={decoded.Use}";
        }

        /// <summary>
        /// Only 0 and 1 have names; any other byte is shown as plain hex so unexpected flag values
        /// stay visible.
        /// </summary>
        private static string FormatBussed(byte value) => value switch
        {
            0 => "0 (FALSE)",
            1 => "1 (TRUE)",
            _ => $"0x{value:X2}",
        };

        /// <summary>
        /// Values 0-2 get names and anything above prints as hex; the data-type formatter below
        /// follows the same pattern with a Reserved note.
        /// </summary>
        private static string FormatRadioType(byte value) => value switch
        {
            0 => "0 (ICOM)",
            1 => "1 (NON-ICOM)",
            2 => "2 (Any)",
            _ => $"0x{value:X2}",
        };

        private static string FormatCt3DataType(byte value) => value switch
        {
            0 => "0 (Key)",
            1 => "1 (EP Data)",
            2 => "2 (MSGS/CMDS)",
            _ => $"0x{value:X2} (Reserved)",
        };

        /// <summary>
        /// Folds bytes most significant first, value = value * 256 + b, so 00 00 10 00 gives 4096.
        /// Every caller passes exactly 4 bytes, which fits in a uint.
        /// </summary>
        private static string FormatBigEndianUint(ReadOnlySpan<byte> bytes)
        {
            uint value = 0;
            foreach (var b in bytes)
                value = (value << 8) | b;
            return value.ToString();
        }

        /// <summary>
        /// Reads the 8-byte EKMS 608 time field shared by Get-Time, Set-Time and the MIDS battery
        /// date; positions are fixed at frame bytes 1-8, so the payload must start right after the
        /// command byte.
        /// </summary>
        private static void DecodeTime(CommandFDUInfo info, ReadOnlySpan<byte> payload, string label)
        {
            if (payload.Length < 8)
            {
                info.Warnings.Add($"Time payload too short: {payload.Length} bytes, expected 8");
                // A short payload still yields a field under the caller's label, spanning whatever
                // bytes exist, so the time line is never absent from the output.
                info.Fields.Add(FieldAt(label, "<insufficient data>", 1, 1 + payload.Length));
                return;
            }

            // Year: 7 bits in [0]; 4-digit year = 2000 + value.
            // Day of Year: 9 bits, [1] bits 2-0 + [2] bits 7-2.
            // Hour: 5 bits in [3]; Minute, Second: 6 bits in [4], [5];
            // tenths and hundredths: low nibble of [6], [7].
            int year = (payload[0] & 0x7F) + 2000;
            // The 9-bit day puts bits 2-0 of byte 1 on top of bits 7-2 of byte 2, so it can reach
            // 511. Example: bytes 00 7C give (0 << 6) | (0x7C >> 2) = 31, January 31.
            int dayOfYear = ((payload[1] & 0x07) << 6) | ((payload[2] >> 2) & 0x3F);
            // Masks drop the unused high bits, so hour can reach 31 and minute or second 63; those
            // values are warned about below but still printed.
            int hour = payload[3] & 0x1F;
            int minute = payload[4] & 0x3F;
            int second = payload[5] & 0x3F;
            // Tenths and hundredths take only the low nibble and are printed side by side, so 5
            // and 0 show as .50; a nibble above 9 prints as two characters.
            int tenths = payload[6] & 0x0F;
            int hundredths = payload[7] & 0x0F;

            // Range problems are warnings, not failures: the field is still added with the masked
            // values.
            if (dayOfYear < 1 || dayOfYear > 366)
                info.Warnings.Add($"Day of year out of range: {dayOfYear} (expected 1-366)");
            if (hour > 23)
                info.Warnings.Add($"Hour out of range: {hour} (expected 0-23)");
            if (minute > 59)
                info.Warnings.Add($"Minute out of range: {minute} (expected 0-59)");
            if (second > 59)
                info.Warnings.Add($"Second out of range: {second} (expected 0-59)");

            string dateStr = $"{year}, Day {dayOfYear:000}";
            // Only an in-range day is converted to a calendar date; the 7-bit mask keeps the year
            // within 2000-2127. An out-of-range day keeps the raw year and day text.
            if (dayOfYear >= 1 && dayOfYear <= 366)
            {
                try
                {
                    var date = new DateTime(year, 1, 1).AddDays(dayOfYear - 1);
                    dateStr = $"{date:yyyy-MM-dd} (day {dayOfYear:000})";
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Keep the raw year/day-of-year fallback above
                }
            }

            // Example: payload 18 00 7C 0E 1E 00 05 00 gives year 2000 + 0x18 = 2024, day 31,
            // 14:30:00, tenths 5 and hundredths 0, displayed as 2024-01-31 (day 031), 14:30:00.50
            // over frame bytes 1-8.
            info.Fields.Add(FieldAt(label,
                $"{dateStr}, {hour:00}:{minute:00}:{second:00}.{tenths}{hundredths}",
                1, 9));
        }

        /// <summary>
        /// The first two payload bytes are a big-endian Transfer Control word that picks the layout
        /// of the rest; positions passed to FieldAt start at 3 because the frame holds the command
        /// byte and then this word.
        /// </summary>
        private static void DecodeExtendedData(CommandFDUInfo info, ReadOnlySpan<byte> payload, bool isIssue)
        {
            if (payload.Length < 2)
            {
                info.Warnings.Add("Payload too short for a Transfer Control field");
                return;
            }

            var transferControl = (ushort)((payload[0] << 8) | payload[1]);
            var rest = payload.Slice(2);

            info.Fields.Add(FieldAt("Transfer Control", FormatTransferControl(transferControl), 1, 3));

            switch (transferControl)
            {
                // 0x0000 is Transfer Initiate, the only case whose layout depends on Fill versus
                // Issue.
                case 0x0000:
                    DecodeTransferInitiate(info, rest, isIssue);
                    break;
                case 0xFF00:
                    if (rest.Length >= 4)
                    {
                        // The 4-byte File CRC is read big endian and only displayed; nothing here
                        // recomputes it.
                        var fileCrc = ((uint)rest[0] << 24) | ((uint)rest[1] << 16) | ((uint)rest[2] << 8) | rest[3];
                        info.Fields.Add(FieldAt("File CRC (EKMS 304)", $"0x{fileCrc:X8}", 3, 7));
                    }
                    else
                    {
                        info.Warnings.Add("Transfer Complete payload too short for a 4-byte File CRC");
                    }
                    break;
                // Directory Request: a 20-byte path then one Data Type byte, covering frame bytes
                // 3-23.
                case 0xFF02:
                    if (rest.Length >= 21)
                    {
                        info.Fields.Add(FieldAt("Path Name", FormatFixedString(rest.Slice(0, 20)), 3, 23));
                        info.Fields.Add(FieldAt("Data Type", FormatDataType(rest[20]), 23, 24));
                    }
                    else
                    {
                        info.Warnings.Add($"Directory Request payload too short: {rest.Length} bytes, expected 21");
                    }
                    break;
                case 0xFF03:
                    if (rest.Length >= 2)
                    {
                        // Entry Count is a big-endian 16-bit count, e.g. 00 0C reads as 12.
                        var entryCount = (rest[0] << 8) | rest[1];
                        info.Fields.Add(FieldAt("Entry Count", entryCount.ToString(), 3, 5));
                    }
                    else
                    {
                        info.Warnings.Add("Directory Transfer Initiate payload too short for Entry Count");
                    }
                    break;
                // A Directory Entry uses the Issue-style layout, with Dest Ident always present.
                case 0xFF04:
                    DecodeDataDescription(info, rest);
                    break;
                // Bulk Erase has the same 21-byte shape as Directory Request, but its last byte is
                // an erase file type with its own names.
                case 0xFF07:
                    if (rest.Length >= 21)
                    {
                        info.Fields.Add(FieldAt("Path Name", FormatFixedString(rest.Slice(0, 20)), 3, 23));
                        info.Fields.Add(FieldAt("File Type", FormatEraseFileType(rest[20]), 23, 24));
                    }
                    else
                    {
                        info.Warnings.Add($"Bulk Erase payload too short: {rest.Length} bytes, expected 21");
                    }
                    break;
                // Single Erase and File Request share a 20-byte path plus a 12-byte file name,
                // frame bytes 3-34.
                case 0xFF08:
                case 0xFF09:
                    if (rest.Length >= 32)
                    {
                        info.Fields.Add(FieldAt("Path Name", FormatFixedString(rest.Slice(0, 20)), 3, 23));
                        info.Fields.Add(FieldAt("File Name", FormatFixedString(rest.Slice(20, 12)), 23, 35));
                    }
                    else
                    {
                        info.Warnings.Add($"Payload too short: {rest.Length} bytes, expected 32 (Path_Name + File_Name)");
                    }
                    break;
                case 0xFF0A:
                    // Upload Request (Fill): Data_Type, then Path_Name, then Start_Name - this
                    // does NOT include File_Name
                    if (rest.Length >= 33)
                    {
                        // Data Type comes first here, so Path Name starts at frame byte 4 and
                        // Start Name at 24.
                        info.Fields.Add(FieldAt("Data Type", FormatDataType(rest[0]), 3, 4));
                        info.Fields.Add(FieldAt("Path Name", FormatFixedString(rest.Slice(1, 20)), 4, 24));
                        info.Fields.Add(FieldAt("Start Name", FormatFixedString(rest.Slice(21, 12)), 24, 36));
                    }
                    else
                    {
                        info.Warnings.Add($"Upload Request payload too short: {rest.Length} bytes, expected 33");
                    }
                    break;
                // These words carry no data after them, so the Transfer Control field already
                // added is their only field.
                case 0xFF01:
                case 0xFF05:
                case 0xFF06:
                    // No additional data defined for these Transfer_Control_Bytes
                    break;
                default:
                    // Any word from 0x0001 to 0xFEFF is a data segment whose value is its sequence
                    // number, as FormatTransferControl shows; the segment bytes are only counted
                    // and previewed. Words from 0xFF0B up, including 0xFFFE and 0xFFFF, take the
                    // warning branch.
                    if (transferControl is >= 1 and <= 0xFEFF)
                    {
                        info.Fields.Add(FieldAt("Data Segment", $"{rest.Length} bytes", 3, 3 + rest.Length));
                        info.Fields.Add(new CommandField("Data (first bytes)", FormatHexPreview(rest)));
                    }
                    else
                    {
                        info.Warnings.Add($"Reserved/forbidden Transfer Control value 0x{transferControl:X4}");
                        info.Fields.Add(new CommandField("Remaining Data", $"{rest.Length} bytes"));
                    }
                    break;
            }
        }

        /// <summary>
        /// Transfer Initiate layout per EKMS 608. Issue adds 16 bytes of Dest_Ident
        /// after Source_Ident; Fill does not.
        /// </summary>
        private static void DecodeTransferInitiate(CommandFDUInfo info, ReadOnlySpan<byte> rest, bool isIssue)
        {
            int offset = 0;
            // Fill needs 1 + 4 + 16 + 20 + 12 = 53 bytes and Issue 69, since Issue adds the Dest
            // Ident; a shorter payload gets only a warning and no fields.
            int minLength = 1 + 4 + 16 + (isIssue ? 16 : 0) + 20 + 12;
            if (rest.Length < minLength)
            {
                info.Warnings.Add($"Transfer Initiate payload too short: {rest.Length} bytes, expected at least {minLength}");
                return;
            }

            // offset walks the payload after the Transfer Control word, and 3 + offset converts it
            // to a frame position. For Issue: Data Type at 3, Data Length 4-7, Source Ident 8-23,
            // Dest Ident 24-39, Path Name 40-59, File Name 60-71.
            info.Fields.Add(FieldAt("Data Type", FormatDataType(rest[offset]), 3 + offset, 3 + offset + 1));
            offset++;

            // Data Length is a big-endian 32-bit count; the uint casts keep the top byte's shift
            // unsigned, so FF 00 00 00 reads as 4278190080.
            var dataLength = ((uint)rest[offset] << 24) | ((uint)rest[offset + 1] << 16) | ((uint)rest[offset + 2] << 8) | rest[offset + 3];
            info.Fields.Add(FieldAt("Data Length", $"{dataLength} bytes", 3 + offset, 3 + offset + 4));
            offset += 4;

            info.Fields.Add(FieldAt("Source Ident", FormatFixedString(rest.Slice(offset, 16)), 3 + offset, 3 + offset + 16));
            offset += 16;

            if (isIssue)
            {
                info.Fields.Add(FieldAt("Dest Ident", FormatFixedString(rest.Slice(offset, 16)), 3 + offset, 3 + offset + 16));
                offset += 16;
            }

            info.Fields.Add(FieldAt("Path Name", FormatFixedString(rest.Slice(offset, 20)), 3 + offset, 3 + offset + 20));
            offset += 20;

            info.Fields.Add(FieldAt("File Name", FormatFixedString(rest.Slice(offset, 12)), 3 + offset, 3 + offset + 12));
            offset += 12;

            // Bytes past the fixed fields are free text, starting at frame byte 56 for Fill and 72
            // for Issue.
            if (rest.Length > offset)
            {
                info.Fields.Add(FieldAt("Free Text", FormatFixedString(rest.Slice(offset)), 3 + offset, 3 + rest.Length));
            }
        }

        private static void DecodeDataDescription(CommandFDUInfo info, ReadOnlySpan<byte> rest)
        {
            // Always 69 bytes: a Directory Entry carries both identifiers, like an Issue initiate.
            const int minLength = 1 + 4 + 16 + 16 + 20 + 12;
            if (rest.Length < minLength)
            {
                info.Warnings.Add($"Directory Entry payload too short: {rest.Length} bytes, expected at least {minLength}");
                return;
            }
            int offset = 0;
            info.Fields.Add(FieldAt("Data Type", FormatDataType(rest[offset]), 3 + offset, 3 + offset + 1));
            offset++;

            var dataLength = ((uint)rest[offset] << 24) | ((uint)rest[offset + 1] << 16) | ((uint)rest[offset + 2] << 8) | rest[offset + 3];
            info.Fields.Add(FieldAt("Data Length", $"{dataLength} bytes", 3 + offset, 3 + offset + 4));
            offset += 4;

            info.Fields.Add(FieldAt("Source Ident", FormatFixedString(rest.Slice(offset, 16)), 3 + offset, 3 + offset + 16));
            offset += 16;
            info.Fields.Add(FieldAt("Dest Ident", FormatFixedString(rest.Slice(offset, 16)), 3 + offset, 3 + offset + 16));
            offset += 16;
            info.Fields.Add(FieldAt("Path Name", FormatFixedString(rest.Slice(offset, 20)), 3 + offset, 3 + offset + 20));
            offset += 20;
            info.Fields.Add(FieldAt("File Name", FormatFixedString(rest.Slice(offset, 12)), 3 + offset, 3 + offset + 12));
            offset += 12;

            // Anything after File Name, from frame byte 72, is shown as free text.
            if (rest.Length > offset)
            {
                info.Fields.Add(FieldAt("Free Text", FormatFixedString(rest.Slice(offset)), 3 + offset, 3 + rest.Length));
            }
        }

        /// <summary>
        /// Payload length decides the direction: empty means request, two or more means a response
        /// whose first two bytes are a big-endian status word, with later bytes ignored, and a
        /// single byte only warns.
        /// </summary>
        private static void DecodeEcuStatusCheck(CommandFDUInfo info, ReadOnlySpan<byte> payload)
        {
            if (payload.Length == 0)
            {
                info.Fields.Add(new CommandField("Direction", "Request (no additional data)"));
                return;
            }
            if (payload.Length >= 2)
            {
                // Example: 00 05 reads as 5 and shows as Data Transfer #5 accepted, while FF 00
                // shows as Transfer Complete accepted.
                var status = (ushort)((payload[0] << 8) | payload[1]);
                info.Fields.Add(FieldAt("Status Value", FormatStatusValue(status), 1, 3));
            }
            else
            {
                info.Warnings.Add("Status payload should be 2 bytes (status value) or empty (request)");
            }
        }

        /// <summary>
        /// Payload is a big-endian ECSIN word followed by an optional command string, which is
        /// counted and previewed but not parsed.
        /// </summary>
        private static void DecodeEcsinCommand(CommandFDUInfo info, ReadOnlySpan<byte> payload)
        {
            if (payload.Length < 2)
            {
                info.Warnings.Add("Payload too short for an ECSIN field");
                return;
            }

            // Values up to 0x00FF format as NSA reserved, and 0x0100 and up as
            // national/program-specific.
            var ecsin = (ushort)((payload[0] << 8) | payload[1]);
            info.Fields.Add(FieldAt("ECSIN", FormatEcsin(ecsin), 1, 3));

            var commandString = payload.Slice(2);
            if (commandString.Length > 0)
            {
                // Command String is program-defined per NSA EKMS 608
                info.Fields.Add(FieldAt("Command String", $"{commandString.Length} bytes", 3, 3 + commandString.Length));
                info.Fields.Add(new CommandField("Command String (hex)", FormatHexPreview(commandString)));
            }
        }

        // ============================================================
        // NSA MIDS JTRS L16CM commands
        // ============================================================

        private static void DecodeMidsCommand(CommandFDUInfo info, ReadOnlySpan<byte> payload)
        {
            // These requests have no fields of their own, so the whole payload should be just the
            // 4-byte CRC, checked over the command byte alone.
            info.Fields.Add(new CommandField("Direction", "Request"));
            DecodeMidsCrc(info, payload, coverageBytes: 0);
        }

        private static void DecodeMidsZeroizeAll(CommandFDUInfo info, ReadOnlySpan<byte> payload)
        {
            // Only the two selector bytes are required here; a missing CRC is reported by
            // DecodeMidsCrc, not by this check.
            if (payload.Length < 2)
            {
                info.Warnings.Add($"Zeroize All payload too short: {payload.Length} bytes, expected 2 + CRC");
                return;
            }
            byte keyType = payload[0];
            byte waveformType = payload[1];
            // Unlisted selector values are kept and shown as Unknown with their hex value rather
            // than rejected.
            string keyTypeName = keyType switch
            {
                0x00 => "All", 0x01 => "ECU KEK", 0x02 => "TEK", 0x04 => "Unlock", _ => $"Unknown (0x{keyType:X2})"
            };
            string waveformName = waveformType switch
            {
                0x00 => "All", 0x0F => "Link-16", _ => $"Unknown (0x{waveformType:X2})"
            };
            info.Fields.Add(FieldAt("Key Type", $"0x{keyType:X2} ({keyTypeName})", 1, 2));
            info.Fields.Add(FieldAt("Waveform", $"0x{waveformType:X2} ({waveformName})", 2, 3));
            // The CRC covers the command byte, Key Type and Waveform: for payload 02 0F followed
            // by the CRC, the CRC input is E5 02 0F.
            DecodeMidsCrc(info, payload, coverageBytes: 2);
        }

        /// <summary>
        /// Layout after the command byte: Equipment Type 1, Waveform Instance ID 16, Slot Reference
        /// ID 4 and a 32-byte DS-100-1 tag, 53 bytes, then the CRC; frame positions are payload
        /// offset plus 1.
        /// </summary>
        private static void DecodeMidsZeroizeSelect(CommandFDUInfo info, ReadOnlySpan<byte> payload)
        {
            // Equipment_Type_Data(1) + Waveform_Instance_ID(16) + Slot_Reference_ID(4) + DS-100-1 Tag(32) + CRC(4) = 57
            if (payload.Length < 1 + 16 + 4 + 32)
            {
                info.Warnings.Add($"Zeroize Select Key payload too short: {payload.Length} bytes, expected 53 + CRC");
                return;
            }
            info.Fields.Add(FieldAt("Equipment Type (CEA)", $"0x{payload[0]:X2}", 1, 2));
            info.Fields.Add(FieldAt("Waveform Instance ID", FormatFixedString(payload.Slice(1, 16)), 2, 18));
            info.Fields.Add(FieldAt("Slot Reference ID", FormatFixedString(payload.Slice(17, 4)), 18, 22));
            // The tag is copied into a fresh 32-byte array and shown as raw hex over frame bytes
            // 22-53.
            var tag = new byte[32];
            payload.Slice(21, 32).ToArray().CopyTo(tag, 0);
            info.Fields.Add(FieldAt("DS-100-1 Tag", BitConverter.ToString(tag).Replace("-", ""), 22, 54));
            // With 53 bytes covered, the CRC is expected at payload offsets 53-56; a payload of 53
            // to 56 bytes passes the length check above but has its CRC reported as Missing.
            DecodeMidsCrc(info, payload, coverageBytes: 1 + 16 + 4 + 32);
        }

        private static void DecodeMidsStatusResponse(CommandFDUInfo info, ReadOnlySpan<byte> payload)
        {
            // Everything except the last 4 bytes is the status text, so any payload of 4 or more
            // bytes splits as text plus CRC; a 4-byte payload gives an empty status string.
            if (payload.Length < 4)
            {
                info.Warnings.Add("Status response payload too short for status string + CRC");
                return;
            }
            var stringLength = payload.Length - 4;
            info.Fields.Add(FieldAt("Equipment Status", FormatFixedString(payload.Slice(0, stringLength)), 1, 1 + stringLength));
            // Because the text length is derived from the payload length, the CRC is always read
            // from the final 4 bytes and the trailing-byte warning in DecodeMidsCrc does not
            // apply.
            DecodeMidsCrc(info, payload, coverageBytes: stringLength);
        }

        /// <summary>
        /// Payload is a 16-byte ECU serial number, N key entries of 57 bytes each, and a 4-byte CRC
        /// over everything before it.
        /// </summary>
        private static void DecodeMidsKeyStatusResponse(CommandFDUInfo info, ReadOnlySpan<byte> payload)
        {
            // ECU_Serial_Number(16) + N * 57 + CRC(4)
            const int keyEntryLength = 57;
            const int serialLength = 16;
            if (payload.Length < serialLength + 4)
            {
                info.Warnings.Add($"Key Status response payload too short: {payload.Length} bytes");
                return;
            }
            var stringLength = payload.Length - 4;
            var keyDataLength = stringLength - serialLength;
            // Example: a 134-byte payload leaves 130 bytes before the CRC and 114 after the
            // serial, so 2 entries; a 100-byte payload leaves 80, giving 1 entry and a warning for
            // the 23 leftover bytes, which are not decoded.
            var keyCount = keyDataLength / keyEntryLength;
            if (keyDataLength % keyEntryLength != 0)
            {
                info.Warnings.Add($"Key data length {keyDataLength} is not a multiple of the {keyEntryLength}-byte entry size");
            }
            info.Fields.Add(FieldAt("ECU Serial Number", FormatFixedString(payload.Slice(0, serialLength)), 1, 1 + serialLength));
            info.Fields.Add(new CommandField("Key Count", keyCount.ToString()));

            int keyOffset = serialLength;
            // The second condition keeps each 57-byte entry inside the bytes before the CRC;
            // keyOffset is a payload offset, so frame positions add 1.
            for (int i = 0; i < keyCount && keyOffset + keyEntryLength <= stringLength; keyOffset += keyEntryLength, i++)
            {
                // Entry layout: CEA 1, Waveform Instance ID 16, Slot Reference ID 4, DS-100-1 tag
                // 32, Effective Date 4.
                var cea = payload[keyOffset];
                var wii = FormatFixedString(payload.Slice(keyOffset + 1, 16));
                var srid = FormatFixedString(payload.Slice(keyOffset + 17, 4));
                var tag = new byte[32];
                payload.Slice(keyOffset + 21, 32).ToArray().CopyTo(tag, 0);
                // The effective date uses month, day, then a little-endian year, unlike the
                // big-endian year preferred by FormatCt3Date.
                var effTime = DecodeLittleEndianMonthDayYear(payload.Slice(keyOffset + 53, 4));

                // The first field spans the entry's first 21 bytes (CEA, instance ID and slot), so
                // the three fields for one entry together cover all 57 bytes.
                info.Fields.Add(FieldAt($"Key #{i + 1}", $"CEA=0x{cea:X2}, WII='{wii}', Slot='{srid}'", 1 + keyOffset, 1 + keyOffset + 21));
                info.Fields.Add(FieldAt($"Key #{i + 1} DS-100-1 Tag", BitConverter.ToString(tag).Replace("-", ""), 1 + keyOffset + 21, 1 + keyOffset + 53));
                info.Fields.Add(FieldAt($"Key #{i + 1} Effective Date", effTime, 1 + keyOffset + 53, 1 + keyOffset + 57));
            }
            DecodeMidsCrc(info, payload, coverageBytes: stringLength);
        }

        /// <summary>
        /// Checks the 4-byte big-endian CRC-32 at payload offset coverageBytes, computed over the
        /// command byte followed by the first coverageBytes payload bytes. The outcome goes both
        /// into CrcText and into a CRC-32 field at frame position 1 + coverageBytes.
        /// </summary>
        private static void DecodeMidsCrc(CommandFDUInfo info, ReadOnlySpan<byte> payload, int coverageBytes)
        {
            // Too few bytes marks the CRC as Missing in both places and adds a warning without
            // computing anything.
            if (payload.Length < coverageBytes + 4)
            {
                info.Warnings.Add("Payload too short for the trailing CRC-32");
                info.CrcText = "Missing";
                info.Fields.Add(new CommandField("CRC-32", "Missing"));
                return;
            }
            var storedCrc = ((uint)payload[coverageBytes] << 24) | ((uint)payload[coverageBytes + 1] << 16)
                          | ((uint)payload[coverageBytes + 2] << 8) | payload[coverageBytes + 3];

            // Queue Message Command_CRC_32 covers the whole Queue Message: Msg_Id_Tag
            // followed by the command payload
            var crcInput = new byte[coverageBytes + 1];
            // The command byte from info.CommandType is part of the covered data, so a stored CRC
            // matches only when that byte leads the input.
            crcInput[0] = info.CommandType;
            payload.Slice(0, coverageBytes).ToArray().CopyTo(crcInput, 1);
            uint calculated = CrcUtilities.CalculateCRC32Mpeg2(crcInput, 0, crcInput.Length);

            // Extra bytes after the CRC only add a warning; the CRC is still read from offset
            // coverageBytes and validated.
            if (payload.Length > coverageBytes + 4)
            {
                info.Warnings.Add($"{payload.Length - coverageBytes - 4} unexpected trailing bytes after the CRC");
            }

            if (storedCrc == calculated)
            {
                info.CrcText = $"Valid (0x{storedCrc:X8})";
                info.Fields.Add(FieldAt("CRC-32", $"0x{storedCrc:X8} (Valid)", 1 + coverageBytes, 1 + coverageBytes + 4));
            }
            else
            {
                // A mismatch is recorded three ways: in CrcText, in the field value with both
                // numbers, and as a warning.
                info.CrcText = $"MISMATCH (stored 0x{storedCrc:X8}, calculated 0x{calculated:X8})";
                info.Fields.Add(FieldAt("CRC-32", $"0x{storedCrc:X8} (MISMATCH - calculated 0x{calculated:X8})", 1 + coverageBytes, 1 + coverageBytes + 4));
                info.Warnings.Add("Command CRC-32 mismatch");
            }
        }

        /// <summary>
        /// Used for any first byte no case names: the entire payload becomes one field over frame
        /// positions 1 to the end, plus hex and text copies.
        /// </summary>
        private static void DecodeProgramSpecific(CommandFDUInfo info, byte[] data, ReadOnlySpan<byte> payload)
        {
            info.IsProgramSpecific = true;
            info.CommandName = $"Unknown Command (0x{info.CommandType:X2})";
            info.Source = "Not defined in EKMS 608 / CT3 / MIDS command references";
            info.Fields.Add(FieldAt("Payload", $"{payload.Length} bytes", 1, data.Length));
            info.RawPayloadHex = payload.Length > 0 ? BitConverter.ToString(payload.ToArray()).Replace("-", "") : "";
            // The text copy goes through FormatFixedString, so it ends at the first zero byte and
            // can be shorter than the hex dump; an empty payload leaves both as empty strings.
            info.RawPayloadAscii = payload.Length > 0 ? FormatFixedString(payload) : "";
        }

        /// <summary>NSA MIDS JTRS L16CM defined Error_Code values.</summary>
        public static string? FormatMidsErrorCode(byte errorCode) => errorCode switch
        {
            0x01 => "Internal Error",
            0x02 => "Integrity Error",
            0x03 => "Timeout Error",
            0x04 => "Sequence Error",
            0x05 => "Truncation Error",
            0x06 => "Operation Not Possible",
            0x07 => "Invalid UNLOCK KEY",
            0x08 => "Tamper Error",
            0x09 => "Classification Error",
            0x0A => "No UNLOCK KEY Error",
            0x0B => "KEK Error",
            0x0C => "Bad Key Error",
            0x0D => "Key Tag Error",
            _ => null,
        };

        // ============================================================
        // NSA EKMS 608 specific value formatting
        // ============================================================

        private static string FormatTransferControl(ushort value) => value switch
        {
            0x0000 => "0x0000 (Transfer Initiate)",
            0xFF00 => "0xFF00 (Transfer Complete)",
            0xFF01 => "0xFF01 (Transfer Abort)",
            0xFF02 => "0xFF02 (Directory Request)",
            0xFF03 => "0xFF03 (Directory Transfer Initiate)",
            0xFF04 => "0xFF04 (Directory Entry)",
            0xFF05 => "0xFF05 (Directory Transfer Complete)",
            0xFF06 => "0xFF06 (Directory Transfer Abort)",
            0xFF07 => "0xFF07 (Bulk Erase)",
            0xFF08 => "0xFF08 (Single Erase)",
            0xFF09 => "0xFF09 (File Request (Fill))",
            0xFF0A => "0xFF0A (Upload Request (Fill))",
            0xFFFE => "0xFFFE (Status Return: rejected)",
            0xFFFF => "0xFFFF (Status Return: no FDUs)",
            _ when value <= 0xFEFF => $"0x{value:X4} (Data Transfer, sequence #{value})",
            _ => $"0x{value:X4} (Reserved)",
        };

        /// <summary>
        /// Shared by Transfer Initiate, Directory Entry, Directory Request and Upload Request; only
        /// 0-2 have names.
        /// </summary>
        private static string FormatDataType(byte value) => value switch
        {
            0x00 => "0x00 (All files)",
            0x01 => "0x01 (Bulk Encrypted Fill Data)",
            0x02 => "0x02 (Bulk Accounting Data)",
            _ => $"0x{value:X2} (Reserved)",
        };

        private static string FormatEraseFileType(byte value) => value switch
        {
            0x00 => "0x00 (Erase All files)",
            0x01 => "0x01 (Erase all Bulk Encrypted Fill Data files)",
            0x02 => "0x02 (Erase all Bulk Accounting Data files)",
            _ => $"0x{value:X2} (Reserved)",
        };

        /// <summary>
        /// Follows FormatTransferControl for the echoed word with accepted wording; 0x0001-0xFEFF
        /// read as accepted data transfer numbers and 0xFF0B-0xFFFD as Reserved.
        /// </summary>
        private static string FormatStatusValue(ushort value) => value switch
        {
            0xFFFE => "0xFFFE (Last FDU specifically rejected)",
            0xFFFF => "0xFFFF (No FDUs received or accepted)",
            0xFF00 => "0xFF00 (Transfer Complete accepted)",
            0xFF01 => "0xFF01 (Transfer Abort accepted)",
            0xFF02 => "0xFF02 (Directory Request accepted)",
            0xFF03 => "0xFF03 (Directory Transfer Initiate accepted)",
            0xFF04 => "0xFF04 (Directory Entry accepted)",
            0xFF05 => "0xFF05 (Directory Transfer Complete accepted)",
            0xFF06 => "0xFF06 (Directory Transfer Abort accepted)",
            0xFF07 => "0xFF07 (Bulk Erase accepted)",
            0xFF08 => "0xFF08 (Single Erase accepted)",
            0xFF09 => "0xFF09 (File Request accepted)",
            0xFF0A => "0xFF0A (Upload Request accepted)",
            0x0000 => "0x0000 (Transfer Initiate accepted)",
            _ when value <= 0xFEFF => $"0x{value:X4} (Data Transfer #{value} accepted)",
            _ => $"0x{value:X4} (Reserved)",
        };

        private static string FormatEcsin(ushort ecsin)
        {
            var range = ecsin <= 0xFF ? "NSA reserved" : "national/program-specific";
            return $"0x{ecsin:X4} ({range})";
        }

        /// <summary>
        /// Maps every byte to one character: printable ASCII 0x20-0x7E stays and anything else
        /// becomes a dot, so output length equals input length.
        /// </summary>
        private static string FormatPrintableDump(ReadOnlySpan<byte> bytes)
        {
            var sb = new StringBuilder(bytes.Length);
            foreach (var b in bytes)
                sb.Append(b is >= 0x20 and <= 0x7E ? (char)b : '.');
            return sb.ToString();
        }

        /// <summary>
        /// Reads a fixed-width, zero-padded text field: stops at the first 0x00 and shows other
        /// non-printable bytes as dots. Example: 41 42 00 43 gives AB, and a field starting with
        /// 0x00 gives an empty string.
        /// </summary>
        private static string FormatFixedString(ReadOnlySpan<byte> bytes)
        {
            var sb = new StringBuilder();
            foreach (var b in bytes)
            {
                if (b == 0)
                    break;
                sb.Append(b is >= 0x20 and <= 0x7E ? (char)b : '.');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads month, day and a little-endian year, e.g. 03 0F E8 07 gives 2024-03-15; any part
        /// out of range returns the raw parts as MM/DD/YYYY with a note instead of a date.
        /// </summary>
        private static string DecodeLittleEndianMonthDayYear(ReadOnlySpan<byte> bytes)
        {
            int month = bytes[0];
            int day = bytes[1];
            int year = bytes[2] | (bytes[3] << 8);
            if (month < 1 || month > 12 || day < 1 || day > 31 || year < 1980 || year > 2079)
                return $"{month:00}/{day:00}/{year:0000} (out of range)";
            return $"{year:0000}-{month:00}-{day:00}";
        }

        /// <summary>
        /// NSA CT3 Msg Id values with published field tables. Any Msg Id not in this
        /// dictionary decodes as program-specific with a raw payload dump.
        /// </summary>
        private static readonly Dictionary<byte, string> Ct3MsgNames = new()
        {
            [0xC0] = "Platform Message",
            [0xC1] = "Equipment Message",
            [0xC2] = "Platform-Equipment Cross Reference Message",
            [0xC3] = "Mission Date Message",
            [0xC4] = "Net ID Message",
            [0xC5] = "Key Tag Message",
            [0xC6] = "Hopset Message",
            [0xC7] = "Lockout Message",
            [0xC8] = "Data Start Message",
            [0xC9] = "Data Message",
            [0xCA] = "Data End Message",
            [0xCB] = "Mission Date-Data Cross Reference Message",
            [0xCC] = "Net ID-Data Cross Reference Message",
            [0xCD] = "Location Message",
            [0xCE] = "Location-Data Cross Reference Message",
            [0xCF] = "Delete All DB Message",
            [0xD0] = "Audit Upload Message",
            [0xD1] = "Audit Data Message",
            [0xD2] = "Audit Reset Message",
            [0xD3] = "KLS Upload Message",
            [0xD4] = "KLS Data Message",
            [0xD5] = "KLS Reset Message",
            [0xD6] = "Database Status Request Message",
            [0xD7] = "Database Status Message",
            [0xD8] = "SOI Header Message",
            [0xD9] = "SOI Data Message",
            [0xDA] = "Single Channel Frequency Message",
            [0xDB] = "Cue Frequency Message",
            [0xDC] = "ECURS Assignment Message",
            [0xEA] = "MIDS JTRS Key Tag Message",
            [0xEB] = "MIDS JTRS-Data Cross Reference Message",
        };
    }
}
