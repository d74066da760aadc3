using System.Globalization;
using System.Text;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Builds what the app saves or sends for stored keys: 8727 content (a file header FDU, one key
/// data FDU per segment and an end of file FDU, each FDU being FCI(2) + length(2), both big-endian,
/// then the data, as FDUViewerService reads them), the segment's DS-100-1 tag, and the IFF tag and
/// fill bytes.
/// </summary>
public class FDUExportService
{
    private const string FileName = "KEYS.DAT";
    private const int TextIdLength = 16;

    /// <summary>
    /// The 8727 content of the segments in segment number order: the 0x02xx issue FDUs, or the
    /// 0x01xx fill FDUs. No segment gives no content.
    /// </summary>
    public byte[] Generate8727Content(List<Segment> segments, bool isIssue)
    {
        if (segments == null || segments.Count == 0)
            return Array.Empty<byte>();

        byte form = isIssue ? (byte)0x02 : (byte)0x01;
        var result = new List<byte>();

        // Path (none), name, file type 1, not encrypted, and an empty TrKEK identifier.
        var header = new List<byte> { 0x00, (byte)FileName.Length };
        header.AddRange(Encoding.ASCII.GetBytes(FileName));
        header.AddRange(new byte[] { 0x01, 0x00 });
        header.AddRange(new byte[16]);
        AddFdu(result, form, 0x90, header);

        foreach (var segment in segments.OrderBy(s => s.Number))
        {
            var data = new List<byte>(CreateDS100Tag(segment));
            data.AddRange(StoredKeyBytes(segment));
            data.AddRange(TextIdBytes(segment));
            AddFdu(result, form, 0xB0, data);
        }

        AddFdu(result, form, 0x98, new List<byte>());
        return result.ToArray();
    }

    /// <summary>
    /// The segment's 32-byte DS-100-1 tag: short title, edition, register and segment number of the
    /// segment's edition. The text flag is set when the segment has a text ID, which the content
    /// built here then carries after the key.
    /// </summary>
    public byte[] CreateDS100Tag(Segment segment)
    {
        // A segment copied without its Edition navigation (the GPS export) has its edition, with
        // its short title, read by EditionId.
        Edition? segmentEdition = segment.Edition;
        if (segmentEdition == null)
        {
            using var db = new KeyContext();
            segmentEdition = db.Editions.Include(e => e.ShortTitle).FirstOrDefault(e => e.EditionId == segment.EditionId);
        }
        var bits = new bool[256];
        var title = (segmentEdition?.ShortTitle?.NationalShortTitle ?? "UNKNOWN").PadRight(24, '\0')[..24];
        // 19 title characters fill bits 0-113; the last 5 follow the flag bits, at 120-149.
        for (int i = 0; i < 24; i++)
            SetBits(bits, i < 19 ? i * 6 : 120 + (i - 19) * 6, 6, SixBit(title[i]));
        SetBits(bits, 115, 1, 1);                                       // format type: DS-100-1
        SetBits(bits, 117, 1, 1);                                       // ownership 4
        SetBits(bits, 118, 1, string.IsNullOrEmpty(segment.TextID) ? 0 : 1);
        SetBits(bits, 119, 1, 1);
        var edition = (segmentEdition?.EditionName ?? "UNKNOWN").PadRight(6, '\0')[..6];
        for (int i = 0; i < 6; i++)
            SetBits(bits, 150 + i * 6, 6, SixBit(edition[i]));
        SetBits(bits, 187, 1, 1);                                       // caveat 2
        SetBits(bits, 188, 36, segmentEdition?.Register ?? 0);
        SetBits(bits, 224, 8, segment.Number & 0xFF);
        SetBits(bits, 232, 4, 6);                                       // use
        SetBits(bits, 236, 3, 1);                                       // classification

        var bytes = new byte[32];
        for (int i = 0; i < 248; i++)
            if (bits[i]) bytes[i / 8] |= (byte)(0x80 >> (i % 8));
        // CRC-8 (polynomial 0x85, inverted) over bytes 0-30, as DS100_1_TagDecoder checks it.
        byte crc = 0;
        for (int i = 0; i < 31; i++)
            crc = DS100_1_TagDecoder.Crc8Table[crc ^ bytes[i]];
        bytes[31] = (byte)~crc;
        return bytes;
    }

    /// <summary>
    /// The IFF tag: the DS-100-1 tag, then the key location type, the decrypt location and the
    /// effective date as month, day and a big-endian year (zeros when the segment has no date).
    /// </summary>
    public byte[] BuildIffTag(Segment segment, byte keyLocationType, byte decryptLocation)
    {
        var date = ParseSegmentDate(segment.SegmentEffectiveDate) ?? ParseSegmentDate(segment.Edition?.EffectiveDate);
        int year = date?.Year ?? 0;
        var tag = new List<byte>(CreateDS100Tag(segment))
        {
            keyLocationType, decryptLocation, (byte)(date?.Month ?? 0), (byte)(date?.Day ?? 0), (byte)(year >> 8), (byte)year
        };
        return tag.ToArray();
    }

    /// <summary>The IFF fill content of a segment: the IFF tag, the key material and the text ID.</summary>
    public byte[] BuildIffFillBytes(Segment segment, byte keyLocationType, byte decryptLocation)
    {
        var bytes = new List<byte>(BuildIffTag(segment, keyLocationType, decryptLocation));
        bytes.AddRange(FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(segment.EncryptedKey));
        bytes.AddRange(TextIdBytes(segment));
        return bytes.ToArray();
    }

    /// <summary>
    /// A stored segment or edition date (yyyyMMdd, yyyy-MM-dd, MM/dd/yyyy ...); null when it is
    /// empty, IRREGULAR or no date.
    /// </summary>
    public static DateTime? ParseSegmentDate(string? value)
    {
        var text = value?.Trim();
        if (string.IsNullOrEmpty(text) || text.Equals("IRREGULAR", StringComparison.OrdinalIgnoreCase))
            return null;
        if (DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact))
            return exact;
        return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date.Date : null;
    }

    private static void AddFdu(List<byte> target, byte form, byte type, List<byte> data)
    {
        target.AddRange(new[] { form, type, (byte)(data.Count >> 8), (byte)data.Count });
        target.AddRange(data);
    }

    /// <summary>
    /// The stored key, decoded and cut or zero-padded to the segment's key size (32 bytes when it
    /// has none); a key that is no Base64 gives zeros.
    /// </summary>
    private static byte[] StoredKeyBytes(Segment segment)
    {
        int size = segment.EncryptedKeySize > 0 ? segment.EncryptedKeySize : 32;
        var key = new byte[size];
        try
        {
            var decoded = Convert.FromBase64String(segment.EncryptedKey ?? string.Empty);
            Array.Copy(decoded, key, Math.Min(decoded.Length, size));
        }
        catch (FormatException)
        {
        }
        return key;
    }

    /// <summary>The text ID in 16 bytes, NUL-padded; nothing when the segment has none.</summary>
    private static byte[] TextIdBytes(Segment segment) => string.IsNullOrEmpty(segment.TextID)
        ? Array.Empty<byte>()
        : Encoding.ASCII.GetBytes(segment.TextID.PadRight(TextIdLength, '\0')[..TextIdLength]);

    /// <summary>DS-100 6-bit characters: A-Z are 1-26, space, digits and signs keep their ASCII code.</summary>
    private static long SixBit(char c) => c switch
    {
        >= 'A' and <= 'Z' => c - 'A' + 1,
        >= ' ' and <= '?' => c,
        _ => 0
    };

    private static void SetBits(bool[] bits, int start, int count, long value)
    {
        for (int i = 0; i < count; i++)
            bits[start + i] = ((value >> (count - 1 - i)) & 1) != 0;
    }
}
