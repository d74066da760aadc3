namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// The PKWARE Data Compression Library format (implode/explode), in which SOI images are stored.
/// <para/>
/// A stream opens with two bytes: the literal mode (0 = literals as plain 8-bit bytes, 1 =
/// literals Huffman coded for ASCII text) and the dictionary size in bits (4, 5 or 6 for 1024,
/// 2048 or 4096 bytes). The bits that follow are read least significant first. Each symbol opens
/// with a flag bit: 0 = a literal, 1 = a length and a distance back into the output; length 519
/// ends the stream. Huffman codes are canonical and sent with every bit inverted, the code's most
/// significant bit first.
/// </summary>
public static class PkwareDcl
{
    /// <summary>The length that ends a stream.</summary>
    private const int EndOfStream = 519;

    private const int MaxMatch = 518;

    // Length symbol s stands for LengthBase[s] plus LengthExtra[s] further bits.
    private static readonly int[] LengthBase = { 3, 2, 4, 5, 6, 7, 8, 9, 10, 12, 16, 24, 40, 72, 136, 264 };
    private static readonly int[] LengthExtra = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8 };

    // Code lengths by symbol, packed in runs: low nibble = code length, high nibble = run - 1.
    private static readonly HuffmanCode Lengths = new(new byte[] { 2, 35, 36, 53, 38, 23 });
    private static readonly HuffmanCode Distances = new(new byte[] { 2, 20, 53, 230, 247, 151, 248 });
    private static readonly HuffmanCode Literals = new(new byte[]
    {
        11, 124, 8, 7, 28, 7, 188, 13, 76, 4, 10, 8, 12, 10, 12, 10, 8, 23, 8, 9, 7, 6, 7, 8, 7,
        6, 55, 8, 23, 24, 12, 11, 7, 9, 11, 12, 6, 7, 22, 5, 7, 24, 6, 11, 9, 6, 7, 22, 7, 11, 38,
        7, 9, 8, 25, 11, 8, 11, 9, 12, 8, 12, 5, 38, 5, 38, 5, 11, 7, 5, 6, 21, 6, 10, 53, 8, 7,
        24, 10, 27, 44, 253, 253, 253, 252, 252, 252, 13, 12, 45, 12, 45, 12, 61, 12, 45, 44, 173,
    });

    /// <summary>
    /// Compresses <paramref name="data"/> with plain 8-bit literals and a dictionary of
    /// 64 &lt;&lt; <paramref name="dictionaryBits"/> bytes (4, 5 or 6).
    /// </summary>
    public static byte[] Implode(byte[] data, int dictionaryBits)
    {
        ArgumentNullException.ThrowIfNull(data);
        if (dictionaryBits is < 4 or > 6)
            throw new ArgumentOutOfRangeException(nameof(dictionaryBits), "The dictionary size is 4, 5 or 6 bits.");

        var output = new List<byte>(data.Length / 2 + 16) { 0, (byte)dictionaryBits };
        int bitBuffer = 0, bitCount = 0;
        void Put(int value, int count)
        {
            bitBuffer |= value << bitCount;
            for (bitCount += count; bitCount >= 8; bitCount -= 8, bitBuffer >>= 8)
                output.Add((byte)bitBuffer);
        }
        void PutLength(int length)
        {
            int symbol = length == 3 ? 0 : Array.FindLastIndex(LengthBase, b => b <= length);
            Put(1, 1);
            Lengths.Put(symbol, Put);
            Put(length - LengthBase[symbol], LengthExtra[symbol]);
        }

        // Hash chains over three-byte strings; a match is taken greedily at the longest length.
        int window = 64 << dictionaryBits;
        var head = new int[1 << 16];
        Array.Fill(head, -1);
        var previous = new int[data.Length];
        int Hash(int at) => ((data[at] << 8) ^ (data[at + 1] << 4) ^ data[at + 2]) & 0xFFFF;

        for (int position = 0; position < data.Length;)
        {
            int bestLength = 0, bestDistance = 0;
            if (position + 2 < data.Length)
            {
                for (int candidate = head[Hash(position)], tries = 0;
                     candidate >= 0 && position - candidate <= window && tries < 256;
                     candidate = previous[candidate], tries++)
                {
                    int length = 0;
                    while (length < MaxMatch && position + length < data.Length && data[candidate + length] == data[position + length])
                        length++;
                    if (length > bestLength) { bestLength = length; bestDistance = position - candidate; }
                }
            }

            int step = 1;
            if (bestLength >= 3)
            {
                PutLength(bestLength);
                int distance = bestDistance - 1;
                Distances.Put(distance >> dictionaryBits, Put);
                Put(distance & ((1 << dictionaryBits) - 1), dictionaryBits);
                step = bestLength;
            }
            else
            {
                Put(0, 1);
                Put(data[position], 8);
            }

            for (; step > 0; step--, position++)
            {
                if (position + 2 < data.Length)
                {
                    int hash = Hash(position);
                    previous[position] = head[hash];
                    head[hash] = position;
                }
            }
        }

        PutLength(EndOfStream);
        if (bitCount > 0)
            output.Add((byte)bitBuffer);
        return output.ToArray();
    }

    /// <summary>Decompresses a stream in either literal mode and any dictionary size.</summary>
    public static byte[] Explode(byte[] data)
    {
        ArgumentNullException.ThrowIfNull(data);
        if (data.Length < 2 || data[0] > 1 || data[1] is < 4 or > 6)
            throw new InvalidDataException("Not a PKWARE DCL stream (bad header).");

        bool codedLiterals = data[0] == 1;
        int dictionaryBits = data[1];
        int bitPosition = 16;
        int Bits(int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++, bitPosition++)
            {
                if (bitPosition >> 3 >= data.Length)
                    throw new InvalidDataException("The PKWARE DCL stream ends before its end code.");
                value |= ((data[bitPosition >> 3] >> (bitPosition & 7)) & 1) << i;
            }
            return value;
        }

        var output = new List<byte>(data.Length * 4);
        while (true)
        {
            if (Bits(1) == 0)
            {
                output.Add((byte)(codedLiterals ? Literals.Decode(Bits) : Bits(8)));
                continue;
            }

            int symbol = Lengths.Decode(Bits);
            int length = LengthBase[symbol] + Bits(LengthExtra[symbol]);
            if (length == EndOfStream)
                break;

            // Two-byte matches reach back at most 256 bytes, with two low distance bits.
            int lowBits = length == 2 ? 2 : dictionaryBits;
            int distance = (Distances.Decode(Bits) << lowBits) + Bits(lowBits) + 1;
            if (distance > output.Count)
                throw new InvalidDataException("The PKWARE DCL stream refers back before its start.");
            for (int i = 0; i < length; i++)
                output.Add(output[output.Count - distance]);
        }

        return output.ToArray();
    }

    /// <summary>A canonical Huffman code, kept as the stream bits of each symbol.</summary>
    private sealed class HuffmanCode
    {
        private readonly int[] _bits;
        private readonly int[] _lengths;
        private readonly Dictionary<int, int> _symbols = new();

        public HuffmanCode(byte[] packedLengths)
        {
            _lengths = packedLengths.SelectMany(b => Enumerable.Repeat(b & 15, (b >> 4) + 1)).ToArray();
            _bits = new int[_lengths.Length];

            // Codes count up in order of length, then symbol; each bit goes out inverted and
            // most significant first, so the stream holds the code reversed and complemented.
            int code = 0, length = 0;
            foreach (int symbol in Enumerable.Range(0, _lengths.Length).OrderBy(s => _lengths[s]))
            {
                code <<= _lengths[symbol] - length;
                length = _lengths[symbol];
                for (int i = 0; i < length; i++)
                    _bits[symbol] |= ((~code >> (length - 1 - i)) & 1) << i;
                _symbols[(length << 16) | _bits[symbol]] = symbol;
                code++;
            }
        }

        public void Put(int symbol, Action<int, int> put) => put(_bits[symbol], _lengths[symbol]);

        public int Decode(Func<int, int> bits)
        {
            int value = 0;
            for (int length = 1; length <= 16; length++)
            {
                value |= bits(1) << (length - 1);
                if (_symbols.TryGetValue((length << 16) | value, out int symbol))
                    return symbol;
            }
            throw new InvalidDataException("Invalid Huffman code in the PKWARE DCL stream.");
        }
    }
}
