namespace ReceivedKeyProcessorApp.Services
{
    using NullFX.CRC;

    /// <summary>
    /// All methods read the span [offset, offset + length) and do no argument checks; a span
    /// outside the array throws IndexOutOfRangeException, and length 0 returns the seed after any
    /// final XOR.
    /// </summary>
    public static class CrcUtilities
    {
        /// <summary>CRC-16/CCITT with initial value 0xFFFF, computed by NullFX.CRC.</summary>
        public static ushort CalculateCRC16CCITT(byte[] data, int offset, int length)
        {
            return Crc16.ComputeChecksum(Crc16Algorithm.CcittInitialValue0xFFFF, data, offset, length);
        }

        /// <summary>Standard CRC-32 (IEEE 802.3), computed by NullFX.CRC.</summary>
        public static uint CalculateCRC32IEEE8023(byte[] data, int offset, int length)
        {
            return Crc32.ComputeChecksum(data, offset, length);
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE (poly 0x1021, seed 0xFFFF, MSB-first, no final XOR) over the declared
        /// byte span [offset..offset+length).
        /// </summary>
        public static ushort CalculateCRC16CCITTFalse(byte[] data, int offset, int length)
        {
            ushort crc = 0xFFFF;
            for (int index = offset; index < (offset + length); index++)
            {
                // Each byte goes into the high byte of the register, which is what makes the
                // processing MSB-first.
                crc = (ushort)(crc ^ ((ushort)data[index] << 8));
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                }
            }

            return crc;
        }

        /// <summary>The reflected (LSB-first, poly 0x8408, seed 0xFFFF, no final XOR) CRC-16/CCITT
        /// family member.</summary>
        public static ushort CalculateCRC16CCITTReflected(byte[] data, int offset, int length)
        {
            ushort crc = 0xFFFF;
            for (int index = offset; index < (offset + length); index++)
            {
                // The reflected form XORs each byte into the low byte and shifts right, using
                // 0x8408, the bit-reversed 0x1021.
                crc ^= data[index];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ 0x8408);
                    }
                    else
                    {
                        crc = (ushort)(crc >> 1);
                    }
                }
            }

            return crc;
        }

        /// <summary>
        /// CRC-32 without input reflection: polynomial 0x04C11DB7, seed 0xFFFFFFFF, bytes consumed
        /// MSB-first, no reflection, final XOR 0xFFFFFFFF.
        /// </summary>
        public static uint CalculateCRC32NonReflectedXorFFFF(byte[] data, int offset, int length)
        {
            uint crc = 0xFFFFFFFF;
            for (int index = offset; index < (offset + length); index++)
            {
                // Same loop as CalculateCRC32Mpeg2; the two differ only in the final XOR.
                crc ^= (uint)data[index] << 24;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x80000000) != 0)
                    {
                        crc = (crc << 1) ^ 0x04C11DB7;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }

            return crc ^ 0xFFFFFFFF;
        }

        /// <summary>
        /// CRC-32/MPEG-2 (poly 0x04C11DB7, seed 0xFFFFFFFF, MSB-first, no reflection, no final
        /// XOR).
        /// </summary>
        public static uint CalculateCRC32Mpeg2(byte[] data, int offset, int length)
        {
            uint crc = 0xFFFFFFFF;
            for (int index = offset; index < (offset + length); index++)
            {
                crc ^= (uint)data[index] << 24;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x80000000) != 0)
                    {
                        crc = (crc << 1) ^ 0x04C11DB7;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }

            return crc; // no final XOR - MPEG-2 reflect = false xor-out = false
        }

        /// <summary>EKMS 304 CRC-32 calculation.</summary>
        /// <remarks>
        /// The first four bytes of the span are XORed with a fixed 32-bit prefix before being
        /// processed; the remainder is an MSB-first CRC-32 with a zero seed and no final XOR.
        /// </remarks>
        public static uint CalculateEkms304Crc32(byte[] data, int offset, int length)
        {
            uint crc = 0;
            for (int index = offset; index < (offset + length); index++)
            {
                var value = (uint)data[index];
                // The position is taken relative to offset, so the prefix always covers the first
                // four bytes of the span, not of the array.
                var indexInRange = index - offset;
                if (indexInRange < 4)
                {
                    // Takes the prefix bytes most significant first: position 0 uses shift 24,
                    // position 3 uses shift 0.
                    value ^= (4175250008U >> (8 * (3 - indexInRange))) & 255U;
                }

                crc ^= value << 24;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x80000000) != 0)
                    {
                        // The polynomial is written in decimal here, unlike the hexadecimal
                        // constants in the other methods.
                        crc = (crc << 1) ^ 4194311;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }

            return crc;
        }
    }
}
