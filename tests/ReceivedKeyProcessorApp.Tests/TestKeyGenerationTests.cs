/*
 * Tests for test-key generation. Generating a range of editions yields one short title whose
 * segments are consecutive, dated and hold distinct random keys. Saved keys read back, and their
 * XML export imports into a new database with the same keys. A reversed edition range is refused.
 * The Request helper builds one fixed request in which only the edition range changes.
 */
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;
using Xunit;

namespace ReceivedKeyProcessorApp.Tests;

public class TestKeyGenerationTests
{
    /// <summary>
    /// The daily crypto period and monthly supersession decide the segment count, and KeyLength 32
    /// sets the decoded key size.
    /// </summary>
    private static TestKeyGenerationRequest Request(string from, string to) => new()
    {
        ShortTitle = "TEST 000001", StartingEdition = from, EndingEdition = to, KeyUse = 8, KeyType = 8,
        StartingEffectiveDate = new DateTime(2026, 1, 10), Classification = 1, KeySource = 2, TextId = "TRKEK001",
        KeyLength = 32, Caveat = 1, RegisterNumber = 12345, ALC = 1, NATOOwnership = 1,
        CryptoPeriod = "daily", SupersessionRate = "monthly", MaterialType = 1, GenerationMode = KeyGenerationMode.Random
    };

    [Fact]
    public async Task EditionsAToCGetConsecutiveSegmentsWithDistinctRandomKeys()
    {
        using var db = new KeyContext();
        // GenerateTestKeys returns a success flag, a message and the generated short titles.
        var (success, _, shortTitles) = await new TestKeyGenerationService(db).GenerateTestKeys(Request("A", "C"));

        Assert.True(success);
        // The whole range must land in a single short title.
        var editions = shortTitles.Single().Edition;
        Assert.Equal(new[] { "A", "B", "C" }, editions.Select(e => e.EditionName));
        // A monthly supersession is 30 days, so 30 daily segments per edition.
        Assert.All(editions, e => Assert.Equal(30, e.Segment.Count));
        // Each edition takes effect 30 days after the previous one, matching its 30 daily
        // segments.
        Assert.Equal(new[] { "2026-01-10", "2026-02-09", "2026-03-11" }, editions.Select(e => e.EffectiveDate));
        // Every segment starts the day after the one before it expired, across editions too.
        var segments = editions.SelectMany(e => e.Segment.OrderBy(s => s.Number)).ToList();
        Assert.Equal("2026-01-10", segments[0].SegmentEffectiveDate);
        // Zip pairs each segment with the one before it. The later one's effective date must be
        // the earlier one's expiration plus one day.
        Assert.All(segments.Skip(1).Zip(segments), p =>
            Assert.Equal(DateTime.Parse(p.Second.SegmentExpirationDate!).AddDays(1), DateTime.Parse(p.First.SegmentEffectiveDate!)));
        // Dating the short title's segments again keeps each edition in its own period.
        var dates = segments.Select(s => (s.SegmentEffectiveDate, s.SegmentExpirationDate)).ToList();
        // Running the dating again over the whole short title must leave every segment date
        // unchanged.
        new SegmentDatingService().UpdateAllSegmentDates(shortTitles.Single());
        Assert.Equal(dates, segments.Select(s => (s.SegmentEffectiveDate, s.SegmentExpirationDate)));

        var keys = segments.Select(s => s.EncryptedKey).ToList();
        Assert.All(keys, k => Assert.Equal(32, Convert.FromBase64String(k).Length));
        // Three editions of 30 segments give 90 keys, and all 90 must differ.
        Assert.Equal(90, keys.Distinct().Count());
    }

    [Fact]
    public async Task SavedKeysReadBackAndExportAsKeyXml()
    {
        using var testDb = new TestDatabase();
        List<Domain.Models.ShortTitle> generated;
        // Generating and saving happen in a context that is disposed before reading. The separate
        // read context then queries the store and does not see the first context's tracked
        // objects.
        using (var db = new KeyContext())
        {
            var service = new TestKeyGenerationService(db);
            generated = (await service.GenerateTestKeys(Request("A", "B"))).ShortTitles;
            Assert.True((await service.SaveKeysToDatabase(generated)).Success);
        }

        using var read = new KeyContext();
        // Include and ThenInclude load the editions and segments, which the comparison below
        // reads.
        var stored = read.ShortTitles.Include(s => s.Edition).ThenInclude(e => e.Segment)
            .Single(s => s.NationalShortTitle == "TEST 000001");
        // Keys are sorted on both sides, so the order of storage does not matter.
        var expected = generated[0].Edition.SelectMany(e => e.Segment).Select(s => s.EncryptedKey).OrderBy(k => k);
        Assert.Equal(expected, stored.Edition.SelectMany(e => e.Segment).Select(s => s.EncryptedKey).OrderBy(k => k));
        Assert.Equal(new[] { "A", "B" }, stored.Edition.Select(e => e.EditionName).OrderBy(n => n));

        // The export is key XML the app itself imports: into a new database it brings the same keys.
        var file = Path.Combine(testDb.Folder, "keys.xml");
        TestKeyGenerationService.ExportKeysToXml(generated, file);
        // A second TestDatabase gives the import a store with none of the saved keys.
        using (new TestDatabase())
        {
            SerializeService.InsertXmlIntoDatabase(file);
            using var imported = new KeyContext();
            Assert.Equal(expected, imported.Segments.Where(s => s.Edition.ShortTitle.NationalShortTitle == "TEST 000001")
                .Select(s => s.EncryptedKey).AsEnumerable().OrderBy(k => k));
        }
    }

    [Fact]
    public async Task EndingEditionBeforeStartingEditionIsRefused()
    {
        using var db = new KeyContext();
        var (success, message, shortTitles) = await new TestKeyGenerationService(db).GenerateTestKeys(Request("C", "A"));

        // A range whose end comes before its start fails, explains why, and returns no short
        // titles.
        Assert.False(success);
        Assert.Contains("comes before", message);
        Assert.Empty(shortTitles);
    }
}
