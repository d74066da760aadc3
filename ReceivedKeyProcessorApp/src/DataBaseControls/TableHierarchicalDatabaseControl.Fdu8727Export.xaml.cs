/*
 * Builds export output for the current tree selection: a binary key file assembled from framed
 * records, a text report, and a time-stamped file name. GetSegmentsToExport chooses the segments
 * from either the multi-selection fields or the single selected item. The binary path writes one
 * header record, then one key-data record per segment in ascending Number order, then an end
 * record. Each key-data record carries a 32-byte tag that is packed bit by bit from the title,
 * edition name and segment number and closed with a CRC byte. The two-byte record prefixes switch
 * on whether the export type is exactly "Issue".
 */
using Microsoft.Win32;
using ReceivedKeyProcessorApp.Application.Interfaces;
using ReceivedKeyProcessorApp.Application.ViewModels;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    /// <summary>
    /// Interaction logic for TableHierarchicalDatabaseControl.xaml
    /// </summary>
    public partial class TableHierarchicalDatabaseControl : UserControl
    {
        /// <summary>
        /// Returns an empty array, with no header or end record, when there are no segments;
        /// otherwise it returns header, key records and end record joined in that order.
        /// </summary>
        private byte[] Generate8727Content(string exportType)
        {
            var result = new List<byte>();
            // The comparison is exact and case-sensitive, so any other string, including "issue",
            // selects the variant whose record prefixes start with 0x01.
            bool isIssueFormat = exportType == "Issue";

            var segmentsToExport = GetSegmentsToExport();
            if (segmentsToExport == null || !segmentsToExport.Any())
            {
                return Array.Empty<byte>();
            }

            result.AddRange(CreateFileHeaderFDU(isIssueFormat));

            // Sorting here keeps the output order independent of the order the selection was made
            // in; segments with equal Number keep their relative order, because OrderBy is stable.
            foreach (var segment in segmentsToExport.OrderBy(s => s.Number))
            {
                var keyDataFDU = CreateKeyDataFDU(segment, isIssueFormat);
                result.AddRange(keyDataFDU);
            }

            result.AddRange(CreateEndOfFileFDU(isIssueFormat));
            return result.ToArray();
        }

        /// <summary>
        /// Produces "&lt;tag&gt;_&lt;yyyyMMdd_HHmmss&gt;" from local time, with no extension. The
        /// tag comes from the first source that applies: selected short-title IDs, then selected
        /// editions, then selected segments, then the single selected item.
        /// </summary>
        private string GenerateExportFileName(string format, string exportType)
        {
            string tag = "Unknown";

            if (_selectedShortTitleIds.Count > 0)
            {
                // Takes the first match in _shortTitles order, not in selection order. If none of
                // the selected IDs is found, the tag stays "Unknown" and the later branches are
                // not tried.
                var selectedShortTitle = _shortTitles.FirstOrDefault(st => _selectedShortTitleIds.Contains(st.ShortTitleId));
                if (selectedShortTitle != null)
                {
                    tag = selectedShortTitle.NationalShortTitle;
                }
            }
            else if (_selectedEditions.Count > 0)
            {
                var edition = _selectedEditions.First();
                tag = edition.ShortTitle?.NationalShortTitle ?? "Unknown";
            }
            else if (_selectedSegments.Count > 0)
            {
                var segment = _selectedSegments.First();
                tag = segment.Edition?.ShortTitle?.NationalShortTitle ?? "Unknown";
            }
            else if (_selectedItem is ShortTitle st)
            {
                tag = st.NationalShortTitle;
            }
            else if (_selectedItem is Edition ed)
            {
                tag = ed.ShortTitle?.NationalShortTitle ?? "Unknown";
            }
            else if (_selectedItem is Segment sg)
            {
                tag = sg.Edition?.ShortTitle?.NationalShortTitle ?? "Unknown";
            }

            // Only spaces are replaced, so a title "KEY LIST" gives the prefix "KEY_LIST"; other
            // characters pass through unchanged.
            var safeTag = tag.Replace(" ", "_");
            var dateTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            return $"{safeTag}_{dateTime}";
        }

        /// <summary>
        /// Produces the same byte sequence as Generate8727Content for the same export type and
        /// selection.
        /// </summary>
        private byte[] GenerateKeyFDUBinaryContent(string exportType)
        {
            var result = new List<byte>();
            bool isIssueFormat = exportType == "Issue";

            var segmentsToExport = GetSegmentsToExport();
            if (segmentsToExport == null || !segmentsToExport.Any())
            {
                return Array.Empty<byte>();
            }

            result.AddRange(CreateFileHeaderFDU(isIssueFormat));

            foreach (var segment in segmentsToExport.OrderBy(s => s.Number))
            {
                var keyDataFDU = CreateKeyDataFDU(segment, isIssueFormat);
                result.AddRange(keyDataFDU);
            }

            result.AddRange(CreateEndOfFileFDU(isIssueFormat));
            return result.ToArray();
        }

        /// <summary>
        /// Never returns null here; an empty list means nothing is selected that resolves to
        /// segments. A non-empty multi-selection wins over the single selected item, and the item's
        /// type flag and its runtime type must both match.
        /// </summary>
        private List<Segment> GetSegmentsToExport()
        {
            var result = new List<Segment>();

            if (_selectedSegments != null && _selectedSegments.Any())
            {
                result.AddRange(_selectedSegments);
                return result;
            }

            // For a short title, segments are gathered from each of its editions in edition order.
            // The callers then sort them by Number, so segments from different editions may
            // interleave.
            if (_selectedItemType == SelectedItemType.ShortTitle && _selectedItem is ShortTitle shortTitle)
            {
                if (shortTitle.Edition != null)
                {
                    foreach (var ed in shortTitle.Edition)
                    {
                        if (ed.Segment != null)
                            result.AddRange(ed.Segment);
                    }
                }
            }
            else if (_selectedItemType == SelectedItemType.Edition && _selectedItem is Edition edition)
            {
                if (edition.Segment != null)
                    result.AddRange(edition.Segment);
            }
            else if (_selectedItemType == SelectedItemType.Segment && _selectedItem is Segment segment)
            {
                result.Add(segment);
            }

            return result;
        }

        /// <summary>
        /// Lays out two prefix bytes, a two-byte big-endian length, a 0x00 byte, a length-prefixed
        /// "KEYS.DAT", the bytes 0x01 0x00, and 16 zero bytes.
        /// </summary>
        private byte[] CreateFileHeaderFDU(bool isIssue)
        {
            var bytes = new List<byte>();

            var messageType = isIssue ? new byte[] { 0x02, 0x90 } : new byte[] { 0x01, 0x90 };
            bytes.AddRange(messageType);

            // The length is reserved as two zero bytes and filled in once the body is complete. It
            // counts only the bytes after the length field: 1 + 1 + 8 + 2 + 16 = 28, so it is
            // written as 0x00 0x1C and the record is 32 bytes long.
            int lengthPos = bytes.Count;
            bytes.AddRange(new byte[] { 0x00, 0x00 });

            bytes.Add(0x00);
            var filename = "KEYS.DAT";
            // A single length byte is enough because the name is a fixed 8 characters.
            bytes.Add((byte)filename.Length);
            bytes.AddRange(Encoding.ASCII.GetBytes(filename));

            bytes.Add(0x01);
            bytes.Add(0x00);

            bytes.AddRange(new byte[16]);

            int actualLength = bytes.Count - (lengthPos + 2);
            bytes[lengthPos] = (byte)((actualLength >> 8) & 0xFF);
            bytes[lengthPos + 1] = (byte)(actualLength & 0xFF);

            return bytes.ToArray();
        }

        /// <summary>
        /// Body is the 32-byte tag followed by the key, padded or cut to keySize. With the default
        /// size of 32 the length field is 64 (0x00 0x40) and the record is 68 bytes.
        /// </summary>
        private byte[] CreateKeyDataFDU(Segment segment, bool isIssue)
        {
            var bytes = new List<byte>();

            var messageType = isIssue ? new byte[] { 0x02, 0xB0 } : new byte[] { 0x01, 0xB0 };
            bytes.AddRange(messageType);

            int lengthPos = bytes.Count;
            bytes.AddRange(new byte[] { 0x00, 0x00 });

            var ds100Tag = CreateDS100Tag(segment);

            var keyData = new List<byte>();
            keyData.AddRange(ds100Tag);

            // A non-positive EncryptedKeySize falls back to 32 bytes, which also sets the size of
            // the all-zero key used when no key is stored.
            int keySize = segment.EncryptedKeySize > 0 ? segment.EncryptedKeySize : 32;
            byte[] keyBytes;
            if (!string.IsNullOrEmpty(segment.EncryptedKey))
            {
                // Invalid Base64 stops the export with an error naming the segment, so no
                // substitute key is written.
                try
                {
                    keyBytes = Convert.FromBase64String(segment.EncryptedKey);
                }
                catch (FormatException ex)
                {
                    throw new InvalidOperationException($"Segment {segment.Number} has an encrypted key that is not valid Base64.", ex);
                }
            }
            else
            {
                keyBytes = new byte[keySize];
            }

            // A decoded key that is too short is padded with trailing zeros, and one that is too
            // long is cut off. For example, 16 decoded bytes with keySize 32 become those 16 bytes
            // followed by 16 zeros.
            if (keyBytes.Length != keySize)
            {
                var resized = new byte[keySize];
                Array.Copy(keyBytes, resized, Math.Min(keyBytes.Length, keySize));
                keyBytes = resized;
            }

            keyData.AddRange(keyBytes);

            bytes.AddRange(keyData);

            // The length is split big-endian into two bytes, so it is only exact up to 65535.
            int actualLength = bytes.Count - (lengthPos + 2);
            bytes[lengthPos] = (byte)((actualLength >> 8) & 0xFF);
            bytes[lengthPos + 1] = (byte)(actualLength & 0xFF);

            return bytes.ToArray();
        }

        /// <summary>
        /// Public entry point that returns the same tag CreateDS100Tag builds, so callers outside
        /// the control can get it without a full export.
        /// </summary>
        public byte[] CreateDS100TagMethod(Segment segment)
        {
            return CreateDS100Tag(segment);
        }

        /// <summary>
        /// Builds a 256-bit tag in a bool array and then packs it into 32 bytes. Bits 0–149 hold
        /// the title except for a fixed run at 114–119, bits 150–185 the edition name, 186–187
        /// fixed, 188–223 a zero field, 224–231 the segment number, and 232–247 fixed. Byte 31
        /// holds the CRC.
        /// </summary>
        private byte[] CreateDS100Tag(Segment segment)
        {
            var bytes = new byte[32];
            var bits = new bool[256];

            var appTitle = segment.Edition?.ShortTitle?.NationalShortTitle ?? "UNKNOWN";
            // Forces exactly 24 characters: longer titles are cut, and shorter ones are padded
            // with NULs that encode as 000000. Because of this, titleBits always has 144 entries.
            appTitle = appTitle.PadRight(24, '\0').Substring(0, 24);
            var titleBits = Encode6BitASCII(appTitle);
            // The 144 title bits are split around the fixed run: the first 114 go to bits 0–113
            // and the remaining 30 go to bits 120–149.
            for (int i = 0; i < Math.Min(114, titleBits.Count); i++) bits[i] = titleBits[i];
            for (int i = 0; i < Math.Min(30, titleBits.Count - 114); i++) bits[120 + i] = titleBits[114 + i];

            // Sets the fixed run in bits 114–119 to 0,1,0,1,1,1.
            bits[114] = false;
            bits[116] = false;
            bits[117] = true;
            bits[115] = true;
            bits[118] = true;
            bits[119] = true;

            var editionTitle = segment.Edition?.EditionName ?? "UNKNOWN";
            // Six characters of six bits each fill exactly the 36 bits from 150 to 185. A missing
            // edition name is encoded as "UNKNOW", because "UNKNOWN" is cut to six characters.
            editionTitle = editionTitle.PadRight(6, '\0').Substring(0, 6);
            var editionBits = Encode6BitASCII(editionTitle);
            for (int i = 0; i < Math.Min(36, editionBits.Count); i++) bits[150 + i] = editionBits[i];

            bits[186] = false;
            bits[187] = true;

            long edVal = 0;
            for (int i = 0; i < 36; i++) bits[188 + i] = ((edVal >> (35 - i)) & 1) == 1;

            // Only the low 8 bits of Number are kept, written MSB first. For example, 300 & 0xFF =
            // 44, written as 00101100.
            byte segmentNum = (byte)(segment.Number & 0xFF);
            for (int i = 0; i < 8; i++) bits[224 + i] = ((segmentNum >> (7 - i)) & 1) == 1;

            // Sets the fixed pattern 0110001 in bits 232–238. Bits 239–247 stay clear, and byte 31
            // is then left for the CRC.
            bits[232] = false;
            bits[233] = true;
            bits[234] = true;
            bits[235] = false;
            bits[236] = false;
            bits[237] = false;
            bits[238] = true;

            for (int i = 0; i < 5; i++) bits[239 + i] = false;
            for (int i = 0; i < 4; i++) bits[244 + i] = false;

            // Packs bits MSB-first: bit i goes to byte i/8 at position 7-(i%8). For example, bit
            // 10 sets mask 0x20 in byte 1.
            for (int i = 0; i < 256; i++)
            {
                int byteIdx = i / 8;
                int bitIdx = 7 - (i % 8);
                if (bits[i]) bytes[byteIdx] |= (byte)(1 << bitIdx);
            }

            // The CRC covers the first 248 bits, which are bytes 0–30, so it must run after
            // packing and before byte 31 is written.
            byte crc = CalculateCRC8(bytes, 0, 248);
            bytes[31] = crc;

            // Only the first 16 bytes are logged, to debug output.
            System.Diagnostics.Debug.WriteLine($"CreateDS100Tag: Tag bytes: {BitConverter.ToString(bytes, 0, 16)}");
            return bytes;
        }

        /// <summary>
        /// Returns six bits per character, most significant bit first, so the length is always 6 ×
        /// text.Length.
        /// </summary>
        private List<bool> Encode6BitASCII(string text)
        {
            var bits = new List<bool>();
            foreach (char c in text)
            {
                var sixBits = EncodeCharTo6Bit(c);
                bits.AddRange(sixBits);
            }
            return bits;
        }

        /// <summary>
        /// Maps characters to 6-bit codes. 'A'–'Z' give 1–26, "[\]^_" give 27–31, and space through
        /// '?' give 32–63. NUL and any unlisted character, including lowercase letters, give 0.
        /// </summary>
        private List<bool> EncodeCharTo6Bit(char c)
        {
            var result = new List<bool>();
            byte val;
            if (c == '\0') val = 0;
            else if (c == ' ') val = 32;
            else if (c == '!') val = 33;
            else if (c == '"') val = 34;
            else if (c == '#') val = 35;
            else if (c == '$') val = 36;
            else if (c == '%') val = 37;
            else if (c == '&') val = 38;
            else if (c == '\'') val = 39;
            else if (c == '(') val = 40;
            else if (c == ')') val = 41;
            else if (c == '*') val = 42;
            else if (c == '+') val = 43;
            else if (c == ',') val = 44;
            else if (c == '-') val = 45;
            else if (c == '.') val = 46;
            else if (c == '/') val = 47;
            else if (c == '0') val = 48;
            else if (c == '1') val = 49;
            else if (c == '2') val = 50;
            else if (c == '3') val = 51;
            else if (c == '4') val = 52;
            else if (c == '5') val = 53;
            else if (c == '6') val = 54;
            else if (c == '7') val = 55;
            else if (c == '8') val = 56;
            else if (c == '9') val = 57;
            else if (c == ':') val = 58;
            else if (c == ';') val = 59;
            else if (c == '<') val = 60;
            else if (c == '=') val = 61;
            else if (c == '>') val = 62;
            else if (c == '?') val = 63;
            else if (c == 'A') val = 1;
            else if (c == 'B') val = 2;
            else if (c == 'C') val = 3;
            else if (c == 'D') val = 4;
            else if (c == 'E') val = 5;
            else if (c == 'F') val = 6;
            else if (c == 'G') val = 7;
            else if (c == 'H') val = 8;
            else if (c == 'I') val = 9;
            else if (c == 'J') val = 10;
            else if (c == 'K') val = 11;
            else if (c == 'L') val = 12;
            else if (c == 'M') val = 13;
            else if (c == 'N') val = 14;
            else if (c == 'O') val = 15;
            else if (c == 'P') val = 16;
            else if (c == 'Q') val = 17;
            else if (c == 'R') val = 18;
            else if (c == 'S') val = 19;
            else if (c == 'T') val = 20;
            else if (c == 'U') val = 21;
            else if (c == 'V') val = 22;
            else if (c == 'W') val = 23;
            else if (c == 'X') val = 24;
            else if (c == 'Y') val = 25;
            else if (c == 'Z') val = 26;
            else if (c == '[') val = 27;
            else if (c == '\\') val = 28;
            else if (c == ']') val = 29;
            else if (c == '^') val = 30;
            else if (c == '_') val = 31;
            else val = 0;
            // Emits bit 5 down to bit 0. For example, 'A' = 1 gives 000001 and '0' = 48 gives
            // 110000.
            for (int i = 5; i >= 0; i--)
                result.Add((val & (1 << i)) != 0);
            return result;
        }

        private void SetBit(byte[] bytes, int bitIndex, bool value)
        {
            int byteIndex = bitIndex / 8;
            int bitPos = 7 - (bitIndex % 8);
            if (byteIndex < bytes.Length)
            {
                if (value)
                    bytes[byteIndex] |= (byte)(1 << bitPos);
                else
                    bytes[byteIndex] &= (byte)(~(1 << bitPos));
            }
        }

        /// <summary>
        /// Bitwise CRC-8 that starts from 0 and reads the given bit range MSB-first. Bits past the
        /// end of the array are treated as 0, and the result is the bitwise complement of the final
        /// register.
        /// </summary>
        private byte CalculateCRC8(byte[] data, int startBit, int length)
        {
            byte crc = 0;
            for (int i = startBit; i < startBit + length; i++)
            {
                int byteIdx = i / 8;
                int bitPos = 7 - (i % 8);

                bool dataBit = byteIdx < data.Length && (data[byteIdx] & (1 << bitPos)) != 0;
                bool crcMsb = (crc & 0x80) != 0;

                crc = (byte)(crc << 1);

                // On each step the register shifts left, and 0x85 is XORed in when the incoming
                // data bit differs from the register's previous top bit.
                if (dataBit != crcMsb)
                {
                    crc ^= 0x85;
                }
            }

            return (byte)~crc;
        }

        /// <summary>
        /// Four bytes: two prefix bytes followed by a zero length, because this record has no body.
        /// </summary>
        private byte[] CreateEndOfFileFDU(bool isIssue)
        {
            var bytes = new List<byte>();

            var messageType = isIssue ? new byte[] { 0x02, 0x98 } : new byte[] { 0x01, 0x98 };
            bytes.AddRange(messageType);

            bytes.AddRange(new byte[] { 0x00, 0x00 });

            return bytes.ToArray();
        }

        /// <summary>
        /// Builds a plain-text report from _selectedItemType and _selectedItem only. When the
        /// selection matches neither the ShortTitle, Edition nor Segment case, only the heading and
        /// timestamp lines are returned.
        /// </summary>
        private string GenerateTextContent(string exportType)
        {
            var result = "Hierarchical Database Export\n";
            result += $"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n\n";

            switch (_selectedItemType)
            {
                case SelectedItemType.ShortTitle when _selectedItem is ShortTitle st:
                    result += $"Short Title: {st.NationalShortTitle}\n";
                    result += $"Material Type: {st.MaterialType}\n";
                    result += $"Short Title ID: {st.ShortTitleId}\n";
                    if (st.Edition != null)
                    {
                        // Editions go through SortEditions, while segments inside each edition are
                        // listed by ascending Number.
                        foreach (var edition in SortEditions(st.Edition ?? new List<Edition>()))
                        {
                            result += $"\n  Edition: {edition.EditionName}\n";
                            result += $"  ALC: {edition.ALC}\n";
                            result += $"  Classification: {edition.Classification}\n";
                            result += $"  NATO Ownership: {edition.NATOOwnership}\n";
                            result += $"  Key Use: {edition.KeyUse}\n";
                            result += $"  Effective Date: {edition.EffectiveDate}\n";
                            result += $"  Supersession Date: {edition.SupersessionDate}\n";
                            result += $"  Register: {edition.Register}\n";

                            if (edition.Segment != null)
                            {
                                foreach (var segment in edition.Segment.OrderBy(s => s.Number))
                                {
                                    result += $"\n    Segment {segment.Number}\n";
                                    result += $"    UID: {segment.UID}\n";
                                    result += $"    Key Source: {segment.KeySource}\n";
                                    result += $"    Key Status: {segment.KeyStatus}\n";
                                    result += $"    Text ID: {segment.TextID}\n";
                                }
                            }
                        }
                    }
                    break;
                case SelectedItemType.Edition when _selectedItem is Edition edition:
                    result += $"Edition: {edition.EditionName}\n";
                    result += $"ALC: {edition.ALC}\n";
                    result += $"Classification: {edition.Classification}\n";
                    result += $"NATO Ownership: {edition.NATOOwnership}\n";
                    result += $"Key Use: {edition.KeyUse}\n";
                    result += $"Effective Date: {edition.EffectiveDate}\n";
                    result += $"Supersession Date: {edition.SupersessionDate}\n";
                    result += $"Register: {edition.Register}\n";
                    if (edition.Segment != null)
                    {
                        foreach (var segment in edition.Segment.OrderBy(s => s.Number))
                        {
                            result += $"\n  Segment {segment.Number}\n";
                            result += $"  UID: {segment.UID}\n";
                            result += $"  Key Source: {segment.KeySource}\n";
                            result += $"  Key Status: {segment.KeyStatus}\n";
                            result += $"  Text ID: {segment.TextID}\n";
                        }
                    }
                    break;
                // The single-segment report uses TextID as its heading and adds key type, number
                // and segment dates, which the nested listings leave out.
                case SelectedItemType.Segment when _selectedItem is Segment segment:
                    result += $"Segment: {segment.TextID}\n";
                    result += $"UID: {segment.UID}\n";
                    result += $"Key Source: {segment.KeySource}\n";
                    result += $"Key Status: {segment.KeyStatus}\n";
                    result += $"Key Type: {segment.KeyType}\n";
                    result += $"Number: {segment.Number}\n";
                    result += $"Segment Effective Date: {segment.SegmentEffectiveDate}\n";
                    result += $"Segment Expiration Date: {segment.SegmentExpirationDate}\n";
                    break;
            }

            return result;
        }

    }
}
