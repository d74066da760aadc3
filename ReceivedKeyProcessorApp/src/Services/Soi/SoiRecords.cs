/*
 * Reads and writes a .soi data segment: a 14-byte little-endian header of seven counts, fixed
 * tables sized by those counts, then a run of equal-size per-time-period blocks. Parse works out
 * every table offset and the block size from the header counts alone, then slices each region in
 * order; Build writes the same regions in the same order, taking the counts from the lengths of
 * its lists. A net's class is not stored in its record but comes from its position after the
 * header counts, so Nets must be grouped no-callword, then fixed, then random for Parse to read
 * the same classes back. Text goes through Base40Codec and frequency slots through
 * SincgarsFrequencyCodec.
 */
using System.IO;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>A net record: numeric id, net class and name.</summary>
public sealed class SoiNetRecord
{
    /// <summary>The net's numeric id.</summary>
    public ushort NetId { get; set; }

    /// <summary>Type of net (no callword/fixed/random callword).</summary>
    public SoiNetClass NetClass { get; set; }

    /// <summary>Display name.</summary>
    public string Name { get; set; } = string.Empty;
}

/// <summary>A group in the SOI — a named ordered list of net pointers.</summary>
public sealed class SoiGroupRecord
{
    /// <summary>Group name, encoded as 14 bytes.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Up to 52 net pointers, terminated by 0; only the leading non-zero ones are significant.</summary>
    public ushort[] NetPointers { get; set; } = Array.Empty<ushort>();
}

/// <summary>Time-period block — one per time period the key holds.</summary>
public sealed class SoiTimePeriodBlock
{
    /// <summary>Time period number this block belongs to.</summary>
    public int TimePeriod { get; set; }

    /// <summary>One suffix id per suffix description.</summary>
    public byte[] SuffixIds { get; set; } = Array.Empty<byte>();

    /// <summary>One expander id per expander description.</summary>
    public byte[] ExpanderIds { get; set; } = Array.Empty<byte>();

    /// <summary>Challenge sign.</summary>
    public string Sign { get; set; } = string.Empty;

    /// <summary>Counter-response sign.</summary>
    public string Countersign { get; set; } = string.Empty;

    /// <summary>Frequencies for the slots — one pair (manual + cue) per net slot.</summary>
    public List<SincgarsFrequencyCodec.FrequencyPair> Frequencies { get; set; } = new();

    /// <summary>Callsigns, one per net slot, 2 bytes each.</summary>
    public string[] Callsigns { get; set; } = Array.Empty<string>();

    /// <summary>Random callwords, one per RANDOM net slot, 10 bytes each.</summary>
    public string[] RandomCallwords { get; set; } = Array.Empty<string>();
}

/// <summary>
/// Reader/builder for a signal operating instructions (.soi) data segment: a 14-byte header of
/// counts, 17 smoke/pyro bytes, suffix and expander descriptions, net records, group records,
/// fixed callwords and one block per time period.
/// <para/>
/// Multi-byte integers are little-endian. <see cref="ComputeHeaderTpSizes"/> reports the same
/// value in all five TP-size slots.
/// </summary>
public sealed class RdsSoiImage
{
    // ---------------------------------------------------------------------------------------
    // FIXED SIZES (all multi-byte integers are little-endian)
    // ---------------------------------------------------------------------------------------
    public const int SizeOfHeader = 14;           // NumPyro,NumSuffix,NumExp,NoCS,Fix,Rand,NumGroup
    public const int SizeOfSmokePyro = 17;        // smoke/pyro meaning bytes
    public const int SizeOfSuffixDescr = 14;      // one 14-byte Base40 text field per suffix
    public const int SizeOfExpanderDescr = 14;    // one 14-byte Base40 text field per expander
    /// <summary>
    /// 2 + 14 = 16 bytes per net record.
    /// </summary>
    public const int SizeOfNet = 16;              // 2-byte net id then 14-byte Base40 name
    public const int SizeOfNetName = 14;
    /// <summary>
    /// 14 + 52 × 2 = 118 bytes per group record.
    /// </summary>
    public const int SizeOfGroup = 118;           // 14-byte Base40 group name + 52 two-byte net pointers (0 = end)
    public const int SizeOfGroupName = 14;
    public const int MaxGroupNetPtrs = 52;
    public const int SizeOfSign = 8;
    public const int SizeOfCounterSign = 8;
    /// <summary>
    /// Three bytes decoded by SincgarsFrequencyCodec.Unpack into a manual/cue pair.
    /// </summary>
    public const int SizeOfFrequency = 3;         // SincgarsFrequencyCodec manual+cue pair
    public const int SizeOfCallSign = 2;
    public const int SizeOfRandomCallword = 10;
    public const int SizeOfFixedCallword = 10;

