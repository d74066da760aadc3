using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.Services.Soi;
using Xunit;

namespace ReceivedKeyProcessorApp.Tests;

public class FduViewerTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so each test gets its own folder and Dispose removes
    /// only that.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("fdu").FullName;

    private readonly FDUViewerService _service = new(new BinaryTagDetectionEngine(
        new BinaryTagParser(new EquipmentIdLookup(NullLogger<EquipmentIdLookup>.Instance), NullLogger<BinaryTagParser>.Instance),
        NullLogger<BinaryTagDetectionEngine>.Instance));

    public void Dispose() => Directory.Delete(_folder, true);

    private string Write(string name, byte[] bytes)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// Layout is a two-byte big-endian FCI, a two-byte big-endian length, then the data. A length
    /// over 65535 would wrap.
    /// </summary>
    private static byte[] Fdu(ushort fci, byte[] data)
        => new byte[] { (byte)(fci >> 8), (byte)fci, (byte)(data.Length >> 8), (byte)data.Length }.Concat(data).ToArray();

    private static byte[] Ascii(string text, int length) => Encoding.ASCII.GetBytes(text.PadRight(length));

    /// <summary>A file header FDU and a key FDU: DS-100-1 tag flagging text, 16 key bytes, the text ID.</summary>
    private static byte[] Build8727(byte keyByte)
    {
        var tag = Ds100Tag.Build("AKAT 1234", "B", register: 77, segment: 5, use: 3, classification: 2);
        tag[14] |= 0x02; // bit 118: text present
        // Setting bit 118 after Build makes the check byte stale, so the value the decoder expects
        // is written back.
        tag[31] = (byte)new DS100_1_TagDecoder().Decode(tag).FieldErrors.Single(e => e.FieldName == "Parity").ExpectedValue;
        var header = new byte[] { 0, 8 }.Concat(Encoding.ASCII.GetBytes("KEYS.DAT")).Concat(new byte[] { 1, 0 }).Concat(new byte[16]).ToArray();
        var key = Enumerable.Repeat(keyByte, 16).ToArray();
        // The key FDU data is 64 bytes: the 32-byte tag, 16 key bytes, and the text ID padded to
        // 16 characters.
        return Fdu(0x0190, header).Concat(Fdu(0x01B0, tag.Concat(key).Concat(Ascii("TEXT001", 16)).ToArray())).ToArray();
    }

    [Fact]
    public async Task An8727FileParsesIntoItsFdusWithTextIdAndKey()
    {
        var fdus = await _service.Parse8727FileAsync(Write("a.8727", Build8727(0xAB)));

        Assert.Equal(new[] { "File Header (Fill)", "Key Data (Fill)" }, fdus.Select(f => f.FCIName));
        Assert.Equal("KEYS.DAT", fdus[0].FileHeader!.Name);
        Assert.True(fdus[1].HasDS100_1Tag);
        Assert.Equal("AKAT 1234", fdus[1].DS100_1Tag!.ShortTitle);
        Assert.Equal("TEXT001", fdus[1].TextID);
        Assert.Equal(Enumerable.Repeat((byte)0xAB, 16), fdus[1].KeyMaterial!);
        // A well-formed file must produce no error or warning in any FDU.
        Assert.Empty(fdus.SelectMany(f => f.Errors.Concat(f.Warnings)));
        Assert.Contains("TextID: TEXT001", FDUReportBuilder.BuildFduDetails(fdus[1]));
    }

    [Fact]
    public async Task ComparingWithACopyReportsOnlyTheFduThatDiffers()
    {
        var path1 = Write("a.8727", Build8727(0xAB));
        var path2 = Write("b.8727", Build8727(0xCD));

        var result = await _service.CompareFilesAsync(path1, path2);

        var difference = Assert.Single(result.Differences);
        // Only the key byte differs between the files, so only the second FDU is reported, at
        // Index 2.
        Assert.Equal(2, difference.Index);
        Assert.Equal(ComparisonStatus.Difference, difference.Status);
        Assert.True((await _service.CompareFilesAsync(path1, path1)).AreIdentical);
    }

    [Fact]
    public async Task RawMidsJtrsAndJmpsTagsAreRecognised()
    {
        var tag = new MIDS_JTRS_Tag();
        tag.ControlTag.InternalJTRSKeyID = 0x12345678;
        tag.ControlTag.WaveformInstanceID = "LINK16CM001";
        tag.ControlTag.KeyEffectivity.StartTime = 86400;
        tag.ExtensionTag.InternalJTRSKeyID = 0x12345678;
        tag.ExtensionTag.SourceTagDataFormatType = 3;
        tag.ExtensionTag.ShortTitle = "AKAT 1234";
        var path = Write("mids.bin", new MIDS_JTRS_TagDecoder().Encode(tag));

        // Bytes that do not form an 8727 FDU chain are taken as a raw tag.
        Assert.False(await _service.HasClean8727StructureAsync(path));
        var fdu = Assert.Single(await _service.ParseRawBinaryTagFileAsync(path));

        Assert.Equal("MIDS JTRS", fdu.BinaryTagType);
        Assert.True(fdu.HasMIDS_JTRSTag);
        Assert.Equal("AKAT 1234", fdu.MIDS_JTRSTag!.ExtensionTag.ShortTitle);

        // The equipment name comes from the embedded EquipmentIds.json.
        var jmps = Write("jmps.bin", JmpsTagEncoder.BuildJmpsTag(0xCC, "W001", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)));
        var jmpsFdu = Assert.Single(await _service.ParseRawBinaryTagFileAsync(jmps));
        Assert.Equal("JMPS", jmpsFdu.BinaryTagType);
        Assert.Contains("Equip=0xCC (CM-MALD-N)", jmpsFdu.BinaryTagDescription);
    }

    [Fact]
    public async Task ATruncatedFduCarriesAnErrorInsteadOfThrowing()
    {
        var bytes = Build8727(0xAB);
        // Dropping 20 bytes removes the 16-byte text ID and the last 4 key bytes, so the key FDU's
        // length field overstates its data.
        var cut = Write("cut.8727", bytes[..^20]);
        var fdus = await _service.Parse8727FileAsync(cut);

        // The truncated FDU is still listed and carries one error, while the header before it
        // stays clean.
        Assert.Equal(2, fdus.Count);
        Assert.Contains("Truncated", Assert.Single(fdus[1].Errors));
        Assert.Empty(fdus[0].Errors);

        // The page and the compare take it for an 8727 file, not a raw tag.
        Assert.True(await _service.HasClean8727StructureAsync(cut));
        var pairs = await _service.CompareFilesWithAlignmentAsync(cut, Write("a.8727", bytes));
        // The header FDUs of the two files still match.
        Assert.Equal(ComparisonStatus.Match, pairs[0].Status);
        Assert.Contains("Truncated", Assert.Single(pairs[1].FDU1!.Errors));
    }

    private static CommandFDUInfo Ct3(byte msgId, params byte[][] parts)
        => CommandFDUParser.Parse(new byte[] { 0x82, msgId }.Concat(parts.SelectMany(p => p)).ToArray())!;

    private static string Field(CommandFDUInfo info, string label) => info.Fields.First(f => f.Label == label).Value;

    /// <summary>
    /// A 16-character text ID, a 4-character designator and suffix byte 7, for 21 bytes in all.
    /// </summary>
    private static readonly byte[] DataRef = Ascii("NET ALPHA", 16).Concat(Ascii("K001", 4)).Append((byte)7).ToArray();

    [Fact]
    public async Task EachCt3RecordDecodesToItsFields()
    {
        var keyTag = Ct3(0xC5, DataRef, Ds100Tag.Build("AKAT 1234", "B", 1, 5, 3, 2));
        Assert.Equal("CT3 Key Tag Message", keyTag.CommandName);
        Assert.Equal("NET ALPHA", Field(keyTag, "Text ID"));
        Assert.Equal("K001", Field(keyTag, "Designator"));
        Assert.Equal("7", Field(keyTag, "Suffix"));
        Assert.Contains("ShortTitle='AKAT 1234'", Field(keyTag, "DS-100-1 Tag"));

        var cells = new[] { Enumerable.Repeat((byte)0x5A, 16).ToArray() };
        // The parser takes the message without the first four bytes that BuildEpMessage puts in
        // front.
        var hopset = CommandFDUParser.Parse(SoiCt3Transfer.BuildEpMessage(0xC6, "NET ALPHA", "H000", 2, 1, cells)[4..])!;
        Assert.Equal("1 (NON-ICOM)", Field(hopset, "Radio Type"));
        Assert.Equal(string.Concat(Enumerable.Repeat("5A", 16)), Field(hopset, "Cell 1"));

        // Frequencies are in units of 100 Hz, so 300_250 shows as 30.02500 MHz. Pack yields 3
        // bytes, padded with 13 zeros to a 16-byte cell.
        var frequencyCell = SincgarsFrequencyCodec.Pack(300_250, 300_000).Concat(new byte[13]).ToArray();
        var frequency = CommandFDUParser.Parse(SoiCt3Transfer.BuildEpMessage(0xDA, "NET ALPHA", "F001", 0, 0, new[] { frequencyCell })[4..])!;
        Assert.Equal("Manual 30.02500 MHz, Cue 30.00000 MHz", Field(frequency, "Cell 1"));

        Assert.Equal("1 (EP Data)", Field(Ct3(0xC8, DataRef, new byte[] { 1 }), "Data Type"));

        // Month 3, day 15, then the year big-endian: 0x07E8 = 2024.
        var dateXref = Ct3(0xCB, new byte[] { 3, 15, 0x07, 0xE8 }, DataRef);
        Assert.Equal("2024-03-15", Field(dateXref, "Mission Date"));
        Assert.Equal("NET ALPHA", Field(dateXref, "Text ID"));

        Assert.Equal("K001", Field(Ct3(0xCC, Ascii("NET 12", 20), DataRef), "Designator"));

        var location = new byte[] { 0x2A }.Concat(Ascii("RADIO", 16)).Concat(Ascii("PATH", 20)).Concat(Ascii("L001", 4)).ToArray();
        var locationXref = Ct3(0xCE, location, DataRef);
        Assert.Equal("L001", Field(locationXref, "Location").TrimEnd());
        Assert.Equal("7", Field(locationXref, "Suffix"));

        var soi = await _service.Parse8727FileAsync(Write("soi.ct3",
            SoiCt3Transfer.BuildSoiTransfer("BA", 2, 10, new[] { 100, 0, 0, 0, 0 }, 1, new byte[20])));
        Assert.Equal(new[] { "Command", "Command", "End of File (Issue)" }, soi.Select(f => f.FCIName));
        Assert.Equal("BA002010.SOI", Field(soi[0].Command!, "File Name"));
        Assert.Equal("100 bytes", Field(soi[0].Command!, "TP 1 Image Size"));
        Assert.Equal("0x01", Field(soi[0].Command!, "Classification"));
        Assert.Equal("00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 ...", Field(soi[1].Command!, "SOI Data (first bytes)"));

        var mids = new MIDS_JTRS_Tag();
        mids.ExtensionTag.ShortTitle = "AKAT 1234";
        var midsKeyTag = Ct3(0xEA, DataRef, new MIDS_JTRS_TagDecoder().Encode(mids));
        Assert.Contains("ShortTitle='AKAT 1234'", Field(midsKeyTag, "MIDS JTRS Tag"));
        // A full-length MIDS JTRS tag decodes without warnings.
        Assert.Empty(midsKeyTag.Warnings);

        var midsXref = Ct3(0xEB, new byte[] { 0x0F }, Ascii("LINK16CM001", 16), Ascii("R001", 4), DataRef);
        Assert.Equal("LINK16CM001", Field(midsXref, "Waveform Instance ID").TrimEnd());
        Assert.Equal("NET ALPHA", Field(midsXref, "Text ID"));

        // A key tag message with nothing after the data reference is too short and yields exactly
        // one warning.
        Assert.Contains("too short", Assert.Single(Ct3(0xC5, DataRef).Warnings));
    }
}
