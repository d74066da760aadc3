using System.Text;

namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// Reader/builder for an RBECs LST file.
/// <para/>
/// Layout: a FILE HEADER DU at offset 0 (FCI 1023, length 105) holding a 15-char filename and six
/// 15-char key names, then common-lockout DUs (FCI 1023), two 48-byte TSK records (FCI 688), then
/// net-lockout DUs (FCI 1023, each carrying its 16-byte net name and two TSK records), and a
/// four-byte zero end marker.
///
/// <see cref="BuildAcesDiskFile"/> gives the file as stored on an ACES key disk, where the payload
/// regions of the lockout and TSK records are bit-reversed byte by byte.
/// </para>
/// </summary>
public sealed class RbecsLstFile
{
    public const int FileHeaderFci = 1023;  // 0x03FF
    public const int FileHeaderLength = 105;  // 0x69

    public string Filename { get; set; } = string.Empty;

    /// <summary>Six key names, 15 chars each.</summary>
    public string[] Keynames { get; set; } = new string[6];

    public List<RbecsCommonLockout> CommonLockouts { get; set; } = new();

    public RbecsTskRecord Tsk1 { get; set; } = new();

    public RbecsTskRecord Tsk2 { get; set; } = new();

    public List<RbecsNetLockout> NetLockouts { get; set; } = new();

    // ---------------------------------------------------------------
    // Build (normal / un-ACES-transformed bytes)
    // ---------------------------------------------------------------
    public byte[] Build()
    {
        var output = new List<byte>();

        // FILE HEADER DU (FCI 1023)
        AppendDuHeader(output, FileHeaderFci, FileHeaderLength);
        AppendPadded(output, Filename, 15);
        for (int i = 0; i < 6; i++)
        {
            // A Keynames array shorter than six is filled with blank names, so the header always
            // takes exactly 105 bytes: 7 × 15.
            AppendPadded(output, i < Keynames.Length ? Keynames[i] : string.Empty, 15);
        }

        // Common lockout DUs
        foreach (RbecsCommonLockout lockout in CommonLockouts)
        {
            byte[] payload = lockout.BuildPayload();
            // Each lockout DU carries its own payload length, and Parse and FlipPayloadRegions use
            // that length to find cells and names, so the header must always match the payload
            // that follows it.
            AppendDuHeader(output, FileHeaderFci, payload.Length);
            output.AddRange(payload);
        }

        AppendTsk(output, Tsk1);
        AppendTsk(output, Tsk2);

        foreach (RbecsNetLockout net in NetLockouts)
        {
            byte[] payload = net.BuildPayload();
            AppendDuHeader(output, FileHeaderFci, payload.Length);
            output.AddRange(payload);
        }

        // Parse stops the net lockout loop on a DU header of FCI 0 and length 0, so these four
        // zero bytes must come last.
        output.Add(0); output.Add(0); output.Add(0); output.Add(0);  // end marker
        return output.ToArray();
    }

    private static void AppendDuHeader(List<byte> output, int fci, int length)
    {
        output.Add((byte)(fci >> 8));
        output.Add((byte)(fci & 0xFF));
        output.Add((byte)(length >> 8));
        output.Add((byte)(length & 0xFF));
    }

    internal static void AppendPadded(List<byte> output, string text, int length)
    {
        // Fields are space-padded and cut to the given length; characters outside ASCII become '?'
        // under the ASCII encoder, so a name round-trips only if it is ASCII and has no trailing
        // spaces.
        byte[] buffer = new byte[length];
        Array.Fill(buffer, (byte)' ');
        byte[] source = Encoding.ASCII.GetBytes(text ?? string.Empty);
        Array.Copy(source, buffer, Math.Min(source.Length, length));
        output.AddRange(buffer);
    }

    internal static void AppendTsk(List<byte> output, RbecsTskRecord record)
    {
        // TSK records are fixed at 48 bytes; Parse and FlipPayloadRegions both step by 4 + 48 and
        // only flip the first 32 payload bytes.
        AppendDuHeader(output, 688, 48);
        output.AddRange(record.BuildPayload());
    }