    public const int MaxPyroRows = 17;
    public const int MaxSuffixRows = 99;
    public const int MaxExpanderRows = 26;
    /// <summary>
    /// Checked against Nets.Count by ValidateForBuild before anything is written.
    /// </summary>
    public const int MaxNetRows = 750;            // NoCS + Fix + Rand <= 750
    public const int MaxGroupRows = 150;
    public const int MaxTotalNetRows = 1300;

    private const int TableSizeConstant = 42;
    private const int QuickRefSizeConstant = 80;
    /// <summary>
    /// These per-item weights feed only ComputeHeaderTpSizes and are not on-disk sizes; a net
    /// weighs 21 there but takes 16 bytes in the net table.
    /// </summary>
    private const int SuffixSizeConstant = 15;
    private const int ExpanderSizeConstant = 15;
    private const int NetSizeConstant = 21;
    private const int CallwordSizeConstant = 10;
    private const int GroupSizeConstant = 17;
    private const int GroupNetSizeConstant = 2;

    // Per-time-period block offsets:
    //   suffix ids[NumSuffix] | expander ids[NumExp] | sign[8] | countersign[8] | freq[NetCount*3] |
    //   callsigns[NetCount*2] | random callwords[NumRandomNets*10]
    // where NetCount = NoCallwordNets + FixedNets + RandomNets.

    public static readonly string[] MeaningTexts =
    {
        "NO MEANING - USE ONLY FOR SCREENING OPERATIONS",
        "REAL EMERGENCY SEND ASSISTANCE TO THIS AREA",
        "TARGET DESIGNATION",
        "SAFE TO LAND, PARACHUTE, OR DROP SUPPLIES HERE",
        "DANGER DO NOT LAND,DROP SUPPLIES, PARACHUTE HERE",
        "NO MEANING USE FOR ILLUMINATION ONLY",
        "NO MEANING USE FOR ILLUMINATION ONLY",
        "REQUEST SUPPORTING FIRES",
        "LIFT SUPPORTING FIRES",
        "CHALLENGE: ARE YOU FRIENDLY",
        "REPLY: FRIENDLY TROOPS DO NOT BOMB OR STRAFE",
        "CEASE ALL FIRES / CEASE AIR STRIKE",
        "COMMENCE FIRING / LAUNCH ATTACK",
        "BREAK CONTACT WITH ENEMY WITHDRAW",
        "AIR STRIKE, CBR, GROUND ATTACK ANTICIPATED",
        "OBJECTIVE TAKEN / MISSION ACCOMPLISHED",
        "SPARE",
    };

    // ---------------------------------------------------------------------------------------
    // DATA
    // ---------------------------------------------------------------------------------------
    public byte[] SmokePyroMeanings { get; set; } = new byte[SizeOfSmokePyro];

    /// <summary>
    /// Its length is the suffix count written to the header, and it fixes how many suffix id bytes
    /// every time-period block holds.
    /// </summary>
    public string[] SuffixDescriptions { get; set; } = Array.Empty<string>();

    public string[] ExpanderDescriptions { get; set; } = Array.Empty<string>();

    /// <summary>
    /// List order is the on-disk order; Parse assigns classes by index, so this order decides each
    /// net's class after a round trip.
    /// </summary>
    public List<SoiNetRecord> Nets { get; set; } = new();

    public List<SoiGroupRecord> Groups { get; set; } = new();

