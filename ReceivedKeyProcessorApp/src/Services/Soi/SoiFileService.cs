/*
 * Saves SOI edition data as a binary file and reads it back. Save builds the image from the data,
 * compresses it with PkwareDcl.Implode and writes a fixed 34-byte header followed by the
 * compressed payload. Load checks the magic and version, reads the header fields and checks that
 * the payload fits, then explodes and parses the payload and keeps the header's edition and
 * classification. ExportCt3Stream passes the header fields and the compressed image to
 * SoiCt3Transfer.BuildSoiTransfer. The compressed-image pair moves only the payload, with no
 * header. All multi-byte integers are little-endian.
 */
namespace ReceivedKeyProcessorApp.Services.Soi;

/// <summary>
/// SOI material as a disk file. The payload inside is the SOI image compressed
/// with the PKWARE Data Compression Library. <see cref="ExportCt3Stream"/> and
/// <see cref="ImportCompressedImage"/> handle the same image for CT3 transfers.
///
/// File layout: "RKSO" magic | version | classification | tpStart | tpEnd |
/// edition (2 chars) | 5 x uint32 LE TP segment sizes | uint32 LE payload
/// length | payload (PKWARE implode).
/// </summary>
public static class SoiFileService
{
    private static readonly byte[] Magic = "RKSO"u8.ToArray();
    private const byte Version = 1;
    /// <summary>
    /// Offsets: magic 0-3, version 4, classification 5, tpStart 6, tpEnd 7, edition 8-9, TP sizes
    /// 10-29, payload length 30-33, payload from 34.
    /// </summary>
    public const int HeaderSize = 4 + 1 + 1 + 1 + 1 + 2 + (5 * 4) + 4; // = 34

    public static void Save(string path, SoiEditionData data)
    {
        if (string.IsNullOrWhiteSpace(path)) { throw new ArgumentException("File path is required.", nameof(path)); }

        byte[] compressed = PkwareDcl.Implode(data.ToImage().Build(), 6);
        int[] tpSizes = data.ToImage().ComputeHeaderTpSizes();

        using var stream = new FileStream(path, FileMode.Create, FileAccess.Write);
        stream.Write(Magic);
        stream.WriteByte(Version);
        // Byte casts keep only the low 8 bits, so a value of 257 is stored as 1.
        stream.WriteByte((byte)data.Classification);
        stream.WriteByte((byte)data.TpStart);
        stream.WriteByte((byte)data.TpEnd);
        var editionBytes = System.Text.Encoding.ASCII.GetBytes(data.Edition ?? string.Empty);
        // Edition is always exactly two bytes: longer text is cut to two, and "A" is written as
        // 'A' followed by one zero byte.
        stream.Write(editionBytes, 0, Math.Min(2, editionBytes.Length));
        if (editionBytes.Length < 2) { stream.Write(new byte[2 - editionBytes.Length]); }
        foreach (var size in tpSizes)
        {
            // Written little-endian, byte by byte, in the same way as WriteUInt32Le.
            stream.WriteByte((byte)(size & 0xFF));
            stream.WriteByte((byte)((size >> 8) & 0xFF));
            stream.WriteByte((byte)((size >> 16) & 0xFF));
            stream.WriteByte((byte)((size >> 24) & 0xFF));
        }
        WriteUInt32Le(stream, (uint)compressed.Length);
        stream.Write(compressed);
    }

    public static SoiEditionData Load(string path)
    {
        var raw = File.ReadAllBytes(path);
        // The length is checked before the magic, so a file shorter than 34 bytes is also reported
        // as bad magic.
        if (raw.Length < HeaderSize || raw[0] != Magic[0] || raw[1] != Magic[1] || raw[2] != Magic[2] || raw[3] != Magic[3])
        {
            throw new FormatException("Not an RKPA SOI file (bad magic).");
        }
        if (raw[4] != Version) { throw new FormatException($"Unsupported SOI file version {raw[4]}."); }

        var data = new SoiEditionData
        {
            Classification = raw[5],
            TpStart = raw[6],
            TpEnd = raw[7],
            Edition = System.Text.Encoding.ASCII.GetString(raw, 8, 2).TrimEnd(),
        };

        int pos = 10;
        var tpSizes = new int[5];
        for (int i = 0; i < 5; i++) { tpSizes[i] = raw[pos] | (raw[pos + 1] << 8) | (raw[pos + 2] << 16) | (raw[pos + 3] << 24); pos += 4; }
        uint payloadLength = (uint)(raw[pos] | (raw[pos + 1] << 8) | (raw[pos + 2] << 16) | (raw[pos + 3] << 24));
        pos += 4;
        // An int plus a uint is computed as a long here, so a very large payload length fails this
        // check instead of wrapping.
        if (pos + payloadLength > raw.Length) { throw new FormatException("SOI file truncated."); }

        var compressed = new byte[payloadLength];
        Array.Copy(raw, pos, compressed, 0, payloadLength);
        // Parses the exploded payload as a full image; only the TP range comes from the header.
        var data2 = SoiEditionData.FromImage(RdsSoiImage.Parse(PkwareDcl.Explode(compressed)), data.TpStart, data.TpEnd);
        // Header values take precedence.
        data2.Edition = data.Edition;
        data2.Classification = data.Classification;
        return data2;
    }

    /// <summary>
    /// SOI image in a CT3 transfer stream.
    /// </summary>
    public static byte[] ExportCt3Stream(SoiEditionData data)
    {
        var image = data.ToImage();
        byte[] compressed = PkwareDcl.Implode(image.Build(), 6);
        return SoiCt3Transfer.BuildSoiTransfer(
            data.Edition, data.TpStart, data.TpEnd, image.ComputeHeaderTpSizes(), (byte)data.Classification,
            compressed, 130);
    }

    /// <summary>PKWARE-imploded SOI image.</summary>
    public static byte[] ExportCompressedImage(SoiEditionData data)
        => PkwareDcl.Implode(data.ToImage().Build(), 6);

    /// <summary>
    /// Defaults to TP range 1..1 because a bare payload has no header to supply the range.
    /// </summary>
    public static SoiEditionData ImportCompressedImage(byte[] compressed, int tpStart = 1, int tpEnd = 1, string edition = "AA")
        => SoiEditionData.FromImage(RdsSoiImage.Parse(PkwareDcl.Explode(compressed)), tpStart, tpEnd);

    private static void WriteUInt32Le(Stream stream, uint value)
    {
        stream.WriteByte((byte)(value & 0xFF));
        stream.WriteByte((byte)((value >> 8) & 0xFF));
        stream.WriteByte((byte)((value >> 16) & 0xFF));
        stream.WriteByte((byte)((value >> 24) & 0xFF));
    }
}