    // ---------------------------------------------------------------
    // ACES disk format: payload regions bit-reversed
    // ---------------------------------------------------------------

    /// <summary>
    /// The file as it exists on an ACES key disk: the lockout tag/cell bytes and the first
    /// 32 bytes of each TSK record are bit-reversed; the file header, DU headers and net
    /// names are left as they are.
    /// </summary>
    public byte[] BuildAcesDiskFile()
    {
        return FlipPayloadRegions(Build());
    }

    /// <summary>
    /// Works on a copy and walks the same DU layout as Build, so any change to the order or sizes
    /// in Build has to be made here too.
    /// </summary>
    private static byte[] FlipPayloadRegions(byte[] file)
    {
        var output = new byte[file.Length];
        Array.Copy(file, output, file.Length);

        int offset = 0;

        // file header DU, left as-is
        offset += 4 + FileHeaderLength;

        // The final four bytes are the end marker, so a header starting there is never read.
        while (offset + 4 <= file.Length - 4)   // stop before the end marker
        {
            int fci = (file[offset] << 8) | file[offset + 1];
            int length = (file[offset + 2] << 8) | file[offset + 3];
            offset += 4;

            if (fci == 0 && length == 0)
            {
                break;
            }

            if (fci == 688)
            {
                for (int i = 0; i < 32; i++)
                {
                    output[offset + i] = RbecsBits.FlipByte(file[offset + i]);
                }
                offset += 48;
                continue;
            }

            if (fci == FileHeaderFci)
            {
                // Any 1023 DU of 152 bytes or more is treated as a net lockout, and shorter ones
                // as common lockouts. A common lockout with enough cells to reach that length
                // would be flipped with the net layout.
                if (length >= 152) // net lockout with tag+cells+name+two TSK records
                {
                    // tag
                    for (int i = 0; i < 16; i++)
                    {
                        output[offset + i] = RbecsBits.FlipByte(file[offset + i]);
                    }
                    offset += 16;

                    // Example: a length of 168 gives 168 - 136 = 32 cell bytes, which is two
                    // 16-byte cells after the 16-byte tag.
                    int cellMaskLength = length - 136;
                    for (int i = 0; i < cellMaskLength; i++)
                    {
                        output[offset + i] = RbecsBits.FlipByte(file[offset + i]);
                    }
                    offset += cellMaskLength;

                    // net name left as-is
                    offset += 16;

                    // two TSK records
                    for (int t = 0; t < 2; t++)
                    {
                        // The per-net TSK headers sit inside the net DU payload, so they are
                        // skipped here instead of being read as separate DUs.
                        offset += 4; // tsk header
                        for (int i = 0; i < 32; i++)
                        {
                            output[offset + i] = RbecsBits.FlipByte(file[offset + i]);
                        }
                        offset += 48;
                    }
                }
                else
                {
                    // common lockout: whole payload flipped
                    for (int i = 0; i < length; i++)
                    {
                        output[offset + i] = RbecsBits.FlipByte(file[offset + i]);
                    }
                    offset += length;
                }
                continue;
            }

            // unknown DU - leave the payload untouched
            offset += length;
        }

        return output;
    }

