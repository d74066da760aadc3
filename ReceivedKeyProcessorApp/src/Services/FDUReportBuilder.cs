/*
 * Turns parsed FDU records into plain-text reports: a one-line-per-record summary table and a
 * multi-section detail view for a single record. Both public builders only read the models and
 * build one string with a StringBuilder. The detail view prints a fixed header, then adds each
 * optional section only when its data is present. The MIDS JTRS section also runs a tag validity
 * check for two radio types and appends the results.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Shared formatter for FDU table and detail views.
    /// </summary>
    public static class FDUReportBuilder
    {
        /// <summary>
        /// Builds the summary table for one file: a title line, a column header, then one row per
        /// FDU in list order. An empty list yields just the two header lines. fileLabel and
        /// fileName appear only in the title.
        /// </summary>
        public static string BuildFduTable(string fileLabel, string fileName, IReadOnlyList<FDU> fdus)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"FDU Summary - {fileLabel}: {fileName}");
            // Column widths here match the row format below: the index is right-aligned in 4
            // characters, and Offset, FCI and Length are left-aligned in 10, 6 and 8.
            sb.AppendLine($"{"#",4}  {"Offset",-10}  {"FCI",-6}  {"Length",-8}  {"Name"}");
            for (int i = 0; i < fdus.Count; i++)
            {
                var f = fdus[i];
                // A null, empty or whitespace-only FCIName prints as "Unknown", so the Name column
                // is never blank.
                var name = string.IsNullOrWhiteSpace(f.FCIName) ? "Unknown" : f.FCIName;
                // Rows are numbered from 1. Offset is zero-padded to 8 hex digits and FCI to 4, so
                // offset 0x1A0 and FCI 0x12 print as "0x000001A0  0x0012".
                sb.AppendLine($"{i + 1,4}.  0x{f.Offset:X8}  0x{f.FCI:X4}  {f.Length,-8}  {name}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the detail text for one FDU. Every optional block starts with a blank line and
        /// comes in this fixed order: command, file header, DS-100-1, TR, MIDS JTRS, DS-101
        /// address, AXID, field specifier, binary tag. The errors, warnings and hex dump blocks are
        /// always written.
        /// </summary>
        public static string BuildFduDetails(FDU fdu)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"FDU: {fdu.FCIName} (FCI 0x{fdu.FCI:X4})");
            sb.AppendLine($"  Offset in file: 0x{fdu.Offset:X8}");
            sb.AppendLine($"  DU Length: {fdu.Length} bytes (0x{fdu.Length:X4})");
            // Total size comes from the Data array's length, not the Length field, and null Data
            // counts as 0. For example, 10 data bytes give "14 bytes (FCI 2 + length 2 + data
            // 10)".
            sb.AppendLine($"  Total record size: {4 + (fdu.Data?.Length ?? 0)} bytes (FCI 2 + length 2 + data {fdu.Data?.Length ?? 0})");

            // The command block appears only when a Command object is attached. Its field list is
            // printed in the model's own order.
            if (fdu.Command != null)
            {
                sb.AppendLine();
                sb.AppendLine("Command FDU:");
                sb.AppendLine($"  Command: {fdu.Command.CommandName}");
                sb.AppendLine($"  Command Type: 0x{fdu.Command.CommandType:X2}");
                sb.AppendLine($"  Defined By: {fdu.Command.Source}");
                // The CRC and the two raw payload lines are left out when their text is null or
                // empty, instead of printing an empty value.
                if (!string.IsNullOrEmpty(fdu.Command.CrcText))
                {
                    sb.AppendLine($"  CRC: {fdu.Command.CrcText}");
                }
                foreach (var field in fdu.Command.Fields)
                {
                    sb.AppendLine($"  {field.Label}: {field.Value}");
                }
                if (!string.IsNullOrEmpty(fdu.Command.RawPayloadHex))
                {
                    sb.AppendLine($"  Raw Payload (hex): {fdu.Command.RawPayloadHex}");
                }
                if (!string.IsNullOrEmpty(fdu.Command.RawPayloadAscii))
                {
                    sb.AppendLine($"  Raw Payload (ASCII): {fdu.Command.RawPayloadAscii}");
                }
            }

            // In the file header block, the three TrKEK identifier parts (Cryptonet, EKMS ID,
            // Edition) each print only when non-empty. The hex identifier line is always printed.
            if (fdu.FileHeader != null)
            {
                sb.AppendLine();
                sb.AppendLine("File Header:");
                sb.AppendLine($"  Path: {fdu.FileHeader.Path}");
                sb.AppendLine($"  Path Length: {fdu.FileHeader.PathLength}");
                sb.AppendLine($"  Name: {fdu.FileHeader.Name}");
                sb.AppendLine($"  Name Length: {fdu.FileHeader.NameLength}");
                sb.AppendLine($"  File Type: {fdu.FileHeader.FileTypeDisplay}");
                sb.AppendLine($"  Encryption: {fdu.FileHeader.EncryptionFlagDisplay}");
                sb.AppendLine($"  TrKEK Identifier: {fdu.FileHeader.TrKEKIdentifierHex}");
                if (!string.IsNullOrEmpty(fdu.FileHeader.TrKEKIdentifierCryptonet))
                    sb.AppendLine($"  Cryptonet: {fdu.FileHeader.TrKEKIdentifierCryptonet}");
                if (!string.IsNullOrEmpty(fdu.FileHeader.TrKEKIdentifierEkmsId))
                    sb.AppendLine($"  EKMS ID: {fdu.FileHeader.TrKEKIdentifierEkmsId}");
                if (!string.IsNullOrEmpty(fdu.FileHeader.TrKEKIdentifierEdition))
                    sb.AppendLine($"  TrKEK Edition: {fdu.FileHeader.TrKEKIdentifierEdition}");
            }

            // Both the Has flag and a non-null tag object are required. If either is missing, the
            // whole DS-100-1 section is skipped.
            if (fdu.HasDS100_1Tag && fdu.DS100_1Tag != null)
            {
                var ds1001 = fdu.DS100_1Tag;
                sb.AppendLine();
                sb.AppendLine("DS-100-1 Tag:");
                sb.AppendLine($"  Short Title: {ds1001.ShortTitle}");
                sb.AppendLine($"  Edition: {ds1001.Edition}");
                sb.AppendLine($"  Segment Number: {ds1001.SegmentNumber}");
                sb.AppendLine($"  Register Number: {ds1001.RegisterNumber}");
                sb.AppendLine($"  Ownership: {FormatOwnership(ds1001.Ownership)}");
                sb.AppendLine($"  Caveat: {FormatCaveat(ds1001.Caveat)}");
                // Boolean flags are shown as labels. FormatType true reads "1 (DS-100-1)" and
                // false reads "0".
                sb.AppendLine($"  Format Type: {(ds1001.FormatType ? "1 (DS-100-1)" : "0")}");
                sb.AppendLine($"  Text Present: {(ds1001.TextPresent ? "Yes" : "No")}");
                sb.AppendLine($"  Text Indicator Bit 119: {(ds1001.TextIndicatorBit119 ? "1" : "0")}");
                sb.AppendLine($"  Use: 0x{ds1001.Use:X1}");
                sb.AppendLine($"  Classification: 0x{ds1001.Classification:X1}");
                sb.AppendLine($"  Use Expansion: {ds1001.UseExpansion}");
                sb.AppendLine($"  Classification Expansion: {ds1001.ClassificationExpansion}");
                // The parity byte is printed with a suffix chosen by ParityError: " (MISMATCH)"
                // when it is set, " (valid)" otherwise.
                sb.AppendLine($"  Parity: 0x{ds1001.Parity:X2}{(ds1001.ParityError ? " (MISMATCH)" : " (valid)")}");
                // TextID and KeyMaterial belong to the FDU, not the tag, but they are listed
                // inside this section. Key material prints only its byte count, and only when
                // there is at least one byte.
                if (!string.IsNullOrEmpty(fdu.TextID))
                    sb.AppendLine($"  TextID: {fdu.TextID}");
                if (fdu.KeyMaterial != null && fdu.KeyMaterial.Length > 0)
                    sb.AppendLine($"  Key Material: {fdu.KeyMaterial.Length} bytes");

                // The Field Errors heading prints only when the tag recorded at least one field
                // error. Each error then prints as "name: message".
                if (ds1001.FieldErrors.Count > 0)
                {
                    sb.AppendLine("  Field Errors:");
                    foreach (var fe in ds1001.FieldErrors)
                        sb.AppendLine($"    {fe.FieldName}: {fe.ErrorMessage}");
                }
            }

            // Like the DS-100-1 check, the TR section needs both the flag and a non-null tag. Its
            // mini-tag and extension tag fields print in two sub-blocks.
            if (fdu.HasTRTag && fdu.TRTag != null)
            {
                var tr = fdu.TRTag;
                sb.AppendLine();
                sb.AppendLine("TR Tag:");
                sb.AppendLine("  Mini-Tag:");
                sb.AppendLine($"    Internal TR Key ID: 0x{tr.InternalTRKeyId:X8}");
                sb.AppendLine($"    Key Function: 0x{tr.KeyFunction:X2}");
                sb.AppendLine($"    Classification: 0x{tr.Classification:X2}");
                sb.AppendLine($"    Compartment: 0x{tr.Compartment:X2}");
                sb.AppendLine($"    CEA Affiliation: 0x{tr.CEAAffiliation:X2}");
                sb.AppendLine($"    Waveform Affiliation: 0x{tr.WaveformAffiliation:X2}");
                sb.AppendLine($"    Key Slot Reference ID: 0x{tr.KeySlotReferenceId:X8}");
                sb.AppendLine($"    Update Method: 0x{tr.UpdateMethod:X1}");
                sb.AppendLine($"    Update Rule: 0x{tr.UpdateRule:X1}");
                sb.AppendLine($"    Update Count: {tr.UpdateCount}");
                sb.AppendLine($"    Mini-Tag CRC: 0x{tr.MiniTagCrc:X4}");

                sb.AppendLine("  Extension Tag:");
                sb.AppendLine($"    Source Tag Data Format: {tr.SourceTagDataFormatName}");
                sb.AppendLine($"    Waveform Instance ID: {tr.WaveformInstanceId}");
                sb.AppendLine($"    ECU KEK ID: 0x{tr.EcuKekId:X8}");
                sb.AppendLine($"    Short Title: {tr.ShortTitle}");
                sb.AppendLine($"    External EKMS Key ID: {tr.ExternalEkmsKeyId}");
                sb.AppendLine($"    Edition: {tr.Edition}");
                sb.AppendLine($"    Register: {tr.Register}");
                sb.AppendLine($"    Segment Number: {tr.SegmentNumber}");
                sb.AppendLine($"    Text Field: {tr.TextField}");
                sb.AppendLine($"    Key Effectivity Start Time: {tr.KeyEffectivityStartTimeFormatted}");
                sb.AppendLine($"    Crypto Period: {tr.CryptoPeriod}");
                sb.AppendLine($"    Control Method: 0x{tr.ControlMethod:X1}");
                sb.AppendLine($"    Overall CRC: 0x{tr.OverallCrc:X8}");
            }

            // The null check here is what lets AppendMidsJtrsTag use the null-forgiving operator
            // on the tag.
            if (fdu.HasMIDS_JTRSTag && fdu.MIDS_JTRSTag != null)
            {
                AppendMidsJtrsTag(sb, fdu);
            }

            // The DS-101 address prints only when it has a value. It is shown as two hex digits.
            if (fdu.DS101Address.HasValue)
            {
                sb.AppendLine();
                sb.AppendLine("DS-101 Address:");
                sb.AppendLine($"  Address: 0x{fdu.DS101Address.Value:X2}");
            }

            // Whether the AXID block appears depends only on FrameCount. StationID goes through
            // FormatHexBytes, so a missing station ID prints "(none)" instead of failing.
            if (fdu.FrameCount.HasValue)
            {
                sb.AppendLine();
                sb.AppendLine("AXID Information:");
                sb.AppendLine($"  Station ID: {FormatHexBytes(fdu.StationID)}");
                sb.AppendLine($"  Frame Count: {fdu.FrameCount.Value}");
                if (fdu.FixedID.HasValue)
                    sb.AppendLine($"  Fixed ID: 0x{fdu.FixedID.Value:X4}");
            }

            if (fdu.FieldSpecifierStartByte.HasValue)
            {
                sb.AppendLine();
                sb.AppendLine("Field Specifier:");
                sb.AppendLine($"  Start Byte: {fdu.FieldSpecifierStartByte.Value}");
                // A missing length prints as 0 when a start byte is present.
                sb.AppendLine($"  Length: {fdu.FieldSpecifierLength ?? 0}");
            }

            // The description line is shown only when a binary tag type was detected and the
            // description is non-empty.
            if (!string.IsNullOrEmpty(fdu.BinaryTagType))
            {
                sb.AppendLine();
                sb.AppendLine("Binary Tag:");
                sb.AppendLine($"  Detected Format: {fdu.BinaryTagType}");
                if (!string.IsNullOrEmpty(fdu.BinaryTagDescription))
                    sb.AppendLine($"  Description: {fdu.BinaryTagDescription}");
            }

            // Errors and Warnings are always printed, with "None" when a list is empty. Only
            // Errors is preceded by a blank line.
            sb.AppendLine();
            sb.AppendLine("Errors:");
            if (fdu.Errors.Count == 0)
                sb.AppendLine("  None");
            else
                foreach (var e in fdu.Errors)
                    sb.AppendLine($"  {e}");

            sb.AppendLine("Warnings:");
            if (fdu.Warnings.Count == 0)
                sb.AppendLine("  None");
            else
                foreach (var w in fdu.Warnings)
                    sb.AppendLine($"  {w}");

            // The hex dump comes last and is produced entirely by the model's own ToHexDump.
            sb.AppendLine("Hex Dump:");
            sb.AppendLine(fdu.ToHexDump());

            return sb.ToString();
        }

        /// <summary>
        /// Writes the control tag and extension tag fields, then a radio validity block. A new
        /// MIDSJTRSTagValidityService is created on every call. It checks the same tag for KOR89
        /// and KOR2526, and each result line prints its status icon and text.
        /// </summary>
        private static void AppendMidsJtrsTag(StringBuilder sb, FDU fdu)
        {
            var ct = fdu.MIDS_JTRSTag!.ControlTag;
            var et = fdu.MIDS_JTRSTag.ExtensionTag;

            sb.AppendLine();
            sb.AppendLine("MIDS JTRS Tag:");
            sb.AppendLine("  Control Tag:");
            sb.AppendLine($"    Internal JTRS Key ID: 0x{ct.InternalJTRSKeyID:X8}");
            sb.AppendLine($"    Key Function: {ct.KeyFunctionValue}");
            sb.AppendLine($"    Classification: 0x{ct.Classification:X2}");
            sb.AppendLine($"    Compartment: 0x{ct.Compartment:X2}");
            sb.AppendLine($"    CEA Affiliation: 0x{ct.CEAAffiliation:X2}");
            sb.AppendLine($"    Waveform Affiliation: 0x{ct.WaveformAffiliation:X2}");
            sb.AppendLine($"    Waveform Instance ID: {ct.WaveformInstanceID}");
            sb.AppendLine($"    Key Slot Reference ID: {ct.KeySlotReferenceID}");
            sb.AppendLine($"    Start Time: {ct.StartTimeFormatted}");
            // KeyEffectivity may be null. The null-conditional access then interpolates as empty
            // text, so the Crypto Period and Control Method labels print with no value.
            sb.AppendLine($"    Crypto Period: {ct.KeyEffectivity?.CryptoPeriodValue}");
            sb.AppendLine($"    Control Method: {ct.KeyEffectivity?.ControlMethodValue}");
            sb.AppendLine($"    Update Method: 0x{ct.UpdateMethod:X1}");
            sb.AppendLine($"    Update Rule: 0x{ct.UpdateRule:X1}");
            sb.AppendLine($"    Update Count: {ct.UpdateCount}");
            sb.AppendLine($"    Control Tag CRC: 0x{ct.ControlTagCRC:X4}");

            sb.AppendLine("  Extension Tag:");
            sb.AppendLine($"    Internal JTRS Key ID: 0x{et.InternalJTRSKeyID:X8}");
            sb.AppendLine($"    Source Tag Data Format Type: {et.SourceTagDataFormatTypeValue}");
            sb.AppendLine($"    ECU KEK ID: 0x{et.ECUKEKID:X8}");
            sb.AppendLine($"    Short Title: {et.ShortTitle}");
            sb.AppendLine($"    Edition: {et.Edition}");
            sb.AppendLine($"    Register: {et.Register}");
            sb.AppendLine($"    Segment Number: {et.SegmentNumber}");
            sb.AppendLine($"    DS-100-1 Text Field: {et.TagDS1001TextField}");
            sb.AppendLine($"    Overall Tag CRC: 0x{et.OverallTagCRC:X8}");

            var validityService = new MIDSJTRSTagValidityService();
            RadioValidityResult v89 = validityService.ValidateForRadio(fdu.MIDS_JTRSTag, RadioType.KOR89);
            RadioValidityResult v2526 = validityService.ValidateForRadio(fdu.MIDS_JTRSTag, RadioType.KOR2526);
            sb.AppendLine($"  Radio Validity:");
            // The " - reason" suffix is added only when Reason is non-empty, so a result with no
            // reason ends at the status text.
            sb.AppendLine($"    KOR-8/9/9X: {v89.StatusIcon} {v89.StatusText}{(string.IsNullOrEmpty(v89.Reason) ? "" : " - " + v89.Reason)}");
            sb.AppendLine($"    KOR-25/26A: {v2526.StatusIcon} {v2526.StatusText}{(string.IsNullOrEmpty(v2526.Reason) ? "" : " - " + v2526.Reason)}");
        }

        /// <summary>
        /// Maps ownership codes 0 through 4 to names. Any other value, including negatives, prints
        /// as "Unknown" next to the raw number, for example "7 (Unknown)".
        /// </summary>
        private static string FormatOwnership(int ownership) =>
            $"{ownership} ({(ownership == 0 ? "N/A" : ownership == 1 ? "NATO" : ownership == 2 ? "National" : ownership == 3 ? "NATO/National" : ownership == 4 ? "Other" : "Unknown")})";

        /// <summary>
        /// Maps caveat codes 0 through 3 to names. Any other value prints as "Unknown", for example
        /// "5 (Unknown)".
        /// </summary>
        private static string FormatCaveat(int caveat) =>
            $"{caveat} ({(caveat == 0 ? "CRYPTO" : caveat == 1 ? "RELIDO" : caveat == 2 ? "COMSEC" : caveat == 3 ? "Other" : "Unknown")})";

        /// <summary>
        /// Both null and empty arrays print "(none)". Otherwise each byte becomes two uppercase hex
        /// digits separated by spaces, so {0x0A, 0xFF} prints "0A FF".
        /// </summary>
        private static string FormatHexBytes(byte[]? bytes) =>
            bytes == null || bytes.Length == 0 ? "(none)" : string.Join(" ", bytes.Select(b => b.ToString("X2")));
    }
}
