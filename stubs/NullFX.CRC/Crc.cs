// Stand-in for the NullFX.CRC package (not served by any registry here): the two checksums that
// CrcUtilities calls, computed for real. CRC-32 is handed on to System.IO.Hashing.
namespace NullFX.CRC;

public enum Crc16Algorithm
{
    /// <summary>CRC-16/CCITT, polynomial 0x1021, initial value 0xFFFF, MSB first, no final XOR.</summary>
    CcittInitialValue0xFFFF
}

public static class Crc16
{
    public static ushort ComputeChecksum(Crc16Algorithm algorithm, byte[] bytes, int offset, int length)
    {
        ushort crc = 0xFFFF;
        for (int i = offset; i < offset + length; i++)
        {
            crc ^= (ushort)(bytes[i] << 8);
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }
        return crc;
    }
}

public static class Crc32
{
    /// <summary>CRC-32 (IEEE 802.3).</summary>
    public static uint ComputeChecksum(byte[] bytes, int offset, int length) =>
        System.IO.Hashing.Crc32.HashToUInt32(bytes.AsSpan(offset, length));
}
