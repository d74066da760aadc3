namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// The 16-byte tag that heads an RBECs lockout, hopset or TSK record: the record type, its
/// sequence number and, in the last byte, the RBECs CRC-8 of the first fifteen.
/// </summary>
public sealed class RbecsTag
{
    public byte[] Bytes { get; set; } = new byte[16];

    public static RbecsTag Generate(RbecsTagType type, byte sequence)
    {
        var tag = new RbecsTag();
        tag.Bytes[0] = (byte)type;
        tag.Bytes[1] = sequence;
        tag.Bytes[15] = RbecsCrc8.ChecksumBlock(tag.Bytes, 0, 15);
        return tag;
    }
}

/// <summary>One 16-byte lockout cell (see <see cref="SincgarsHopsetCodec"/>).</summary>
public sealed class RbecsCell
{
    public byte[] Bytes { get; set; } = new byte[16];
}

/// <summary>A common lockout record of an LST file: the tag, then the cells.</summary>
public class RbecsCommonLockout
{
    public RbecsTag Tag { get; set; } = new();

    public List<RbecsCell> Cells { get; set; } = new();

    public virtual byte[] BuildPayload()
    {
        var payload = new List<byte>(Tag.Bytes);
        foreach (RbecsCell cell in Cells)
            payload.AddRange(cell.Bytes);
        return payload.ToArray();
    }
}

/// <summary>
/// A net lockout record of an LST file: the tag and cells of the net's hopset, the 16-character
/// net name and the net's two TSK records, each with its own DU header.
/// </summary>
public sealed class RbecsNetLockout : RbecsCommonLockout
{
    public string NetName { get; set; } = string.Empty;

    public RbecsTskRecord Tsk1 { get; set; } = new();

    public RbecsTskRecord Tsk2 { get; set; } = new();

    public override byte[] BuildPayload()
    {
        var payload = new List<byte>(base.BuildPayload());
        RbecsLstFile.AppendPadded(payload, NetName, 16);
        RbecsLstFile.AppendTsk(payload, Tsk1);
        RbecsLstFile.AppendTsk(payload, Tsk2);
        return payload.ToArray();
    }
}

/// <summary>
/// A 48-byte TSK record: the 16-byte tag, the TSK variable (15 bytes and its parity byte), the
/// 15-character name and a footer byte. A net carries its TSK twice: footer 'I' (73) holds the
/// ICOM form with the normal parity, footer 'N' (78) the non-ICOM form with the inverse parity.
/// </summary>
public sealed class RbecsTskRecord
{
    private const int NonIcomFooter = 78;

    public string Name { get; set; } = string.Empty;

    /// <summary>The 15 variable bytes; a longer array is cut, the parity is always computed.</summary>
    public byte[] Tsk { get; set; } = new byte[TskRecord.VariableLength];

    public int Footer { get; set; }

    public RbecsTag Tag { get; set; } = new();

    /// <summary>True for the TSK records inside a net lockout, false for the file's own pair.</summary>
    public bool Version2 { get; set; }

    public byte[] BuildPayload()
    {
        var payload = new List<byte>(48);
        payload.AddRange(Tag.Bytes);
        var variable = new byte[TskRecord.VariableLength];
        Array.Copy(Tsk, variable, Math.Min(Tsk.Length, variable.Length));
        byte parity = RbecsCrc8.ChecksumBlock(variable, 0, variable.Length);
        payload.AddRange(variable);
        payload.Add(Footer == NonIcomFooter ? (byte)~parity : parity);
        RbecsLstFile.AppendPadded(payload, Name, 15);
        payload.Add((byte)Footer);
        return payload.ToArray();
    }

    public static RbecsTskRecord Parse(byte[] data, int offset, bool version2) => new()
    {
        Tag = new RbecsTag { Bytes = data[offset..(offset + 16)] },
        Tsk = data[(offset + 16)..(offset + 31)],
        Name = RbecsLstFile.ReadName(data, offset + 32, 15),
        Footer = data[offset + 47],
        Version2 = version2,
    };
}

/// <summary>Bit order helpers for RBECs data; ACES key disks hold payload bytes bit-reversed.</summary>
public static class RbecsBits
{
    /// <summary>Reverses the bit order of a byte (bit 0 becomes bit 7).</summary>
    public static byte FlipByte(byte value)
    {
        int result = 0;
        for (int bit = 0; bit < 8; bit++)
            result |= ((value >> bit) & 1) << (7 - bit);
        return (byte)result;
    }
}

/// <summary>
/// The RBECs CRC-8 that closes cells, tags and TSK variables: the DS-100-1 CRC-8 (polynomial
/// 85h, initial value 0, result inverted) taken least significant bit first, that is over
/// bit-reversed bytes with the result reversed back. The canonical common sets 6 and 7 of
/// <see cref="SincgarsHopsetCodec.CanonicalCommonSet"/> (60h gives 7Eh, 70h gives E0h) check with it.
/// </summary>
public static class RbecsCrc8
{
    public static byte ChecksumBlock(byte[] data, int offset, int length)
    {
        byte crc = 0;
        for (int i = offset; i < offset + length; i++)
            crc = DS100_1_TagDecoder.Crc8Table[crc ^ RbecsBits.FlipByte(data[i])];
        return RbecsBits.FlipByte((byte)~crc);
    }
}
