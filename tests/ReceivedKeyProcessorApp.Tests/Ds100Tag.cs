namespace ReceivedKeyProcessorApp.Tests;

/// <summary>Builds a 32-byte DS-100-1 tag bit by bit, as DS100_1_TagDecoder reads one.</summary>
internal static class Ds100Tag
{
    public static byte[] Build(string shortTitle, string edition, long register, int segment, int use, int classification)
    {
        // Bit 0 is the high bit of byte 0. For example, bit 118 lands in byte 14 under mask 0x02.
        var bits = new bool[256];
        string title = shortTitle.PadRight(24, '\0');
        // Only the first 24 characters are encoded: 19 go in bits 0–113 and the last 5 in bits
        // 120–149.
        for (int i = 0; i < 19; i++) Set(bits, i * 6, 6, SixBit(title[i]));
        for (int i = 0; i < 5; i++) Set(bits, 120 + i * 6, 6, SixBit(title[19 + i]));
        Set(bits, 115, 1, 1);
        Set(bits, 119, 1, 1);
        string ed = edition.PadRight(6, '\0');
        for (int i = 0; i < 6; i++) Set(bits, 150 + i * 6, 6, SixBit(ed[i]));
        Set(bits, 188, 36, register);
        Set(bits, 224, 8, segment);
        Set(bits, 232, 4, use);
        Set(bits, 236, 3, classification);
        var bytes = new byte[32];
        for (int i = 0; i < 256; i++) if (bits[i]) bytes[i / 8] |= (byte)(0x80 >> (i % 8));
        byte crc = 0;
        for (int i = 0; i < 31; i++)
        {
            crc ^= bytes[i];
            // CRC-8 with polynomial 0x85 over bytes 0–30, stored complemented in byte 31. Any bit
            // changed afterwards makes it stale.
            for (int b = 0; b < 8; b++) crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x85) : (byte)(crc << 1);
        }
        bytes[31] = (byte)~crc;
        return bytes;
    }

    /// <summary>
    /// Lower-case letters and any other character encode as 0, the same as padding.
    /// </summary>
    private static long SixBit(char c) => c switch
    {
        '\0' => 0,
        ' ' => 32,
        >= 'A' and <= 'Z' => c - 'A' + 1,
        >= '0' and <= '9' => c - '0' + 48,
        _ => 0
    };

    private static void Set(bool[] bits, int start, int count, long value)
    {
        // Most significant bit first. A value wider than count keeps only its low bits.
        for (int i = 0; i < count; i++) bits[start + i] = ((value >> (count - 1 - i)) & 1) != 0;
    }
}
