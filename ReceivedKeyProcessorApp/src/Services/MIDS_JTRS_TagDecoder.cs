/*
 * Packs, unpacks and checks a fixed 103-byte (824-bit) tag made of a control part and an extension
 * part. Decode and Encode both work on a bool-per-bit array in which bit 0 is the most significant
 * bit of byte 0, and they read or write the same fixed bit ranges through GetBitValue, SetBitValue
 * and the ASCII helpers, so the two layouts must be changed together. Encode writes the control
 * fields, then stores a CRC-16 over bits 0-287 at bit 288, then writes the extension fields and
 * stores a CRC-32 over bits 0-791 at bit 792. Verify recomputes both CRCs and checks the spare
 * fields. Only when those checks pass does it decode the tag and compare the ECU KEK ID with a
 * SHA-1 of the short title, edition and segment number.
 */
using System;
using System.Security.Cryptography;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Instances hold no state of their own, and the two CRC tables are static and only read after
    /// the type is initialised.
    /// </summary>
    public class MIDS_JTRS_TagDecoder
    {
        /// <summary>
        /// Calculates the ECU KEK ID using SHA-1 (Last 4 octets).
        /// </summary>
        public static uint CalculateECUKEKID(string shortTitle, string edition, int segmentNumber)
        {
            // The hash input is a fixed 31-octet, zero-filled buffer: title at offsets 0-23,
            // edition at 24-29 and segment at 30. Longer strings are cut off and shorter ones
            // leave zeros behind them. Encoding.ASCII turns any non-ASCII character into '?'
            // before hashing.
            byte[] hashInput = new byte[31];
            byte[] titleBytes = System.Text.Encoding.ASCII.GetBytes(shortTitle ?? string.Empty);
            byte[] editionBytes = System.Text.Encoding.ASCII.GetBytes(edition ?? string.Empty);

            // Short Title 24 octets, Edition 6 octets, Segment Number 1 octet = 31 octets total
            Array.Copy(titleBytes, 0, hashInput, 0, Math.Min(titleBytes.Length, 24));
            Array.Copy(editionBytes, 0, hashInput, 24, Math.Min(editionBytes.Length, 6));
            // Only the low 8 bits of the segment number are hashed, so 257 hashes the same as 1.
            hashInput[30] = (byte)(segmentNumber & 0xFF);

            // SHA-1 yields 20 bytes, and indices 16-19 are its last four. A hash ending 0A 0B 0C
            // 0D gives 0x0A0B0C0D.
            byte[] hash = SHA1.HashData(hashInput);
            // Last 4 octets (big endian)
            return ((uint)hash[16] << 24) | ((uint)hash[17] << 16) | ((uint)hash[18] << 8) | hash[19];
        }

        /// <summary>
        /// Validates the ECU KEK ID according to the specification.
        /// </summary>
        public static (bool isValid, string message) ValidateECUKEKID(MIDS_JTRS_Tag tag)
        {
            // A zero ID is accepted without hashing, so a tag with no ECU KEK never fails this
            // check.
            if (tag.ExtensionTag.ECUKEKID == 0x00000000)
            {
                return (true, "ECU KEK ID is 0x00000000 (Red Key - No ECU KEK)");
            }

            // Decode strips trailing nulls from the title and edition, and CalculateECUKEKID pads
            // with zeros again, so a zero-padded field on the wire hashes the same after a decode.
            uint calculatedKEKID = CalculateECUKEKID(
                tag.ExtensionTag.ShortTitle ?? string.Empty,
                tag.ExtensionTag.Edition ?? string.Empty,
                tag.ExtensionTag.SegmentNumber);

            if (calculatedKEKID != tag.ExtensionTag.ECUKEKID)
            {
                return (false, $"ECU KEK ID mismatch. Expected: 0x{calculatedKEKID:X8}, Found: 0x{tag.ExtensionTag.ECUKEKID:X8}");
            }

            return (true, "ECU KEK ID is valid");
        }

        // --- CRC Lookup Tables (Standard 256 entries each) ---
        private static readonly ushort[] Crc16Table = GenerateCrc16Table();
        /// <summary>
        /// Static initialisers run in textual order, and each table has 256 entries indexed by one
        /// byte value.
        /// </summary>
        private static readonly uint[] Crc32Table = GenerateCrc32Table();

        private static ushort[] GenerateCrc16Table()
        {
            // This is an MSB-first table. Entry i is the CRC of the single byte i with a zero
            // starting value.
            const ushort polynomial = 0x1021;
            ushort[] table = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                // The byte is placed in the top 8 bits and shifted left eight times. Whenever bit
                // 15 is set before a shift, the result is XORed with the polynomial.
                ushort crc = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
                {
                    crc = (crc & 0x8000) != 0
                        ? (ushort)((crc << 1) ^ polynomial)
                        : (ushort)(crc << 1);
                }
                table[i] = crc;
            }
            return table;
        }

        private static uint[] GenerateCrc32Table()
        {
            // This is the reflected, LSB-first form. Bits shift out to the right, and the
            // polynomial is applied when bit 0 is set.
            const uint polynomial = 0xEDB88320;
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (int j = 0; j < 8; j++)
                {
                    crc = (crc & 0x01) != 0
                        ? (crc >> 1) ^ polynomial
                        : crc >> 1;
                }
                table[i] = crc;
            }
            return table;
        }
        /// <summary>
        /// Decodes a 103-byte JTRS tag into MIDS_JTRS_Tag
        /// </summary>
        public MIDS_JTRS_Tag Decode(byte[] tagBytes)
        {
            // An invalid length throws here, whereas Verify reports the same condition as a false
            // result.
            if (tagBytes == null || tagBytes.Length != 103)
                throw new ArgumentException("MIDS JTRS tag must be exactly 103 bytes", nameof(tagBytes));

            var tag = new MIDS_JTRS_Tag();
            var extension = new MIDS_ExtensionTag();

            // Convert bytes to bits for proper bit-level decoding
            var bits = BytesToBits(tagBytes);

            // Control Tag fields
            tag.ControlTag.InternalJTRSKeyID = (uint)GetBitValue(bits, 0, 32);
            tag.ControlTag.Spare1 = (int)GetBitValue(bits, 32, 2);
            tag.ControlTag.KeyFunction = (int)GetBitValue(bits, 34, 6);
            tag.ControlTag.Spare2 = (int)GetBitValue(bits, 40, 2);
            tag.ControlTag.Classification = (int)GetBitValue(bits, 42, 6);
            tag.ControlTag.Compartment = (int)GetBitValue(bits, 48, 8);
            tag.ControlTag.CEAAffiliation = (int)GetBitValue(bits, 56, 8);
            // 128 bits give 16 characters of 8 bits each. Trailing nulls and spaces are removed,
            // so zero or space padding both decode to the bare text.
            tag.ControlTag.WaveformInstanceID = DecodeASCII(bits, 64, 128, 16);
            tag.ControlTag.KeySlotReferenceID = DecodeASCII(bits, 192, 32, 4);

            // Key Effectivity (40 bits: 32+4+4)
            tag.ControlTag.KeyEffectivity.StartTime = (uint)GetBitValue(bits, 224, 32);
            // The high nibble is the crypto period and the low nibble the control method. For
            // example, 0x63 gives period 6 and method 3.
            byte cryptoControlByte = (byte)GetBitValue(bits, 256, 8);
            tag.ControlTag.KeyEffectivity.CryptoPeriod = (cryptoControlByte >> 4) & 0x0F;
            tag.ControlTag.KeyEffectivity.ControlMethod = cryptoControlByte & 0x0F;

            tag.ControlTag.WaveformAffiliation = (int)GetBitValue(bits, 264, 8);
            tag.ControlTag.UpdateMethod = (int)GetBitValue(bits, 272, 4);
            tag.ControlTag.UpdateRule = (int)GetBitValue(bits, 276, 4);
            tag.ControlTag.UpdateCount = (int)GetBitValue(bits, 280, 8);
            // The stored CRCs are copied as read and are not checked here; Verify does that.
            tag.ControlTag.ControlTagCRC = (ushort)GetBitValue(bits, 288, 16);

            // Extension Tag fields
            extension.InternalJTRSKeyID = (uint)GetBitValue(bits, 304, 32);
            extension.Spare = (int)GetBitValue(bits, 336, 6);
            extension.SourceTagDataFormatType = (int)GetBitValue(bits, 342, 2);
            extension.ECUKEKID = (uint)GetBitValue(bits, 344, 32);
            extension.ShortTitle = DecodeASCII(bits, 376, 192, 24);

            // Edition is 6 x 8-bit characters (48 bits total)
            ulong editionBits = (ulong)GetBitValue(bits, 568, 48);
            extension.Edition = Decode8BitASCII(editionBits, 6);

            // The 36-bit register fits in a long, so it is never negative.
            extension.Register = GetBitValue(bits, 616, 36);
            extension.Spare3 = (int)GetBitValue(bits, 652, 4);
            extension.SegmentNumber = (int)GetBitValue(bits, 656, 8);
            extension.TagDS1001TextField = DecodeASCII(bits, 664, 128, 16);
            extension.OverallTagCRC = (uint)GetBitValue(bits, 792, 32);

            tag.ExtensionTag = extension;
            return tag;
        }
        /// <summary>
        /// Decodes a 48-bit Edition field where each character uses 8 bits.
        /// </summary>
        private string Decode8BitASCII(ulong value, int maxChars)
        {
            // Character i comes from bit offset (maxChars-1-i)*8. With 6 characters, i=0 uses bits
            // 40-47 of the value. Only trailing nulls are trimmed, not spaces.
            char[] chars = new char[maxChars];
            for (int i = 0; i < maxChars; i++)
            {
                int bitOffset = (maxChars - 1 - i) * 8;
                int charVal = (int)((value >> bitOffset) & 0xFF);
                chars[i] = (char)charVal;
            }
            return new string(chars).TrimEnd('\0');
        }

        /// <summary>
        /// Decodes an Edition field of 6-bit characters
        /// </summary>
        private string Decode6BitASCII(ulong value, int maxChars)
        {
            // Each 6-bit value from 32 to 63 maps to the same code point (space through '?').
            // Values below 32 become nulls, which are trimmed only when they are trailing.
            char[] chars = new char[maxChars];
            for (int i = 0; i < maxChars; i++)
            {
                // Each character is 6 bits. Most significant character is usually first.
                int bitOffset = (maxChars - 1 - i) * 6;
                int charVal = (int)((value >> bitOffset) & 0x3F);

                // ASCII 6-bit encoding: 0-31 are control, 32-63 are printable
                if (charVal < 32)
                {
                    chars[i] = '\0'; // Padding/Unused
                }
                else
                {
                    chars[i] = (char)charVal;
                }
            }
            return new string(chars).TrimEnd('\0');
        }

        /// <summary>
        /// Encodes a 48-bit Edition field where each character uses 8 bits.
        /// </summary>
        private ulong Encode8BitASCII(string value, int maxChars)
        {
            // Characters past maxChars are ignored. A null or short string leaves the remaining
            // low-order bytes as zero, which Decode8BitASCII trims away.
            ulong bits = 0;
            for (int i = 0; i < maxChars && value != null && i < value.Length; i++)
            {
                int bitOffset = (maxChars - 1 - i) * 8;
                char charVal = value[i];
                bits |= ((ulong)charVal << bitOffset);
            }
            return bits;
        }

        /// <summary>
        /// Encodes a string into an Edition field using 6-bit ASCII
        /// </summary>
        private ulong Encode6BitASCII(string value, int maxChars)
        {
            ulong bits = 0;
            for (int i = 0; i < maxChars && value != null && i < value.Length; i++)
            {
                int bitOffset = (maxChars - 1 - i) * 6;
                char charVal = value[i];

                // Map to 6-bit value. If char is > 63, it might be out of range, but for most
                // ASCII it'll be characters from 32 to 63 which stay the same.
                int mapped = charVal <= 63 ? (int)charVal : 63; // Truncate if too large
                bits |= ((ulong)mapped << bitOffset);
            }
            return bits;
        }

        /// <summary>
        /// Encodes a MIDS_JTRS_Tag into a 103-byte JTRS tag
        /// </summary>
        public byte[] Encode(MIDS_JTRS_Tag tag)
        {
            // A new bool array is all false, so any bit not written below, including the CRC slots
            // before they are computed, starts as zero.
            var bits = new bool[824]; // 103 * 8 = 824

            // Control Tag fields
            SetBitValue(bits, 0, 32, tag.ControlTag.InternalJTRSKeyID);
            SetBitValue(bits, 32, 2, tag.ControlTag.Spare1);
            SetBitValue(bits, 34, 6, tag.ControlTag.KeyFunction);
            SetBitValue(bits, 40, 2, tag.ControlTag.Spare2);
            SetBitValue(bits, 42, 6, tag.ControlTag.Classification);
            SetBitValue(bits, 48, 8, tag.ControlTag.Compartment);
            SetBitValue(bits, 56, 8, tag.ControlTag.CEAAffiliation);
            EncodeASCII(bits, 64, 128, tag.ControlTag.WaveformInstanceID, 16);
            EncodeASCII(bits, 192, 32, tag.ControlTag.KeySlotReferenceID, 4);

            // Key Effectivity Fields
            SetBitValue(bits, 224, 32, tag.ControlTag.KeyEffectivity.StartTime);
            // The crypto period takes the high nibble and the control method the low nibble,
            // matching the split in Decode. For example, 6 and 3 give 0x63.
            byte combinedController = (byte)((tag.ControlTag.KeyEffectivity.CryptoPeriod << 4) ^ tag.ControlTag.KeyEffectivity.ControlMethod);
            SetBitValue(bits, 256, 8, combinedController);

            SetBitValue(bits, 264, 8, tag.ControlTag.WaveformAffiliation);
            SetBitValue(bits, 272, 4, tag.ControlTag.UpdateMethod);
            SetBitValue(bits, 276, 4, tag.ControlTag.UpdateRule);
            SetBitValue(bits, 280, 8, tag.ControlTag.UpdateCount);
            
            // Calculate and store Control Tag CRC
            ushort crc16 = CalculateControlTagCRC(bits);
            // This CRC covers bits 0-287 only, so every control field must already be written. The
            // extension fields written below lie outside its range.
            SetBitValue(bits, 288, 16, crc16);

            // Extension Tag fields
            SetBitValue(bits, 304, 32, tag.ExtensionTag.InternalJTRSKeyID);
            SetBitValue(bits, 336, 6, tag.ExtensionTag.Spare);
            SetBitValue(bits, 342, 2, tag.ExtensionTag.SourceTagDataFormatType);
            SetBitValue(bits, 344, 32, tag.ExtensionTag.ECUKEKID);
            EncodeASCII(bits, 376, 192, tag.ExtensionTag.ShortTitle, 24);

            // Edition is 6 x 8-bit ASCII (48 bits total)
            ulong editionBits = Encode8BitASCII(tag.ExtensionTag.Edition ?? string.Empty, 6);
            SetBitValue(bits, 568, 48, editionBits);
            // The register is masked to 36 bits and the segment number to 8 bits, so larger values
            // lose their high bits instead of spilling into neighbouring fields.
            SetBitValue(bits, 616, 36, tag.ExtensionTag.Register & 0xFFFFFFFFFL);
            SetBitValue(bits, 652, 4, tag.ExtensionTag.Spare3);
            SetBitValue(bits, 656, 8, (ulong)tag.ExtensionTag.SegmentNumber & 0xFF);
            // Only this text field is padded with spaces instead of zeros. DecodeASCII trims both,
            // so the text round-trips either way.
            EncodeASCII(bits, 664, 128, tag.ExtensionTag.TagDS1001TextField, 16, padWithSpaces: true);
            
            // Calculate and store Overall Tag CRC (excluding the CRC itself which is at the end)
            uint crc32 = CalculateOverallTagCRC(bits);
            // The CRC-32 covers bytes 0-98, which include the control CRC at bits 288-303, so it
            // must be computed after that value is stored.
            SetBitValue(bits, 792, 32, crc32);

            return BitsToBytes(bits);
        }

        /// <summary>
        /// Verifies the integrity of a 103-byte JTRS tag.
        /// </summary>
        public (bool isValid, string message) Verify(byte[] tagBytes)
        {
            var failures = new System.Text.StringBuilder();

            // A null array is reported as 0 bytes rather than throwing.
            if (tagBytes == null || tagBytes.Length != 103)
                return (false, $"Tag must be exactly 103 bytes. Found {tagBytes?.Length ?? 0} bytes.");

            var bits = BytesToBits(tagBytes);
            // Verify Control Tag CRC
            ushort calculatedControlCRC = CalculateControlTagCRC(bits);
            // The stored CRCs are read as long and the computed values widen to long for the
            // comparison. Equal bit patterns therefore compare equal.
            long storedControlCRC = GetBitValue(bits, 288, 16);
            if (calculatedControlCRC != storedControlCRC)
            {
                failures.AppendLine($"Control Tag CRC mismatch. Calculated: 0x{calculatedControlCRC:X4}, Stored: 0x{storedControlCRC:X4}");
            }

            // Verify Overall Tag CRC
            uint calculatedOverallCRC = CalculateOverallTagCRC(bits);
            long storedOverallCRC = GetBitValue(bits, 792, 32);
            if (calculatedOverallCRC != storedOverallCRC)
            {
                failures.AppendLine($"Overall Tag CRC mismatch. Calculated: 0x{calculatedOverallCRC:X8}, Stored: 0x{storedOverallCRC:X8}");
            }

            // Check Spare fields (should be zero)
            long control_spare1 = GetBitValue(bits, 32, 2);
            if (control_spare1 != 0) failures.AppendLine($"Spare #1 (bits 32-33) must be 0. Found {control_spare1}.");

            long control_spare2 = GetBitValue(bits, 40, 2);
            if (control_spare2 != 0) failures.AppendLine($"Spare #2 (bits 40-41) must be 0. Found {control_spare2}.");

            long ext_spare1 = GetBitValue(bits, 336, 6);
            if (ext_spare1 != 0) failures.AppendLine($"Extension Spare (bits 336-341) must be 0. Found {ext_spare1}.");

            long ext_spare2 = GetBitValue(bits, 652, 4);
            if (ext_spare2 != 0) failures.AppendLine($"Extension Spare #2 (bits 652-655) must be 0. Found {ext_spare2}.");

            // The ECU KEK ID hash check runs only when no CRC or spare failure was recorded, so a
            // corrupt tag is never decoded.
            if (failures.Length == 0)
            {
                // Now do the semantic check for ECUKEKID
                try
                {
                    var decodedTag = Decode(tagBytes);
                    var (valid, message) = ValidateECUKEKID(decodedTag);
                    if (!valid)
                    {
                        failures.AppendLine(message);
                    }
                }
                catch (Exception ex)
                {
                    failures.AppendLine($"ECU KEK ID validation error: {ex.Message}");
                }
            }

            // The collected failures are returned as one string with one line per failure.
            if (failures.Length > 0)
            {
                return (false, failures.ToString());
            }

            return (true, "Tag is valid.");
        }

        private ushort CalculateControlTagCRC(bool[] bits)
        {
            // The first 36 bytes are rebuilt from the bits in MSB-first order, the same packing
            // BitsToBytes uses.
            byte[] data = new byte[36]; // 288 bits / 8
            for (int i = 0; i < 36; i++)
            {
                byte b = 0;
                for (int j = 0; j < 8; j++)
                {
                    int pos = i * 8 + j;
                    if (bits[pos]) b |= (byte)(1 << (7 - j));
                }
                data[i] = b;
            }

            // CRC-16/CCITT-FALSE
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                // The table index is the CRC's high byte XORed with the data byte, and the CRC is
                // then shifted left by one byte and XORed with the table entry.
                crc = (ushort)((crc << 8) ^ Crc16Table[(crc >> 8) ^ b]);
            }
            return crc;
        }

        private uint CalculateOverallTagCRC(bool[] bits)
        {
            byte[] data = new byte[99]; // 792 bits / 8
            for (int i = 0; i < 99; i++)
            {
                byte b = 0;
                for (int j = 0; j < 8; j++)
                {
                    int pos = i * 8 + j;
                    if (bits[pos]) b |= (byte)(1 << (7 - j));
                }
                data[i] = b;
            }

            // CRC-32
            uint crc = 0xFFFFFFFF;
            // This is the standard reflected CRC-32: it starts at all ones, each byte is folded
            // into the low byte, and the result is inverted on return.
            for (int i = 0; i < 99; i++)
            {
                crc = crc ^ data[i];
                crc = (crc >> 8) ^ Crc32Table[crc & 0xFF];
            }
            return crc ^ 0xFFFFFFFF;
        }

        /// <summary>
        /// Converts byte array to bits array (1 byte = 8 bits)
        /// </summary>
        private bool[] BytesToBits(byte[] bytes)
        {
            // The result has exactly eight bits per byte, with bit j of byte i taken from bit 7-j,
            // most significant first.
            var bits = new bool[bytes.Length * 8];
            for (int i = 0; i < bytes.Length; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    bits[i * 8 + j] = ((bytes[i] >> (7 - j)) & 1) == 1;
                }
            }
            return bits;
        }

        /// <summary>
        /// Converts bits array back to byte array (1 byte = 8 bits)
        /// </summary>
        private byte[] BitsToBytes(bool[] bits)
        {
            // Integer division drops any bits past the last whole byte. Encode always supplies 824
            // bits, which gives 103 bytes.
            var bytes = new byte[bits.Length / 8];
            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = 0;
                for (int j = 0; j < 8; j++)
                {
                    if (bits[i * 8 + j])
                        b |= (byte)(1 << (7 - j));
                }
                bytes[i] = b;
            }
            return bytes;
        }

        /// <summary>
        /// Gets a single bit value at a specific position
        /// </summary>
        private int GetBitValue(bool[] bits, int position)
        {
            return bits[position] ? 1 : 0;
        }

        /// <summary>
        /// Gets a multi-bit integer value starting at a specific bit position
        /// </summary>
        private long GetBitValue(bool[] bits, int startPosition, int numBits)
        {
            // The first bit of the field is the most significant. For example, bits 1,0,1 with
            // numBits 3 give 5. The widest field read is 48 bits, so the result stays positive.
            long value = 0;
            for (int i = 0; i < numBits; i++)
            {
                if (bits[startPosition + i])
                {
                    value |= (1L << (numBits - 1 - i));
                }
            }
            return value;
        }

        /// <summary>
        /// Sets a multi-bit integer value at a specific bit position
        /// </summary>
        private void SetBitValue(bool[] bits, int startPosition, int numBits, long value)
        {
            // Only the low numBits bits of value are written, and any higher bits are dropped.
            for (int i = 0; i < numBits; i++)
            {
                bits[startPosition + i] = ((value >> (numBits - 1 - i)) & 1) == 1;
            }
        }

        /// <summary>
        /// Sets a multi-bit integer value at a specific bit position (ulong version)
        /// </summary>
        private void SetBitValue(bool[] bits, int startPosition, int numBits, ulong value)
        {
            // The ulong overload is used for the edition bits and the masked segment number.
            for (int i = 0; i < numBits; i++)
            {
                bits[startPosition + i] = ((value >> (numBits - 1 - i)) & 1UL) == 1UL;
            }
        }

        /// <summary>
        /// Decodes ASCII text from bits array
        /// </summary>
        private string DecodeASCII(bool[] bits, int startBit, int numBits, int maxChars)
        {
            // The character count is numBits/8. Any bit position past the end of the array reads
            // as zero.
            var chars = new System.Text.StringBuilder();
            int numCharacters = numBits / 8;

            for (int charIndex = 0; charIndex < numCharacters; charIndex++)
            {
                byte charValue = 0;
                for (int bitInChar = 0; bitInChar < 8; bitInChar++)
                {
                    int bitPos = startBit + (charIndex * 8) + bitInChar;
                    if (bitPos < bits.Length && bits[bitPos])
                    {
                        charValue |= (byte)(1 << (7 - bitInChar));
                    }
                }
                chars.Append((char)charValue);
            }

            return chars.ToString().TrimEnd('\0', ' ');
        }

        /// <summary>
        /// Encodes ASCII text into bits array
        /// </summary>
        private void EncodeASCII(bool[] bits, int startBit, int numBits, string value, int maxChars, bool padWithSpaces = false)
        {
            // Each character keeps only its low 8 bits after the cast to byte. Characters past
            // numBits/8 are ignored, and missing ones become zero or space depending on
            // padWithSpaces.
            int numCharacters = numBits / 8;

            for (int charIndex = 0; charIndex < numCharacters; charIndex++)
            {
                byte charValue;

                if (value != null && charIndex < value.Length)
                {
                    charValue = (byte)value[charIndex];
                }
                else
                {
                    charValue = padWithSpaces ? (byte)' ' : (byte)0;
                }

                for (int bitInChar = 0; bitInChar < 8; bitInChar++)
                {
                    int bitPos = startBit + (charIndex * 8) + bitInChar;
                    bits[bitPos] = ((charValue >> (7 - bitInChar)) & 1) == 1;
                }
            }
        }
    }
}