    /// <summary>
    /// One entry per fixed net in slot order; Build pads a short array with blanks and ignores
    /// entries past the fixed-net count.
    /// </summary>
    public string[] FixedCallwords { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Each block is written at the same fixed size, which Parse uses to step from one block to the
    /// next.
    /// </summary>
    public List<SoiTimePeriodBlock> TimePeriods { get; set; } = new();

    // ---------------------------------------------------------------------------------------
    // COUNTS
    // ---------------------------------------------------------------------------------------
    public int NoCallwordNetCount => CountNets(SoiNetClass.NoCallword);
    /// <summary>
    /// Each count rescans Nets on every access, so Build reads them once into locals.
    /// </summary>
    public int FixedNetCount => CountNets(SoiNetClass.Fixed);
    public int RandomNetCount => CountNets(SoiNetClass.Random);
    public int TotalNetCount => Nets.Count;

    /// <summary>
    /// Linear scan returning how many nets carry the given class; 0 for an empty list.
    /// </summary>
    private int CountNets(SoiNetClass cls)
    {
        int n = 0;
        foreach (SoiNetRecord net in Nets)
        {
            if (net.NetClass == cls)
            {
                n++;
            }
        }

        return n;
    }

    // ---------------------------------------------------------------------------------------
    // PARSE
    // ---------------------------------------------------------------------------------------
    public static RdsSoiImage Parse(byte[] image)
    {
        if (image == null)
        {
            throw new ArgumentNullException(nameof(image));
        }
        if (image.Length < SizeOfHeader)
        {
            // Only the header is checked here; the tables are bounds-checked together once their
            // total size is known.
            throw new FormatException("SOI image too short for the 14-byte header.");
        }

        var result = new RdsSoiImage();

        // Header: the first short is the pyro line count (not needed here); the rest are counts.
        ReadInt16(image, 0);
        int numSuffix = ReadInt16(image, 2);
        int numExpanders = ReadInt16(image, 4);
        int noCallwordNets = ReadInt16(image, 6);
        int fixedNets = ReadInt16(image, 8);
        int randomNets = ReadInt16(image, 10);
        int numGroup = ReadInt16(image, 12);
        int totalNets = noCallwordNets + fixedNets + randomNets;

        // Offsets inside one time-period block. Example: 2 suffixes, 1 expander, 3 nets of which 1
        // random gives expander 2, sign 3, countersign 11, frequencies 19, callsigns 28, random
        // callwords 34 and a block size of 44.
        int suffixOffsetInBlock = 0;          // suffix ids are the first sub-block
        int expanderOffsetInBlock = suffixOffsetInBlock + numSuffix;
        int signOffset = expanderOffsetInBlock + numExpanders;
        int counterSignOffset = signOffset + SizeOfSign;
        int frequencyOffset = counterSignOffset + SizeOfCounterSign;
        int callsignOffset = frequencyOffset + totalNets * SizeOfFrequency;
        int randomCallwordOffset = callsignOffset + totalNets * SizeOfCallSign;
        int tpBlockSize = randomCallwordOffset + randomNets * SizeOfRandomCallword;

        // Offsets from the start of the image. Example: 2 suffixes, 1 expander, 3 nets with 1
        // fixed, 1 group gives smoke/pyro 14, suffix text 31, expander text 59, net table 73,
        // groups 121, fixed callwords 239, first block 249.
        int headerEnd = SizeOfHeader;
        int smokePyroOffset = headerEnd;
        int suffixTextOffset = smokePyroOffset + SizeOfSmokePyro;
        int expanderTextOffset = suffixTextOffset + numSuffix * SizeOfSuffixDescr;
        int netTableOffset = expanderTextOffset + numExpanders * SizeOfExpanderDescr;
        int groupTableOffset = netTableOffset + noCallwordNets * SizeOfNet + fixedNets * SizeOfNet + randomNets * SizeOfNet;
        int fixedCallwordsOffset = groupTableOffset + numGroup * SizeOfGroup;
        int timePeriodStart = fixedCallwordsOffset + fixedNets * SizeOfFixedCallword;

        // Smoke/pyro meanings
        if (image.Length >= smokePyroOffset + SizeOfSmokePyro)
        {
            // Copied only when all 17 bytes exist; otherwise the array keeps its zero fill.
            Array.Copy(image, smokePyroOffset, result.SmokePyroMeanings, 0, SizeOfSmokePyro);
        }

        // Every table read below lies before timePeriodStart, so this single check keeps those
        // reads inside the image.
        if (image.Length < timePeriodStart)
        {
            throw new FormatException("SOI image truncated before the time-period blocks.");
        }

        // Descriptions
        result.SuffixDescriptions = new string[numSuffix];
        for (int i = 0; i < numSuffix; i++)
        {
            // Each description is a fixed 14-byte Base40 field, read at a stride of 14.
            result.SuffixDescriptions[i] = Base40Codec.Unpack(image, suffixTextOffset + i * SizeOfSuffixDescr, SizeOfSuffixDescr);
        }

        result.ExpanderDescriptions = new string[numExpanders];
        for (int i = 0; i < numExpanders; i++)
        {
            result.ExpanderDescriptions[i] = Base40Codec.Unpack(image, expanderTextOffset + i * SizeOfExpanderDescr, SizeOfExpanderDescr);
        }

        // Nets and groups
        result.Nets = new List<SoiNetRecord>(totalNets);
        // Class comes from position: with 2 no-callword and 1 fixed net, indexes 0 and 1 are
        // NoCallword, 2 is Fixed and 3 onward are Random.
        for (int i = 0; i < totalNets; i++)
        {
            int netOffset = netTableOffset + i * SizeOfNet;
            var net = new SoiNetRecord
            {
                NetId = (ushort)(image[netOffset] | (image[netOffset + 1] << 8)),
                Name = Base40Codec.Unpack(image, netOffset + 2, SizeOfNetName),
                NetClass = i < noCallwordNets ? SoiNetClass.NoCallword :
                           i < noCallwordNets + fixedNets ? SoiNetClass.Fixed : SoiNetClass.Random,
            };
            result.Nets.Add(net);
        }

        result.Groups = new List<SoiGroupRecord>(numGroup);
        for (int g = 0; g < numGroup; g++)
        {
            int groupOffset = groupTableOffset + g * SizeOfGroup;
            var pointers = new List<ushort>(MaxGroupNetPtrs);
            for (int p = 0; p < MaxGroupNetPtrs; p++)
            {
                // Little-endian pointer read straight after the 14-byte group name.
                ushort ptr = (ushort)(image[groupOffset + SizeOfGroupName + p * 2] | (image[groupOffset + SizeOfGroupName + p * 2 + 1] << 8));
                // The first zero ends the list, so any pointers stored after a zero are dropped;
                // at most 52 are read.
                if (ptr == 0)
                {
                    break;
                }
                pointers.Add(ptr);
            }
            result.Groups.Add(new SoiGroupRecord
            {
                Name = Base40Codec.Unpack(image, groupOffset, SizeOfGroupName),
                NetPointers = pointers.ToArray(),
            });
        }

        // Fixed callwords (one per FIXED net slot, in slot order)
        result.FixedCallwords = new string[fixedNets];
        for (int c = 0; c < fixedNets; c++)
        {
            // Fixed callwords are stored in fixed-net slot order, one 10-byte field each.
            result.FixedCallwords[c] = Base40Codec.Unpack(image, fixedCallwordsOffset + c * SizeOfFixedCallword, SizeOfFixedCallword);
        }

        // Time-period blocks
        int tpAvailable = image.Length - timePeriodStart;
        // Integer division counts whole blocks only; 100 bytes left with a 44-byte block gives 2
        // blocks and the last 12 bytes are ignored. Math.Max keeps the divisor at least 1.
        int tpCount = tpAvailable / Math.Max(tpBlockSize, 1);
        for (int tp = 0; tp < tpCount; tp++)
        {
            int blockStart = timePeriodStart + tp * tpBlockSize;
            if (blockStart + tpBlockSize > image.Length)
            {
                break;
            }

            // Suffix and expander ids are raw bytes, copied without decoding.
            var block = new SoiTimePeriodBlock { SuffixIds = new byte[numSuffix], ExpanderIds = new byte[numExpanders] };
            Array.Copy(image, blockStart + suffixOffsetInBlock, block.SuffixIds, 0, numSuffix);
            Array.Copy(image, blockStart + expanderOffsetInBlock, block.ExpanderIds, 0, numExpanders);
            block.Sign = Base40Codec.Unpack(image, blockStart + signOffset, 8);
            block.Countersign = Base40Codec.Unpack(image, blockStart + counterSignOffset, 8);

            block.Frequencies = new List<SincgarsFrequencyCodec.FrequencyPair>(totalNets);
            for (int f = 0; f < totalNets; f++)
            {
                // Manual comes from the upper channel and Cue from the lower, matching the
                // argument order Pack expects.
                block.Frequencies.Add(SincgarsFrequencyCodec.Unpack(image, blockStart + frequencyOffset + f * SizeOfFrequency));
            }

            block.Callsigns = new string[totalNets];
            for (int c = 0; c < totalNets; c++)
            {
                // One 2-byte callsign per net, in the same slot order as the net table.
                block.Callsigns[c] = Base40Codec.Unpack(image, blockStart + callsignOffset + c * SizeOfCallSign, SizeOfCallSign);
            }

            block.RandomCallwords = new string[randomNets];
            for (int rc = 0; rc < randomNets; rc++)
            {
                // Random callwords cover random nets only, so index rc is the position among
                // random nets, not among all nets.
                block.RandomCallwords[rc] = Base40Codec.Unpack(image, blockStart + randomCallwordOffset + rc * SizeOfRandomCallword, SizeOfRandomCallword);
            }

            result.TimePeriods.Add(block);
        }

        return result;
    }

    // ---------------------------------------------------------------------------------------
    // BUILD
    // ---------------------------------------------------------------------------------------
    /// <summary>
    /// Writes the .soi data segment — header, counts, smoke/pyro meanings, suffix
    /// and expander descriptions, net records, group records, fixed callwords and time-period
    /// blocks. Throws <see cref="InvalidOperationException"/> past the table limits.
    /// </summary>
    public byte[] Build()
    {
        // Runs first so an over-limit image throws before any byte is produced.
        ValidateForBuild();

        int numSuffix = SuffixDescriptions.Length;
        int numExpanders = ExpanderDescriptions.Length;
        int noCallwordNets = NoCallwordNetCount;
        int fixedNets = FixedNetCount;
        int randomNets = RandomNetCount;
        int totalNets = Nets.Count;
        int numGroup = Groups.Count;
        // The header reports 1 pyro line when any meaning byte is non-zero and 0 otherwise; Parse
        // does not read this value back.
        int numPyroLines = HasSmokePyroData() ? 1 : 0;

        using var stream = new MemoryStream();

        // Header
        WriteInt16(stream, numPyroLines);
        WriteInt16(stream, numSuffix);
        WriteInt16(stream, numExpanders);
        WriteInt16(stream, noCallwordNets);
        WriteInt16(stream, fixedNets);
        WriteInt16(stream, randomNets);
        WriteInt16(stream, numGroup);

        // Smoke/pyro meanings (17 bytes), always present.
        stream.Write(SmokePyroMeanings, 0, SizeOfSmokePyro);

        // Suffixes + expanders
        foreach (string suffix in SuffixDescriptions)
        {
            stream.Write(Base40Codec.Pack(suffix, SizeOfSuffixDescr));
        }

        foreach (string expander in ExpanderDescriptions)
        {
            stream.Write(Base40Codec.Pack(expander, SizeOfExpanderDescr));
        }

        // Net records (id + name), and group records
        foreach (SoiNetRecord net in Nets)
        {
            // Net id is written low byte first, as Parse reads it.
            stream.WriteByte((byte)(net.NetId & 0xFF));
            stream.WriteByte((byte)(net.NetId >> 8));
            stream.Write(Base40Codec.Pack(net.Name, SizeOfNetName));
        }

        foreach (SoiGroupRecord group in Groups)
        {
            stream.Write(Base40Codec.Pack(group.Name, SizeOfGroupName));
            // The zero-filled 104-byte buffer gives the 0 terminator after the last pointer; a
            // group with all 52 pointers has no terminator, and Parse reads all 52.
            var ptrs = new byte[MaxGroupNetPtrs * 2];
            for (int p = 0; p < group.NetPointers.Length && p < MaxGroupNetPtrs; p++)
            {
                ptrs[p * 2] = (byte)(group.NetPointers[p] & 0xFF);
                ptrs[p * 2 + 1] = (byte)(group.NetPointers[p] >> 8);
            }
            stream.Write(ptrs);
        }

        // Fixed callwords, one per fixed net as Parse reads them; a short list is padded with blanks.
        for (int c = 0; c < fixedNets; c++)
        {
            string callword = c < FixedCallwords.Length ? FixedCallwords[c] : string.Empty;
            stream.Write(Base40Codec.Pack(callword, SizeOfFixedCallword));
        }

        // Time-period blocks
        foreach (SoiTimePeriodBlock tp in TimePeriods)
        {
            // Ids are truncated or zero-padded to the table counts, so every block has the size
            // Parse computes from the header.
            var suffixIds = new byte[numSuffix];
            for (int i = 0; i < numSuffix && i < tp.SuffixIds.Length; i++)
            {
                suffixIds[i] = tp.SuffixIds[i];
            }
            stream.Write(suffixIds);

            var expanderIds = new byte[numExpanders];
            for (int i = 0; i < numExpanders && i < tp.ExpanderIds.Length; i++)
            {
                expanderIds[i] = tp.ExpanderIds[i];
            }
            stream.Write(expanderIds);

            stream.Write(Base40Codec.Pack(tp.Sign, 8));
            stream.Write(Base40Codec.Pack(tp.Countersign, 8));

            for (int f = 0; f < totalNets; f++)
            {
                // Missing slots are written as 00 00 00. Pack throws ArgumentException for a pair
                // it cannot encode, which stops Build partway.
                SincgarsFrequencyCodec.FrequencyPair freq = f < tp.Frequencies.Count
                    ? tp.Frequencies[f]
                    : new SincgarsFrequencyCodec.FrequencyPair(0, 0);
                stream.Write(SincgarsFrequencyCodec.Pack(freq.Manual, freq.Cue));
            }

            for (int c = 0; c < totalNets; c++)
            {
                // Missing callsigns become blank 2-byte fields, so the block keeps its full size.
                string callsign = c < tp.Callsigns.Length ? tp.Callsigns[c] : string.Empty;
                stream.Write(Base40Codec.Pack(callsign, SizeOfCallSign));
            }

            for (int rc = 0; rc < randomNets; rc++)
            {
                // Written only for the random-net count, in random-net order.
                string callword = rc < tp.RandomCallwords.Length ? tp.RandomCallwords[rc] : string.Empty;
                stream.Write(Base40Codec.Pack(callword, SizeOfRandomCallword));
            }
        }

        return stream.ToArray();
    }

    private void ValidateForBuild()
    {
        // Limits on table sizes; group pointer counts are checked separately below.
        if (SuffixDescriptions.Length > MaxSuffixRows)
        {
            throw new InvalidOperationException($"Too many suffixes ({SuffixDescriptions.Length} > {MaxSuffixRows}).");
        }
        if (ExpanderDescriptions.Length > MaxExpanderRows)
        {
            throw new InvalidOperationException($"Too many expanders ({ExpanderDescriptions.Length} > {MaxExpanderRows}).");
        }
        if (TotalNetCount > MaxNetRows)
        {
            throw new InvalidOperationException($"Too many nets ({TotalNetCount} > {MaxNetRows}).");
        }
        if (Groups.Count > MaxGroupRows)
        {
            throw new InvalidOperationException($"Too many groups ({Groups.Count} > {MaxGroupRows}).");
        }
        foreach (SoiGroupRecord group in Groups)
        {
            // A group over 52 pointers is refused here rather than silently cut, although Build's
            // own loop would stop at 52.
            if (group.NetPointers.Length > MaxGroupNetPtrs)
            {
                throw new InvalidOperationException($"Group '{group.Name}' has more than {MaxGroupNetPtrs} net pointers.");
            }
        }
    }

    /// <summary>
    /// True when any meaning byte is non-zero; an all-zero array counts as no data.
    /// </summary>
    private bool HasSmokePyroData()
    {
        foreach (byte b in SmokePyroMeanings)
        {
            if (b != 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The table data size reported in the header's TP-size slots; the same value is
    /// returned for all five slots.
    /// </summary>
    public int[] ComputeHeaderTpSizes()
    {
        // Example: no smoke data, 2 suffixes, 1 expander, 3 nets with 1 fixed, 1 group with 4
        // pointers gives 138 + 30 + 15 + 63 + 10 + 17 + 8 = 281.
        int smokePyroBytes = HasSmokePyroData() ? SizeOfSmokePyro : 0;

        int netPointerCount = 0;
        foreach (SoiGroupRecord group in Groups)
        {
            // Each group contributes at most 52 pointers, the same cap Build writes.
            netPointerCount += Math.Min(group.NetPointers.Length, MaxGroupNetPtrs);
        }

        int perLine = 138
                    + smokePyroBytes
                    + SuffixDescriptions.Length * SuffixSizeConstant
                    + ExpanderDescriptions.Length * ExpanderSizeConstant
                    + TotalNetCount * NetSizeConstant
                    + FixedNetCount * CallwordSizeConstant
                    + Groups.Count * GroupSizeConstant
                    + netPointerCount * GroupNetSizeConstant;

        return new[] { perLine, perLine, perLine, perLine, perLine };
    }

    // ---------------------------------------------------------------------------------------
    // HELPERS
    // ---------------------------------------------------------------------------------------
    private static int ReadInt16(byte[] data, int offset)
    {
        // Little-endian, and the cast to short sign-extends, so bytes FF FF read as -1.
        return (short)(data[offset] | (data[offset + 1] << 8));
    }

    private static void WriteInt16(Stream stream, int value)
    {
        // Low byte first; only the low 16 bits of value are written.
        stream.WriteByte((byte)(value & 0xFF));
        stream.WriteByte((byte)((value >> 8) & 0xFF));
    }

    private static void EnsureLength(byte[] data, int required, string what)
    {
        if (data.Length < required)
        {
            throw new FormatException("SOI image truncated (" + what + ").");
        }
    }
}