    // ---------------------------------------------------------------
    // Parse
    // ---------------------------------------------------------------
    public static RbecsLstFile Parse(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        var result = new RbecsLstFile();
        int offset = 0;

        int fileHeaderFci = Read16(data, offset);
        int fileHeaderLength = Read16(data, offset + 2);
        if (fileHeaderFci != FileHeaderFci || fileHeaderLength != FileHeaderLength)
        {
            throw new FormatException(
                $"Not an RBECs LST file (header FCI 0x{fileHeaderFci:X4}, length 0x{fileHeaderLength:X4}).");
        }

        result.Filename = ReadName(data, offset + 4, 15);
        offset += 4 + 15;
        for (int i = 0; i < 6; i++)
        {
            result.Keynames[i] = ReadName(data, offset, 15);
            offset += 15;
        }

        // common lockout DU stream until the TSK FCIs
        while (offset + 4 <= data.Length)
        {
            int fci = Read16(data, offset);
            int length = Read16(data, offset + 2);

            if (fci != FileHeaderFci)
            {
                break;
            }

            var lockout = new RbecsCommonLockout { Tag = new RbecsTag { Bytes = Slice(data, offset + 4, 16) } };
            int cellMaskLength = length - 16;
            // Integer division drops any trailing bytes that do not fill a whole 16-byte cell.
            int cellCount = cellMaskLength / 16;  // (length - 16) / 16
            for (int p = 0; p < cellCount; p++)
            {
                RbecsCell cell = new();
                Array.Copy(data, offset + 4 + 16 + p * 16, cell.Bytes, 0, 16);
                lockout.Cells.Add(cell);
            }
            result.CommonLockouts.Add(lockout);

            offset += 4 + length;
        }

        // TSK records
        Expect(data, offset, 688, 48);
        result.Tsk1 = RbecsTskRecord.Parse(data, offset + 4, false);
        offset += 4 + 48;
        Expect(data, offset, 688, 48);
        result.Tsk2 = RbecsTskRecord.Parse(data, offset + 4, false);
        offset += 4 + 48;

        // net lockouts, each tagged by its net name
        while (offset + 4 <= data.Length)
        {
            int fci = Read16(data, offset);
            int length = Read16(data, offset + 2);

            // End-of-LST marker is four zero bytes, not a DU.
            if (fci == 0 && length == 0)
            {
                offset += 4;
                break;
            }

            if (fci != FileHeaderFci)
            {
                break;
            }

            var net = new RbecsNetLockout { Tag = new RbecsTag { Bytes = Slice(data, offset + 4, 16) } };
            // 136 bytes are fixed: a 16-byte tag, a 16-byte net name, and two TSK records of 4 +
            // 48 bytes each.
            int cellMaskLength = length - 136;  // tag + net name + two TSK records
            int cellCount = cellMaskLength / 16;
            for (int p = 0; p < cellCount; p++)
            {
                RbecsCell cell = new();
                Array.Copy(data, offset + 4 + 16 + p * 16, cell.Bytes, 0, 16);
                net.Cells.Add(cell);
            }
            net.NetName = ReadName(data, offset + 4 + 16 + cellMaskLength, 16);

            int tskOffset = offset + 4 + 16 + cellMaskLength + 16;
            Expect(data, tskOffset, 688, 48);
            net.Tsk1 = RbecsTskRecord.Parse(data, tskOffset + 4, true);
            // The second TSK record comes right after the first one's 4-byte header and 48-byte
            // payload, 52 bytes on. Only the first record's header is checked with Expect.
            net.Tsk2 = RbecsTskRecord.Parse(data, tskOffset + 4 + 52, true);

            result.NetLockouts.Add(net);

            offset += 4 + length;
        }

        return result;
    }

    private static int Read16(byte[] data, int offset)
    {
        return (data[offset] << 8) | data[offset + 1];
    }

    private static byte[] Slice(byte[] data, int offset, int length)
    {
        byte[] result = new byte[length];
        Array.Copy(data, offset, result, 0, length);
        return result;
    }

    internal static string ReadName(byte[] data, int offset, int length)
    {
        var builder = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            builder.Append((char)data[offset + i]);
        }

        // Trailing padding spaces are trimmed, so names written with trailing spaces do not
        // round-trip exactly.
        return builder.ToString().TrimEnd();
    }

    private static void Expect(byte[] data, int offset, int fci, int length)
    {
        if (offset + 4 > data.Length || Read16(data, offset) != fci || Read16(data, offset + 2) != length)
        {
            throw new FormatException(
                $"Expected DU 0x{fci:X4}/0x{length:X4} at offset {offset} in LST file.");
        }
    }
}
