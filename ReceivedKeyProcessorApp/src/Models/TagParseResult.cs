using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// What one BinaryTagParser run made of a byte span: the tag layout tried, its score (0 marks it
/// invalid) with a line per check, warnings, the decoded model and how many bytes the tag takes.
/// </summary>
public class TagParseResult
{
    public string TagName { get; set; } = string.Empty;
    public double Score { get; set; }
    public List<string> ScoreBreakdown { get; set; } = new();
    public List<string> Warnings { get; set; } = new();
    public bool IsValid { get; set; }
    public string Description { get; set; } = string.Empty;
    public int ConsumedBytes { get; set; }

    /// <summary>JMPSModel, TRModel, MIDSJTRSModel, IFFModel, CompositeJMPSModel or DS100_1_Tag.</summary>
    public object? Model { get; set; }

    public DS100_1_Tag? DS100_1Tag { get; set; }
    public MIDS_JTRS_Tag? MIDS_JTRSTag { get; set; }
}

/// <summary>The 16-byte JMPS tag: equipment ID, spare, location and two d/m/yyyy dates.</summary>
public class JMPSModel
{
    public byte EquipmentId { get; set; }
    public string EquipmentName { get; set; } = string.Empty;
    public byte[] Spare { get; set; } = new byte[3];
    public string LocationName { get; set; } = string.Empty;
    public byte EffectivityDay { get; set; }
    public byte EffectivityMonth { get; set; }
    public ushort EffectivityYear { get; set; }
    public byte ExpirationDay { get; set; }
    public byte ExpirationMonth { get; set; }
    public ushort ExpirationYear { get; set; }
    public bool ExpirationBeforeEffectivity { get; set; }
}

/// <summary>The 104-byte TR tag (layout in TrTagEncoder).</summary>
public class TRModel
{
    public uint InternalTRKeyId { get; set; }
    public int KeyFunction { get; set; }
    public int Classification { get; set; }
    public int Compartment { get; set; }
    public int CEAAffiliation { get; set; }
    public int WaveformAffiliation { get; set; }
    public uint KeySlotReferenceId { get; set; }
    public int UpdateMethod { get; set; }
    public int UpdateRule { get; set; }
    public int UpdateCount { get; set; }
    public int Spare3 { get; set; }
    public ushort MiniTagCrc { get; set; }

    public uint InternalTRKeyIdRepeat { get; set; }
    public int SourceTagDataFormat { get; set; }

    /// <summary>The same names as the MIDS JTRS extension tag gives this 2-bit field.</summary>
    public string SourceTagDataFormatName =>
        new MIDS_ExtensionTag { SourceTagDataFormatType = SourceTagDataFormat }.SourceTagDataFormatTypeValue;

    public string WaveformInstanceId { get; set; } = string.Empty;
    public uint EcuKekId { get; set; }
    public string ShortTitle { get; set; } = string.Empty;
    public string ExternalEkmsKeyId { get; set; } = string.Empty;
    public string Edition { get; set; } = string.Empty;
    public uint Register { get; set; }
    public int SegmentNumber { get; set; }
    public string TextField { get; set; } = string.Empty;
    public uint KeyEffectivityStartTime { get; set; }
    public string KeyEffectivityStartTimeFormatted { get; set; } = string.Empty;
    public int CryptoPeriod { get; set; }
    public int ControlMethod { get; set; }
    public uint OverallCrc { get; set; }
}

/// <summary>The 103-byte MIDS JTRS tag, flattened from MIDS_JTRS_Tag.</summary>
public class MIDSJTRSModel
{
    public uint InternalJTRSKeyId { get; set; }
    public int KeyFunction { get; set; }
    public int Classification { get; set; }
    public int Compartment { get; set; }
    public int CEAAffiliation { get; set; }
    public int WaveformAffiliation { get; set; }
    public string WaveformInstanceId { get; set; } = string.Empty;
    public uint KeySlotReferenceId { get; set; }
    public uint KeyEffectivityStartTime { get; set; }
    public int CryptoPeriod { get; set; }
    public int ControlMethod { get; set; }
    public int UpdateMethod { get; set; }
    public int UpdateRule { get; set; }
    public int UpdateCount { get; set; }
    public ushort ControlTagCrc { get; set; }
    public uint InternalJTRSKeyIdRepeat { get; set; }
    public int SourceTagDataFormat { get; set; }
    public uint EcuKekId { get; set; }
    public string ShortTitle { get; set; } = string.Empty;
    public int Spare3 { get; set; }
    public string Edition { get; set; } = string.Empty;
    public long Register { get; set; }
    public int SegmentNumber { get; set; }
    public string TextField { get; set; } = string.Empty;
    public uint OverallCrc { get; set; }
}

/// <summary>
/// An IFF fill: FCI 0x01B0, DU length, DS-100-1 tag, key type, KEK location, m/d/yyyy date, key,
/// optional text, then a CRC-32 after the DU.
/// </summary>
public class IFFModel
{
    public ushort FCI { get; set; }
    public ushort DULength { get; set; }
    public DS100_1_Tag DS100_1Tag { get; set; } = new();
    public byte KeyType { get; set; }
    public byte KEKLocation { get; set; }
    public byte Month { get; set; }
    public byte Day { get; set; }
    public ushort Year { get; set; }
    public byte[]? KeyData { get; set; }
    public string TextField { get; set; } = string.Empty;
    public uint OverallCrc { get; set; }
}

/// <summary>A JMPS tag followed by a DS-100-1 tag, the key and an optional 16-byte text.</summary>
public class CompositeJMPSModel
{
    public JMPSModel JMPS { get; set; } = new();
    public DS100_1_Tag DS100_1Tag { get; set; } = new();
    public byte[]? KeyData { get; set; }
    public string TextField { get; set; } = string.Empty;
}
