using System;
using System.Linq;
using System.Text;

namespace ReceivedKeyProcessorApp.Services.Soi
{
    /// <summary>
    /// Thread-safe base-40 text packer/unpacker.
    /// Pack/unpack ASCII text into base-40 encoded byte arrays.
    /// Each unsigned 16-bit base-40 number holds three characters, each an index into the
    /// base-40 character set starting with space. Supported characters are space, upper case
    /// letters, forward slash, period, dash and digits.
    /// </summary>
    public static class Base40Codec
    {
        /// <summary>
        /// The base-40 character set. Index = character value.
        /// Space is implicitly padding and is removed from unpacked strings.
        /// </summary>
        public const string CharacterSet = " ABCDEFGHIJKLMNOPQRSTUVWXYZ/.-0123456789";

        /// <summary>
        /// Unpack a base-40 byte array into a string.
        /// </summary>
        public static string Unpack(byte[] data, int offset, int byteCount)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (offset < 0 || byteCount < 0 || offset + byteCount > data.Length)
                throw new ArgumentOutOfRangeException(nameof(offset), "Range outside buffer.");
            if ((byteCount & 1) != 0)
                throw new ArgumentException("Packed byte count must be a multiple of two.", nameof(byteCount));

            // Capacity is an upper bound: each two-byte pair yields at most three characters.
            var sb = new StringBuilder(byteCount * 3);

            for (int pos = 0; pos < byteCount; pos += 2)
            {
                // Little-endian: low byte first. The largest three-character value is 39 + 39*40 +
                // 39*1600 = 63999, which fits in 16 bits.
                int val = data[offset + pos] | (data[offset + pos + 1] << 8);

                int val1 = val % 40;       // first char
                val /= 40;
                int val2 = val % 40;       // second char
                val /= 40;
                int val3 = val % 40;       // third char

                // The first character of every pair is always kept, even on the last pair, so a
                // zero there becomes a space that TrimEnd then removes.
                sb.Append(CharacterSet[val1]);

                // Omit trailing padding (zero) characters on the last pair so short
                // strings are not space-padded.
                bool isLast = pos >= byteCount - 2;
                if (!isLast || val2 > 0 || val3 > 0)
                    sb.Append(CharacterSet[val2]);
                if (!isLast || val3 > 0)
                    sb.Append(CharacterSet[val3]);
            }

            // TrimEnd also drops spaces from earlier pairs when everything after them is padding,
            // so "AB " packed into 4 bytes unpacks as "AB".
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Pack text into a base-40 byte array of the given size.
        /// Unknown characters encode as the padding space (0). Lower case is folded to upper case.
        /// </summary>
        public static byte[] Pack(string text, int byteCount)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            if ((byteCount & 1) != 0)
                throw new ArgumentException("Packed byte count must be a multiple of two.", nameof(byteCount));

            var data = new byte[byteCount];
            // Folding to upper case first lets lower-case letters find their index; other
            // characters missing from the set fall back to 0.
            string upper = text.ToUpperInvariant();

            // Text longer than byteCount / 2 * 3 characters is silently cut off; with byteCount 4
            // only the first six characters are stored.
            for (int c = 0; c < byteCount / 2; c++)
            {
                int val1 = IndexOfOrSpace(upper, (c * 3));
                int val2 = IndexOfOrSpace(upper, (c * 3) + 1);
                int val3 = IndexOfOrSpace(upper, (c * 3) + 2);
                // Example: "AB1" gives 1 + 2*40 + 31*1600 = 49681, stored as bytes 0x11, 0xC2.
                int val = val1 + (val2 * 40) + (val3 * 1600);
                data[c * 2] = unchecked((byte)(val & 0xFF));
                data[(c * 2) + 1] = unchecked((byte)((val >> 8) & 0xFF));
            }

            return data;
        }

        private static int IndexOfOrSpace(string text, int charIndex)
        {
            // Reading past the end yields padding, so short text fills its last pair with zeros.
            if (charIndex >= text.Length) return 0;
            int idx = CharacterSet.IndexOf(text[charIndex], StringComparison.Ordinal);
            return idx < 0 ? 0 : idx; // not found: treat as remaining space (0)
        }
    }
}
