/*
 * Builders for Segment, Edition and ShortTitle that the other test classes import, plus tests of
 * the database itself. These tests cover the migrations and their seed rows, saving and reading
 * back a full key graph, the command log, and merging duplicate short titles. Every test runs
 * inside a TestDatabase.
 */
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Infrastructure.Services;
using Xunit;

namespace ReceivedKeyProcessorApp.Tests;

public class DatabaseTests
{
    /// <summary>
    /// Every required segment property gets a fixed value. Number and UID both take the segment
    /// number, and TextID becomes "T" plus the number, so segment 12 has text ID "T12", which other
    /// tests expect.
    /// </summary>
    internal static Segment NewSegment(int number, string key) => new()
    {
        Number = number, UID = number, EncryptedKey = key, TextID = "T" + number, SegmentName = "S" + number,
        SegmentHash = new byte[] { 1 }, SegmentEffectiveDate = "2026-01-01", SegmentExpirationDate = "2026-02-01",
        SegmentData = "", ContentEncoding = "base64", KeyType = 1, KeyStatus = 1, MIDSJTRS = new()
    };

    /// <summary>
    /// Every edition runs from 2026-01-01 to 2026-02-01, and the given segments are copied into a
    /// new list. Register is left unset, so tests that check it set it themselves.
    /// </summary>
    internal static Edition NewEdition(string name, params Segment[] segments) => new()
    {
        EditionName = name, CryptoDuration = "1", EffectiveDate = "2026-01-01", SupersessionDate = "2026-02-01",
        SupersessionDuration = "1", EquipType = "", Release = "", Segment = segments.ToList()
    };

    /// <summary>
    /// MaterialType 1 is the seeded type that KeyGraphSavesAndReadsBack expects to be named
    /// "Equipment".
    /// </summary>
    internal static ShortTitle NewShortTitle(string name, params Edition[] editions) => new()
    {
        NationalShortTitle = name, MaterialType = 1, Edition = editions.ToList()
    };

    [Fact]
    public void NewDatabaseMigratesToEveryMigrationWithSeedRows()
    {
        using var _ = new TestDatabase();
        using var db = new KeyContext();

        // 14 migrations must be applied with none pending, and adding a migration changes this
        // count. The seed rows include 4 material types, 5 ownerships and 2 keys.
        Assert.Equal(14, db.Database.GetAppliedMigrations().Count());
        Assert.Empty(db.Database.GetPendingMigrations());
        Assert.Equal(4, db.MaterialTypes.Count());
        Assert.Equal(5, db.Ownerships.Count());
        Assert.True(db.KeyTypes.Any() && db.Classifications.Any() && db.KeyUses.Any() && db.KeyStatuses.Any()
                    && db.AccountingLegendCodes.Any() && db.Caveats.Any());
        Assert.Equal(2, db.Keys.Count());
    }

    [Fact]
    public void KeyGraphSavesAndReadsBack()
    {
        using var _ = new TestDatabase();
        // The log's current length is recorded so that only the bytes this test appends are
        // searched, even if earlier runs left entries.
        var log = Path.Combine(AppContext.BaseDirectory, "ef_core_exceptions.log");
        int logStart = File.Exists(log) ? File.ReadAllBytes(log).Length : 0;
        using (var db = new KeyContext())
        {
            // The ShortTitle initializer adds to the key's existing collection instead of
            // replacing it.
            var key = new Key { IssueDate = "2026-03-01", ShortTitle = { NewShortTitle("AKAT 1234", NewEdition("A", NewSegment(1, "AAAA"), NewSegment(2, "BBBB"))) } };
            db.Keys.Add(key);
            db.SaveChanges();
        }

        using var read = new KeyContext();
        // The includes load the key, the material type, the editions and their segments in one
        // query, so the assertions read the saved graph.
        var st = read.ShortTitles.Include(s => s.Key).Include(s => s.MaterialTypeNavigation)
            .Include(s => s.Edition).ThenInclude(e => e.Segment).Single();
        Assert.Equal("2026-03-01", st.Key!.IssueDate);
        Assert.Equal("Equipment", st.MaterialTypeNavigation.Name);
        Assert.Equal(new[] { "AAAA", "BBBB" }, st.Edition.Single().Segment.OrderBy(s => s.Number).Select(s => s.EncryptedKey));
        // The command log beside the executable names the parameters but holds no key values.
        var logged = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(log)[logStart..]);
        Assert.Contains("INSERT INTO \"Segment\"", logged);
        Assert.DoesNotContain("BBBB", logged);
    }

    [Fact]
    public void DeduplicateMergesShortTitlesOfOneNameAndTheirEditions()
    {
        using var _ = new TestDatabase();
        using (var db = new KeyContext())
        {
            // Two rows share the name "AKAT 1234", and both have an edition A, each with a
            // different segment.
            db.ShortTitles.Add(NewShortTitle("AKAT 1234", NewEdition("A", NewSegment(1, "OLD"))));
            db.ShortTitles.Add(NewShortTitle("AKAT 1234", NewEdition("A", NewSegment(1, "NEW")), NewEdition("B", NewSegment(1, "B1"))));
            db.ShortTitles.Add(NewShortTitle("AKAT 9999", NewEdition("A", NewSegment(1, "OTHER"))));
            db.SaveChanges();
        }

        DatabaseDedupService.DeduplicateDatabase();

        using var read = new KeyContext();
        var merged = read.ShortTitles.Include(s => s.Edition).ThenInclude(e => e.Segment)
            .Single(s => s.NationalShortTitle == "AKAT 1234");
        Assert.Equal(new[] { "A", "B" }, merged.Edition.Select(e => e.EditionName).OrderBy(n => n));
        // The clashing edition A keeps the segment of the second AKAT 1234 row added ("NEW"), and
        // edition B from that row is merged in.
        Assert.Equal("NEW", merged.Edition.Single(e => e.EditionName == "A").Segment.Single().EncryptedKey);
        Assert.Equal(2, read.ShortTitles.Count());
    }
}
