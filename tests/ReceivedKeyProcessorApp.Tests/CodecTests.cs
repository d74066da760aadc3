using System.Text;
using ReceivedKeyProcessorApp.Services;
using Xunit;

namespace ReceivedKeyProcessorApp.Tests;

public class CodecTests
{
    /// <summary>
    /// The nine ASCII digits are the usual CRC check input, so the expected values below are the
    /// known check results of the algorithms rather than values taken from this code.
    /// </summary>
    private static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

    [Fact]
    public void CrcUtilitiesGiveTheStandardCheckValues()
    {
        Assert.Equal(0x29B1, CrcUtilities.CalculateCRC16CCITT(Check, 0, Check.Length));
        // Both CCITT methods must give 0x29B1, the result for an initial value of 0xFFFF. This
        // pins the two methods to the same variant.
        Assert.Equal(0x29B1, CrcUtilities.CalculateCRC16CCITTFalse(Check, 0, Check.Length));
        Assert.Equal(0xCBF43926u, CrcUtilities.CalculateCRC32IEEE8023(Check, 0, Check.Length));
    }

    [Fact]
    public void MidsJtrsTagEncodesDecodesAndVerifies()
    {
        var decoder = new MIDS_JTRS_TagDecoder();
        var tag = new MIDS_JTRS_Tag();
        tag.ControlTag.InternalJTRSKeyID = 0x12345678;
        tag.ControlTag.KeyFunction = 0x0C;
        tag.ControlTag.Classification = 0x0A;
        tag.ControlTag.WaveformInstanceID = "LINK16CM001";
        tag.ControlTag.KeySlotReferenceID = "R001";
        tag.ControlTag.KeyEffectivity.CryptoPeriod = 3;
        tag.ControlTag.KeyEffectivity.ControlMethod = 2;
        tag.ExtensionTag.ShortTitle = "AKAT 1234";
        tag.ExtensionTag.Edition = "AB";
        tag.ExtensionTag.Register = 42;
        tag.ExtensionTag.SegmentNumber = 7;
        // The ECUKEKID is derived from the short title, edition and segment number.
        // ValidateECUKEKID on the decoded tag therefore passes only if all three survive the round
        // trip.
        tag.ExtensionTag.ECUKEKID = MIDS_JTRS_TagDecoder.CalculateECUKEKID("AKAT 1234", "AB", 7);

        byte[] bytes = decoder.Encode(tag);
        var back = decoder.Decode(bytes);

        // This pins the encoded size for these field values at 103 bytes, so a change to any
        // field's width fails here first.
        Assert.Equal(103, bytes.Length);
        Assert.True(decoder.Verify(bytes).isValid);
        Assert.Equal(0x12345678u, back.ControlTag.InternalJTRSKeyID);
        Assert.Equal("LINK16CM001", back.ControlTag.WaveformInstanceID);
        Assert.Equal("R001", back.ControlTag.KeySlotReferenceID);
        Assert.Equal(3, back.ControlTag.KeyEffectivity.CryptoPeriod);
        Assert.Equal("AKAT 1234", back.ExtensionTag.ShortTitle);
        Assert.Equal("AB", back.ExtensionTag.Edition);
        Assert.Equal(42, back.ExtensionTag.Register);
        Assert.Equal(7, back.ExtensionTag.SegmentNumber);
        Assert.True(MIDS_JTRS_TagDecoder.ValidateECUKEKID(back).isValid);

        // Flipping a single bit in the middle of the tag must make Verify fail, which shows that
        // the check covers byte 50.
        bytes[50] ^= 0x01;
        Assert.False(decoder.Verify(bytes).isValid);
    }

    [Fact]
    public void Ds100TagDecodesTheFieldsItWasBuiltWith()
    {
        byte[] tag = Ds100Tag.Build("AKAT 1234", "B", register: 77, segment: 5, use: 3, classification: 2);
        var decoder = new DS100_1_TagDecoder();

        var decoded = decoder.Decode(tag);

        Assert.Equal("AKAT 1234", decoded.ShortTitle);
        Assert.Equal("B", decoded.Edition);
        Assert.Equal(77, decoded.RegisterNumber);
        Assert.Equal(5, decoded.SegmentNumber);
        Assert.Equal(3, decoded.Use);
        Assert.Equal(2, decoded.Classification);
        Assert.Empty(decoded.FieldErrors);
        Assert.True(decoder.Verify(tag).IsValid);

        // The corruption must show up in Decode's ParityError, not only through Verify.
        tag[31] ^= 0xFF;
        Assert.True(decoder.Decode(tag).ParityError);
    }

    [Theory]
    [InlineData("A", "B")]
    [InlineData("Z", "AA")]
    [InlineData("AZ", "BA")]
    [InlineData("", "A")]
    public void EditionSequencingGivesTheNextName(string current, string next)
    {
        Assert.Equal(next, EditionSequencing.GetNextName(current));
        Assert.Equal(!string.IsNullOrEmpty(current), EditionSequencing.IsNextInSequence(current, next));
    }

    [Fact]
    public void EditionSequencingOrdersNamesByValueAndRejectsNonLetters()
    {
        Assert.True(EditionSequencing.NameToValue("Z") < EditionSequencing.NameToValue("AA"));
        // "ab" is 28: A to Z are 1 to 26, AA is 27, and AB is 28. Lower case counts the same as
        // upper case.
        Assert.Equal(28, EditionSequencing.NameToValue("ab"));
        // Any character that is not a letter makes the whole name worth 0.
        Assert.Equal(0, EditionSequencing.NameToValue("A1"));
        Assert.False(EditionSequencing.IsNextInSequence("A", "C"));
    }

    [Fact]
    public async Task FilterEngineKeepsMatchingRecordsAndReportsAMalformedFilter()
    {
        var engine = new FilterEngine();
        var records = new List<HierarchicalRecord>
        {
            new() { ShortTitle = "AKAT 1234", Edition = "A", SegmentTextId = "T1" },
            new() { ShortTitle = "AKAT 1234", Edition = "B", SegmentTextId = "T2" },
            new() { ShortTitle = "USKAT 99", Edition = "A", SegmentTextId = "T3" }
        };

        // "akat" matching "AKAT" shows the patterns ignore case. The colon form "!@edition:B"
        // removes T2, and the short-title pattern removes T3.
        var filter = engine.ParseFilter("@shorttitle ^akat !@edition:B");
        var kept = await engine.ApplyFilterAsync(records, filter);

        Assert.False(filter.HasErrors);
        Assert.Equal("T1", Assert.Single(kept).SegmentTextId);
        // A negated attribute takes the next word as its pattern, as a plain one does.
        kept = await engine.ApplyFilterAsync(records, engine.ParseFilter("!@edition B"));
        Assert.Equal(new[] { "T1", "T3" }, kept.Select(r => r.SegmentTextId));

        // The unclosed "([" and the unrecognised attribute @colour must each be reported. With any
        // error present, no tokens are kept at all.
        var malformed = engine.ParseFilter("@shorttitle ([ @colour red");
        Assert.Equal(2, malformed.Errors.Count);
        Assert.Empty(malformed.Tokens);
    }
}
