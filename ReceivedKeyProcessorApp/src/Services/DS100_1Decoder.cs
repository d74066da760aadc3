/*
 * Unpacks a fixed 32-byte DS-100-1 tag into named fields and checks it. Every public method first
 * turns the bytes into an MSB-first bit array with BytesToBits, then reads fields at fixed bit
 * offsets through GetBitValue and Decode6BitASCII. Decode fills a DS100_1_Tag and records each
 * rule violation as a DS100_1_FieldError instead of throwing. Verify runs the same rules and
 * returns their messages as text. Decode, Verify and VerifyCrc8Only compare the last byte with
 * CalculateCRC8Parity over the first 31 bytes, which uses the shared Crc8Table built once when the
 * type is first used.
 */
using System;
using System.Linq;
using System.Text;
using NullFX.CRC;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Holds no per-instance state, so one instance can decode any number of tags.
    /// </summary>
    public class DS100_1_TagDecoder
    {
        // CRC-8 lookup table for polynomial 0x85
        internal static readonly byte[] Crc8Table = GenerateCrc8Table();

        /// <summary>
        /// Builds the table MSB-first: each byte is shifted left eight times and XORed with 0x85
        /// whenever the bit shifted out is set. For i = 1 the value reaches 0x80 after seven
        /// shifts, and the eighth gives 0x100 ^ 0x85 = 0x185, cut to the byte 0x85, so table[1] is
        /// 0x85.
        /// </summary>
        private static byte[] GenerateCrc8Table()
        {
            byte[] table = new byte[256];
            
            for (int i = 0; i < 256; i++)
            {
                byte crc = (byte)i;
                
                for (int bit = 0; bit < 8; bit++)
                {
                    // The top bit is tested before the shift because it is the bit the byte cast
                    // drops; only then is the polynomial folded in.
                    if ((crc & 0x80) != 0)
                        crc = (byte)((crc << 1) ^ 0x85);
                    else
                        crc = (byte)(crc << 1);
                }
                
                table[i] = crc;
            }
            
            return table;
        }
        
        /// <summary>
        /// Decode a DS-100-1 tag from 32 bytes
        /// </summary>
        public DS100_1_Tag Decode(byte[] tagBytes)
        {
            // Unlike Verify, a null or wrong-length array throws here instead of returning a
            // result, and DisplayTagStructure inherits this.
            if (tagBytes == null || tagBytes.Length != 32)
                throw new ArgumentException("DS-100-1 tag must be exactly 32 bytes", nameof(tagBytes));

            var tag = new DS100_1_Tag();
            
            // Convert bytes to bits for easier field extraction
            var bits = BytesToBits(tagBytes);
            
            // The short title is split around bits 114 to 119: 19 characters from bits 0-113 and 5
            // more from bits 120-149, 24 in all. Each half stops at its own first zero or unmapped
            // 6-bit code, so a stop in the first half does not keep the second half from being
            // appended.
            tag.ShortTitle = (Decode6BitASCII(bits, 0, 114, 19) + Decode6BitASCII(bits, 120, 30, 5)).TrimEnd('\0', ' ');
            
            // Ownership takes three non-adjacent bits with bit 114 as the low bit: bits 114=1,
            // 116=0, 117=1 give 1 + 0 + 4 = 5. Bit 115 between them is the Format Type.
            tag.Ownership = GetBitValue(bits, 114) + (GetBitValue(bits, 116) * 2) + (GetBitValue(bits, 117) * 4);
            tag.FormatType = GetBitValue(bits, 115) == 1;
            
            // Validate Format Type - should always be 1 for DS-100-1
            if (!tag.FormatType)
            {
                // Errors are collected and decoding continues, so one tag can carry several
                // errors; bit 115 is byte 14, bit 3 counting from the most significant bit.
                tag.FormatTypeError = true;
                tag.FieldErrors.Add(new DS100_1_FieldError
                {
                    FieldName = "Format Type",
                    ExpectedValue = 1,
                    ActualValue = 0,
                    StartBit = 115,
                    EndBit = 115,
                    StartByte = 14,
                    BitPositionInByte = 3,
                    ErrorMessage = "Format Type (bit 115) must be 1 for DS-100-1. Found 0."
                });
            }
            
            // Bit 118 is read but not checked; only bit 119 has a required value.
            tag.TextPresent = GetBitValue(bits, 118) == 1;
            tag.TextIndicatorBit119 = GetBitValue(bits, 119) == 1;
            
            // Validate Text Indicator bit 119 - should always be 1 for DS-100-1
            if (!tag.TextIndicatorBit119)
            {
                tag.TextIndicatorBit119Error = true;
                tag.FieldErrors.Add(new DS100_1_FieldError
                {
                    FieldName = "Text Indicator bit 119",
                    ExpectedValue = 1,
                    ActualValue = 0,
                    StartBit = 119,
                    EndBit = 119,
                    StartByte = 14,
                    BitPositionInByte = 7,
                    ErrorMessage = "Text Indicator bit 119 must always be 1. Found 0."
                });
            }
            
            // Decode Edition field (bits 150-185, 6-bit encoded)
            tag.Edition = Decode6BitASCII(bits, 150, 36, 6);
            
            // Caveat is two bits with bit 186 as the low bit. The fields after it are contiguous
            // MSB-first runs: register bits 188-223 (36 bits, kept as long), segment 224-231, use
            // 232-235, classification 236-238.
            tag.Caveat = GetBitValue(bits, 186) + (GetBitValue(bits, 187) * 2);
            tag.RegisterNumber = GetBitValue(bits, 188, 36);
            tag.SegmentNumber = (int)GetBitValue(bits, 224, 8);
            tag.Use = (int)GetBitValue(bits, 232, 4);
            tag.Classification = (int)GetBitValue(bits, 236, 3);
            
            // Use Expansion and Classification Expansion should be zero for decoded tags
            tag.UseExpansion = (int)GetBitValue(bits, 239, 5);
            // The non-zero value is still stored in UseExpansion so callers see what was found;
            // bit 239 is byte 29, bit 7, the last bit of that byte.
            if (tag.UseExpansion != 0)
            {
                tag.UseExpansionError = true;
                tag.FieldErrors.Add(new DS100_1_FieldError
                {
                    FieldName = "Use Expansion",
                    ExpectedValue = 0,
                    ActualValue = tag.UseExpansion,
                    StartBit = 239,
                    EndBit = 243,
                    StartByte = 29,
                    BitPositionInByte = 7,
                    ErrorMessage = $"Use Expansion (bits 239-243) must be 00000. Found {tag.UseExpansion}."
                });
            }
            
            tag.ClassificationExpansion = (int)GetBitValue(bits, 244, 4);
            // Same rule for bits 244-247, which start at byte 30, bit 4.
            if (tag.ClassificationExpansion != 0)
            {
                tag.ClassificationExpansionError = true;
                tag.FieldErrors.Add(new DS100_1_FieldError
                {
                    FieldName = "Classification Expansion",
                    ExpectedValue = 0,
                    ActualValue = tag.ClassificationExpansion,
                    StartBit = 244,
                    EndBit = 247,
                    StartByte = 30,
                    BitPositionInByte = 4,
                    ErrorMessage = $"Classification Expansion (bits 244-247) must be 0000. Found {tag.ClassificationExpansion}."
                });
            }
            
            // The stored parity is the whole last byte, bits 248-255.
            tag.Parity = (byte)GetBitValue(bits, 248, 8);
            
            // Validate CRC parity
            var calculatedCrc = CalculateCRC8Parity(bits);
            // The CRC covers only bits 0-247, so the parity byte never feeds its own check; both
            // byte values widen to int in the error record.
            if (calculatedCrc != tag.Parity)
            {
                tag.ParityError = true;
                tag.FieldErrors.Add(new DS100_1_FieldError
                {
                    FieldName = "Parity",
                    ExpectedValue = calculatedCrc,
                    ActualValue = tag.Parity,
                    StartBit = 248,
                    EndBit = 255,
                    StartByte = 31,
                    BitPositionInByte = 0,
                    ErrorMessage = $"CRC-8 parity mismatch. Calculated: 0x{calculatedCrc:X2}, Stored: 0x{tag.Parity:X2}"
                });
            }
            
            return tag;
        }

        /// <summary>
        /// Verify a tag is valid (golden tag verification)
        /// </summary>
        public (bool IsValid, string ErrorMessage) Verify(byte[] tagBytes)
        {
            // Checks the same fixed bits as Decode but collects plain text lines and never throws
            // for bad length; field values are not decoded into a tag.
            var errorMessage = new StringBuilder();
            
            // A null array is reported as 0 bytes through the null-conditional length.
            if (tagBytes == null || tagBytes.Length != 32)
                return (false, $"Tag must be exactly 32 bytes. Found {tagBytes?.Length ?? 0} bytes.");

            var bits = BytesToBits(tagBytes);
            
            // Golden Tag Checks
            // Format Type should always be 1
            if (GetBitValue(bits, 115) != 1)
            {
                errorMessage.AppendLine("Format Type (bit 115) must be 1 for DS-100-1. Found 0.");
            }
            
            // Text Indicator bit 119 should always be 1
            if (GetBitValue(bits, 119) != 1)
            {
                errorMessage.AppendLine("Text Indicator bit 119 must be 1. Found 0.");
            }
            
            // Use Expansion should be zero (5 bits at position 239-243)
            if (GetBitValue(bits, 239, 5) != 0)
            {
                errorMessage.AppendLine($"Use Expansion (bits 239-243) must be 00000. Found {GetBitValue(bits, 239, 5)}.");
            }
            
            // Classification Expansion should be zero (4 bits at position 244-247)
            if (GetBitValue(bits, 244, 4) != 0)
            {
                errorMessage.AppendLine($"Classification Expansion (bits 244-247) must be 0000. Found {GetBitValue(bits, 244, 4)}.");
            }
            
            // CRC Parity validation
            var calculatedCrc = CalculateCRC8Parity(bits);
            var storedCrc = GetBitValue(bits, 248, 8);
            
            // calculatedCrc is a byte and storedCrc a long here; the comparison is numeric, so it
            // agrees with the byte comparison in VerifyCrc8Only.
            if (calculatedCrc != storedCrc)
            {
                errorMessage.AppendLine($"CRC-8 parity mismatch. Calculated: 0x{calculatedCrc:X2}, Stored: 0x{storedCrc:X2}");
            }
            
            // Any appended line means failure, and the returned text lists every failed check, not
            // just the first.
            if (errorMessage.Length > 0)
            {
                return (false, errorMessage.ToString());
            }
            
            return (true, "Tag is valid.");
        }

        /// <summary>
        /// Verify only the CRC-8 parity of a 32-byte DS‑100‑1 tag.
        /// Uses exactly the same CRC-8 algorithm as the encoder so that
        /// Encode/Decode round‑trips and generated sample tags pass.
        /// </summary>
        public bool VerifyCrc8Only(byte[] tagBytes)
        {
            // Returns false rather than throwing for bad length, so callers can test arbitrary
            // input.
            if (tagBytes == null || tagBytes.Length != 32)
                return false;

            var bits = BytesToBits(tagBytes);

            // Compute CRC-8 over all 248 protected bits (first 31 bytes)
            var calculatedCrc = CalculateCRC8Parity(bits);

            // Stored parity is the last byte
            var storedCrc = (byte)GetBitValue(bits, 248, 8);

            return calculatedCrc == storedCrc;
        }

        /// <summary>
        /// Extract the inner Text-ID from the Edition field of a 32-byte DS‑100‑1 tag.
        /// This returns the raw 6-bit ASCII decoded string from bits 150‑185.
        /// </summary>
        public string? ExtractInnerTextId(byte[] tagBytes)
        {
            // Returns null for bad length where Decode throws; otherwise yields the same string
            // Decode stores as Edition.
            if (tagBytes == null || tagBytes.Length != 32)
                return null;

            var bits = BytesToBits(tagBytes);

            // Edition field is 36 bits starting at bit 150 (6-bit ASCII encoded)
            return Decode6BitASCII(bits, 150, 36, 6).TrimEnd('\0', ' ');
        }

        /// <summary>
        /// Display the DS-100-1 tag structure with field names and values
        /// </summary>
        public string DisplayTagStructure(byte[] tagBytes, string? textId = null, string? outerShortTitle = null)
        {
            // Throws through Decode when tagBytes is not 32 bytes. The Edition value is printed
            // twice under two labels, while textId and outerShortTitle come only from the caller;
            // a null textId prints as an empty value and an empty outer title omits its line.
            var tag = Decode(tagBytes);
            var display = new System.Text.StringBuilder();
            
            display.AppendLine("DS-100-1 Tag Structure:");
            display.AppendLine("=====================");
            if (!string.IsNullOrEmpty(outerShortTitle))
                display.AppendLine($"Outer Short Title: {outerShortTitle}");
            display.AppendLine($"Inner Short Title: {tag.ShortTitle}");
            display.AppendLine($"Text ID: {textId ?? ""}");
            display.AppendLine($"Ownership: {tag.Ownership}");
            display.AppendLine($"Format Type: {tag.FormatType} (should be true)");
            display.AppendLine($"Text Present: {tag.TextPresent}");
            display.AppendLine($"Text Indicator Bit 119: {tag.TextIndicatorBit119} (should be true)");
            display.AppendLine($"Edition: {tag.Edition}");
            display.AppendLine($"Embedded Text ID (from Edition field): {tag.Edition}");
            display.AppendLine($"Caveat: {tag.Caveat}");
            display.AppendLine($"Register Number: {tag.RegisterNumber}");
            display.AppendLine($"Segment Number: {tag.SegmentNumber}");
            display.AppendLine($"Use: {tag.Use}");
            display.AppendLine($"Classification: {tag.Classification}");
            display.AppendLine($"Use Expansion: {tag.UseExpansion} (should be 0)");
            display.AppendLine($"Classification Expansion: {tag.ClassificationExpansion} (should be 0)");
            display.AppendLine($"Parity: 0x{tag.Parity:X2}");
            
            return display.ToString();
        }
        
        private bool[] BytesToBits(byte[] bytes)
        {
            // Bits are MSB-first within each byte: 0xA0 gives 1,0,1,0,0,0,0,0, so tag bit n is bit
            // 7 - n%8 of byte n/8.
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
        
        private int GetBitValue(bool[] bits, int position)
        {
            return bits[position] ? 1 : 0;
        }
        
        /// <summary>
        /// Reads numBits bits as an unsigned big-endian number with the first bit most significant:
        /// bits 1,0,1 give 5. A long holds the 36-bit register field; positions past the array
        /// throw IndexOutOfRangeException.
        /// </summary>
        private long GetBitValue(bool[] bits, int startPosition, int numBits)
        {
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
        /// Decode 6-bit ASCII encoded string from bit array
        /// </summary>
        private string Decode6BitASCII(bool[] bits, int startBit, int numBits, int maxChars)
        {
            // numBits / 6 sets the character count, so the three callers' widths of 114, 30 and 36
            // bits give 19, 5 and 6 characters; positions past the array read as 0, which ends the
            // string.
            var result = new System.Text.StringBuilder();
            
            // Each character takes 6 bits
            int numChars = numBits / 6;
            
            for (int charIndex = 0; charIndex < numChars; charIndex++)
            {
                // Extract 6 bits for this character
                int charValue = 0;
                for (int bitIndex = 0; bitIndex < 6; bitIndex++)
                {
                    // Each character is six bits MSB-first: 000001 is 1 ('A'), 110000 is 48 ('0').
                    int bitPosition = startBit + (charIndex * 6) + bitIndex;
                    if (bitPosition < bits.Length && bits[bitPosition])
                        charValue |= 1 << (5 - bitIndex);
                }

                // Convert 6-bit value to character
                char decodedChar = Decode6BitASCIIChar(charValue);
                // Writes one line per decoded character to standard output, including the one that
                // stops decoding.
                System.Console.WriteLine($"Decoded 6-bit value {charIndex}: {charValue} => '{decodedChar}'");
                // Zero and every unmapped code both come back as '\0', so either ends the string
                // and later characters in the field are ignored.
                if (decodedChar == '\0') // null character (value = 0)
                    break; // Stop at null terminator
                result.Append(decodedChar);
            }
            
            return result.ToString().TrimEnd('\0', ' ');
        }
        
        /// <summary>
        /// Convert 6-bit value to ASCII character
        /// 6-bit ASCII mapping: 0x00 = null, 0x01-0x1A = 'A'-'Z', 0x20 = space, 0x30-0x39 = '0'-'9'
        /// </summary>
        private char Decode6BitASCIIChar(int value)
        {
            // Codes 27-31, 33-47 and 58-63 fall outside the mapping and return '\0' like zero.
            // Examples: 5 gives 'E', 50 gives '2'.
            if (value == 0) return '\0'; // Null terminator
            if (value == 32) return ' '; // Space
            if (value >= 1 && value <= 26) return (char)('A' + (value - 1)); // A-Z
            if (value >= 48 && value <= 57) return (char)('0' + (value - 48)); // 0-9
            return '\0'; // Unknown value
        }

        /// <summary>
        /// Calculate CRC-8 parity for bits 0-247 (polynomial 0x85, inverted output)
        /// Uses a byte-wise CRC-8 over bits 0-247 (first 31 bytes)
        /// </summary>
        private byte CalculateCRC8Parity(bool[] dataBits)
        {
            if (dataBits == null)
                throw new ArgumentNullException(nameof(dataBits));
            // Only the first 248 bits are read, so the 256-bit array from BytesToBits is accepted
            // and its parity byte ignored.
            if (dataBits.Length < 248)
                throw new ArgumentException("Need at least 248 bits for CRC-8 calculation.", nameof(dataBits));

            // Convert first 248 bits (31 bytes) into a byte array
            var first248 = new byte[31];
            // Repacks the bits MSB-first, which rebuilds the first 31 input bytes exactly.
            for (int i = 0; i < 31; i++)
            {
                byte b = 0;
                for (int bit = 0; bit < 8; bit++)
                {
                    var bitIndex = i * 8 + bit;
                    if (dataBits[bitIndex])
                        b |= (byte)(1 << (7 - bit));
                }
                first248[i] = b;
            }

            // CRC-8 with polynomial 0x85
            byte crc = 0;
            foreach (byte d in first248)
            {
                // Table-driven form of the bitwise loop: looking up the running CRC XORed with the
                // next byte equals eight shift steps over that byte, starting from 0.
                crc = Crc8Table[crc ^ d];
            }

            // Invert the result
            crc = (byte)~crc;
            // The returned value is the complement of the table result, so a register of 0x85
            // returns 0x7A.
            return crc;
        }
    }

    /// <summary>
    /// Describes one failed check from Decode: the field's bit span, the byte holding its first bit
    /// and that bit's MSB-first offset in the byte, plus expected and actual values as integers.
    /// </summary>
    public class DS100_1_FieldError
    {
        public string FieldName { get; set; } = "";
        public int ExpectedValue { get; set; }
        public int ActualValue { get; set; }
        public int StartBit { get; set; }
        public int EndBit { get; set; }
        public int StartByte { get; set; }
        public int BitPositionInByte { get; set; }
        public string ErrorMessage { get; set; } = "";
        
        public override string ToString()
        {
            // The summary line leaves out ErrorMessage, which holds the longer text.
            return $"{FieldName} (bits {StartBit}-{EndBit}, byte {StartByte}, bit {BitPositionInByte}): Expected {ExpectedValue}, Got {ActualValue}";
        }
    }
}
