namespace ReceivedKeyProcessorApp.Services;

/// <summary>Holds a parsed SGMP packet (header word + key data or signature data).</summary>
public class SgmpKeyPacket
{
    public int PacketIndex { get; set; }
    public SgmpKeyPacketType Type { get; set; }
    /// <summary>Type code from the SGMP header word.</summary>
    public int TypeCode { get; set; }
    /// <summary>Usage subfield from the SGMP header word.</summary>
    public int UsageSubfield { get; set; }
    /// <summary>Hex-encoded header word.</summary>
    public string HeaderWordHex => ToHex(HeaderWord);
    public byte[] HeaderWord { get; set; } = [];
    /// <summary>Hex-encoded key payload.</summary>
    public string KeyDataHex => ToHex(KeyData);
    public byte[] KeyData { get; set; } = [];
    public byte[] Raw { get; set; } = [];

    /// <summary>
    /// Returns lowercase hex with two digits per byte, so a 3-byte array gives 6 characters; null
    /// gives an empty string.
    /// </summary>
    internal static string ToHex(byte[] bytes)
    {
        if (bytes is null) return "";
        return string.Concat(bytes.Select(static b => b.ToString("x2")));
    }
}

/// <summary>One monthly record inside an SGMP key file (458 bytes).</summary>
public class SgmpMonthlyRecord
{
    /// <summary>
    /// One record spans 458 bytes, including a 14-byte label, nine key packets and two signature
    /// packets.
    /// </summary>
    public const int RecordLength = 458;
    public const int LabelSize = 14;
    public const int KeyPacketCount = 9;
    public const int SignaturePacketCount = 2;

    /// <summary>
    /// Labels, CNET and month fields default to empty strings so a partly parsed record never
    /// exposes nulls.
    /// </summary>
    public int RecordIndex { get; set; }
    public string Label { get; set; } = "";
    public string CnetId { get; set; } = "";
    public string MonthDesignator { get; set; } = "";
    public List<SgmpKeyPacket> KeyPackets { get; set; } = [];
    public List<SgmpKeyPacket> SignaturePackets { get; set; } = [];
    /// <summary>
    /// Set by the parser; a file counts as valid only when every record has this true.
    /// </summary>
    public bool ChecksumValid { get; set; }
    public string ChecksumHex { get; set; } = "";
    public byte[] Raw { get; set; } = [];

    /// <summary>
    /// The nine key packet types expected in order.
    /// </summary>
    public static readonly SgmpKeyPacketType[] ExpectedKeyOrder =
    [
        SgmpKeyPacketType.Buek,
        SgmpKeyPacketType.BkekX,
        SgmpKeyPacketType.Btek3,
        SgmpKeyPacketType.Bkekb,
        SgmpKeyPacketType.Bkekr,
        SgmpKeyPacketType.Btek1,
        SgmpKeyPacketType.Btek2,
        SgmpKeyPacketType.Btek1,
        SgmpKeyPacketType.Btek2,
    ];
}
