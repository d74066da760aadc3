using System.Text;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// One FDU of an 8727 file (a two-byte big-endian FCI, a two-byte big-endian length and that
/// many data bytes), or the whole of a raw binary tag file, with what was decoded from it.
/// </summary>
public class FDU
{
    /// <summary>Offset of the FCI in the file.</summary>
    public int Offset { get; set; }

    /// <summary>The length field as read; Data is shorter when the file is truncated.</summary>
    public int Length { get; set; }

    public ushort FCI { get; set; }
    public string FCIName { get; set; } = string.Empty;

    public byte[] Data { get; set; } = Array.Empty<byte>();

    // Header fields
    public FDUFileHeader? FileHeader { get; set; }
    public int? FrameCount { get; set; }
    public ushort? FixedID { get; set; }
    public byte[]? StationID { get; set; }
    public byte? DS101Address { get; set; }
    public int? FieldSpecifierStartByte { get; set; }
    public int? FieldSpecifierLength { get; set; }

    // Key data
    public byte[]? KeyMaterial { get; set; }
    public string? TextID { get; set; }

    // Tags
    public bool HasDS100_1Tag { get; set; }
    public DS100_1_Tag? DS100_1Tag { get; set; }
    public bool HasMIDS_JTRSTag { get; set; }
    public MIDS_JTRS_Tag? MIDS_JTRSTag { get; set; }
    public bool HasTRTag { get; set; }
    public TRModel? TRTag { get; set; }
    public string? BinaryTagType { get; set; }
    public string? BinaryTagDescription { get; set; }

    /// <summary>Set for command FDUs (low FCI byte 0xFF).</summary>
    public CommandFDUInfo? Command { get; set; }

    public List<string> Errors { get; set; } = new();
    public List<string> Warnings { get; set; } = new();

    /// <summary>
    /// The data, 16 bytes a line, each line starting with its index into the data (the index
    /// CommandField.BytePositions use) and ending with the printable characters.
    /// </summary>
    public string ToHexDump()
    {
        var sb = new StringBuilder();
        for (int line = 0; line < Data.Length; line += 16)
        {
            int count = Math.Min(16, Data.Length - line);
            sb.Append($"{line:X4}  ");
            for (int i = 0; i < 16; i++)
                sb.Append(i < count ? $"{Data[line + i]:X2} " : "   ");
            sb.Append(' ');
            for (int i = 0; i < count; i++)
                sb.Append(Data[line + i] is >= 0x20 and <= 0x7E ? (char)Data[line + i] : '.');
            sb.AppendLine();
        }
        return sb.ToString();
    }
}

/// <summary>
/// The body of a file header FDU (FCI 0x0190 / 0x0290): path length and path, name length and
/// name, file type, encryption flag and the 16-byte TrKEK identifier.
/// </summary>
public class FDUFileHeader
{
    public int PathLength { get; set; }
    public string Path { get; set; } = string.Empty;
    public int NameLength { get; set; }
    public string Name { get; set; } = string.Empty;
    public byte FileType { get; set; }
    public byte EncryptionFlag { get; set; }
    public byte[] TrKEKIdentifier { get; set; } = Array.Empty<byte>();

    public string? TrKEKIdentifierCryptonet { get; set; }
    public string? TrKEKIdentifierEkmsId { get; set; }
    public string? TrKEKIdentifierEdition { get; set; }

    public string FileTypeDisplay => $"0x{FileType:X2}";

    public string EncryptionFlagDisplay => EncryptionFlag switch
    {
        0 => "0x00 (Not encrypted)",
        1 => "0x01 (Encrypted)",
        _ => $"0x{EncryptionFlag:X2} (Unknown)",
    };

    public string TrKEKIdentifierHex => TrKEKIdentifier.Length == 0 ? "(none)" : Convert.ToHexString(TrKEKIdentifier);
}
