/*
 * Tests for the database page's services, run against a KeyContext that StoreKeys fills with a
 * small, fixed key set. Each test opens a TestDatabase in a using block and only then creates its
 * KeyContext instances, so every query sees that test's data. The tests cover statistics, backup,
 * restore and reset, the key browser's filter, the cleanup watcher process, CSV and JSON export,
 * startup seeding, and extracting key material for a fill. The segment, edition and short title
 * builders come from DatabaseTests through the static using.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.DataBaseControls;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using Xunit;
using static ReceivedKeyProcessorApp.Tests.DatabaseTests;

namespace ReceivedKeyProcessorApp.Tests;

public class DatabasePageTests
{
    /// <summary>
    /// Stores "AKAT 1234" with edition A (segments 1 and 2) and edition B (segment 1), and "USKAT
    /// 99" with edition A (segment 1). That gives 2 short titles, 3 editions and 4 segments, and no
    /// Tier3 payloads. The counts checked below depend on these numbers.
    /// </summary>
    private static void StoreKeys()
    {
        using var db = new KeyContext();
        db.ShortTitles.Add(NewShortTitle("AKAT 1234", NewEdition("A", NewSegment(1, "AAAA"), NewSegment(2, "BBBB")), NewEdition("B", NewSegment(1, "CCCC"))));
        db.ShortTitles.Add(NewShortTitle("USKAT 99", NewEdition("A", NewSegment(1, "DDDD"))));
        db.SaveChanges();
    }

    [Fact]
    public async Task DatabaseManagementBacksUpRestoresAndCountsTheKeys()
    {
        using var test = new TestDatabase();
        StoreKeys();
        var service = new DatabaseManagementService();

        var stats = await service.GetDatabaseStatisticsAsync();
        // All four counts are compared as one tuple, so any one that differs fails the assertion;
        // Tier3Payloads is 0 because StoreKeys adds none.
        Assert.Equal((2, 3, 4, 0), (stats["ShortTitles"], stats["Editions"], stats["Segments"], stats["Tier3Payloads"]));

        // The backup goes to a Backups subfolder of the test folder, and the backup must report
        // success before any rows are removed.
        var backup = Path.Combine(test.Folder, "Backups", "keys_copy.db");
        Assert.True(await service.BackupDatabaseAsync(backup));
        using (var db = new KeyContext())
        {
            // ExecuteDelete removes the rows in the database without loading them, from segments
            // up to short titles, so no child row is left pointing at a deleted parent.
            db.Segments.ExecuteDelete();
            db.Editions.ExecuteDelete();
            db.ShortTitles.ExecuteDelete();
        }
        // This confirms the tables really are empty, so the rows seen after the restore can only
        // come from the backup file.
        Assert.Equal(0, (await service.GetDatabaseStatisticsAsync())["ShortTitles"]);

        Assert.True(await service.RestoreDatabaseAsync(backup));
        using var read = new KeyContext();
        // Both sides are sorted, so the check does not depend on the order in which the database
        // returns rows.
        Assert.Equal(new[] { "AKAT 1234", "USKAT 99" }, read.ShortTitles.OrderBy(s => s.NationalShortTitle).Select(s => s.NationalShortTitle));
        Assert.Equal(new[] { "AAAA", "BBBB", "CCCC", "DDDD" }, read.Segments.Select(s => s.EncryptedKey).OrderBy(k => k));

        // A reset reports success only when the key tables were cleared.
        Assert.Equal(await service.ResetDatabaseAsync(), (await service.GetDatabaseStatisticsAsync())["ShortTitles"] == 0);
        // The initialization service's reset runs on a database the first reset has already
        // handled, and it must still match its own result to the short title count.
        Assert.Equal(await new DatabaseInitializationService().ResetDatabaseAsync(), (await service.GetDatabaseStatisticsAsync())["ShortTitles"] == 0);
    }

    [Fact]
    public async Task FilterOnStoredKeysKeepsTheMatchingShortTitlesOnly()
    {
        using var _ = new TestDatabase();
        StoreKeys();
        // The key browser loads the short titles alone; the filter loads their editions and segments.
        using var db = new KeyContext();
        // The projection builds short titles with only their id, name and material type and leaves
        // the editions unloaded, as the key browser does; AsNoTracking keeps these objects out of
        // the context.
        var browsed = db.ShortTitles.AsNoTracking().Select(s => new Domain.Models.ShortTitle { ShortTitleId = s.ShortTitleId, NationalShortTitle = s.NationalShortTitle, MaterialType = s.MaterialType }).ToList();
        // This step fills in the editions and segments that the projection above left out.
        var shortTitles = FilterHelper.LoadEditionsAndSegments(browsed);

        var engine = new FilterEngine();
        // The pattern "^akat" is lower case, yet "AKAT 1234" is kept and "USKAT 99" is dropped:
        // the match ignores case and is anchored at the start, and "USKAT" has "KAT" only in the
        // middle. A short title match keeps all of its editions.
        var kept = await engine.ApplyFilterAsync(FilterHelper.BuildHierarchicalRecords(shortTitles), engine.ParseFilter("@shorttitle ^akat"));
        var akat = Assert.Single(FilterHelper.ToShortTitles(kept, shortTitles));
        Assert.Equal("AKAT 1234", akat.NationalShortTitle);
        Assert.Equal(new[] { "A", "B" }, akat.Edition.Select(e => e.EditionName).OrderBy(n => n));

        // "^B$" matches only edition B. USKAT 99 has only edition A and drops out, and AKAT 1234
        // is pruned down to its edition B.
        kept = await engine.ApplyFilterAsync(FilterHelper.BuildHierarchicalRecords(shortTitles), engine.ParseFilter("@edition ^B$"));
        akat = Assert.Single(FilterHelper.ToShortTitles(kept, shortTitles));
        Assert.Equal("AKAT 1234", akat.NationalShortTitle);
        Assert.Equal("B", Assert.Single(akat.Edition).EditionName);
    }

    [Fact]
    public void CleanupWatcherWipesTheDatabaseWithItsWalAndShmOnceTheAppHasEnded()
    {
        using var test = new TestDatabase();
        StoreKeys();
        // Clearing the SQLite pools closes the connections this process still holds open, so the
        // watcher is able to delete the database file.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // Dummy -wal and -shm sidecar files are written so the test can check that the watcher
        // removes them along with the database.
        File.WriteAllText(test.DbPath + "-wal", "wal");
        File.WriteAllText(test.DbPath + "-shm", "shm");

        // The app starts the watcher with the database path and its own process id, then exits. A
        // first watcher, waiting on this test run, stands in for the app until it is killed.
        var watcherExe = Path.Combine(AppContext.BaseDirectory, "DatabaseCleanupWatcher.exe");
        using var app = Process.Start(watcherExe, new[] { Path.Combine(test.Folder, "none.db"), Environment.ProcessId.ToString() });
        using var watcher = Process.Start(watcherExe, new[] { test.DbPath, app.Id.ToString() });
        // After one second the real watcher must still be running, and the database must still
        // exist, because the process it watches is alive.
        Assert.False(watcher.WaitForExit(1000));
        Assert.True(File.Exists(test.DbPath));

        app.Kill();
        Assert.True(watcher.WaitForExit(10000));
        Assert.Equal(0, watcher.ExitCode);
        // An empty folder means the database, its -wal file and its -shm file were all deleted.
        Assert.Empty(Directory.GetFiles(test.Folder));
    }

    [Fact]
    public void ExportWritesEveryStoredShortTitleToCsvAndJson()
    {
        using var test = new TestDatabase();
        StoreKeys();
        // The summaries come back in the order AKAT 1234, USKAT 99, with 2 and 1 editions, and the
        // file order checked below follows this order.
        var summaries = new ShortTitleDataService().GetShortTitleSummaries();
        Assert.Equal(new[] { 2, 1 }, summaries.Select(s => s.NumberOfEditions));

        // ExportData asks for the file name in a dialog; the writers behind it are called directly.
        var export = new ExportService();
        var csv = Path.Combine(test.Folder, "keys.csv");
        var json = Path.Combine(test.Folder, "keys.json");
        // The private writers are reached through reflection; if a method is renamed, GetMethod
        // returns null and the null-forgiving call throws a NullReferenceException here.
        typeof(ExportService).GetMethod("ExportToCsv", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(export, new object[] { summaries, csv });
        typeof(ExportService).GetMethod("ExportToJson", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(export, new object[] { summaries, json });

        // Skip(1) drops the header row, and only the first two comma-separated columns are
        // compared; splitting on commas is enough because neither name contains a comma.
        var rows = File.ReadAllLines(csv).Skip(1).ToList();
        Assert.Equal(new[] { "\"AKAT 1234\",\"2\"", "\"USKAT 99\",\"1\"" }, rows.Select(r => string.Join(",", r.Split(',').Take(2))));
        using var doc = JsonDocument.Parse(File.ReadAllText(json));
        // The JSON root must carry a totalRecords count and a shortTitles array whose items have a
        // shortTitle property, in the same order as the summaries.
        Assert.Equal(2, doc.RootElement.GetProperty("totalRecords").GetInt32());
        Assert.Equal(new[] { "AKAT 1234", "USKAT 99" }, doc.RootElement.GetProperty("shortTitles").EnumerateArray().Select(s => s.GetProperty("shortTitle").GetString()));
    }

    [Fact]
    public void StartupSeedingAddsTheDefaultWiiAndTheAnPrc161TemplatesOnce()
    {
        using var _ = new TestDatabase();
        // Each seeding method is called twice, so the single WII and the exactly four templates
        // show that a second call adds nothing.
        DatabaseSeedService.EnsureDefaultWIIs();
        DatabaseSeedService.EnsureDefaultWIIs();
        DatabaseSeedService.EnsureAnPrc161Templates();
        DatabaseSeedService.EnsureAnPrc161Templates();

        using var db = new KeyContext();
        var wii = Assert.Single(db.WIIs);
        Assert.True(wii.IsHardcoded);
        Assert.Equal(new string('0', 16), wii.Value);
        // Only names starting with "AN/PRC-161" are compared, so any other seeded templates do not
        // affect the result.
        Assert.Equal(new[] { "AN/PRC-161 BTEK", "AN/PRC-161 EFEK", "AN/PRC-161 EKEK", "AN/PRC-161 MKEK" },
            db.MIDSJTRSTagTemplates.Select(t => t.TemplateName).Where(n => n.StartsWith("AN/PRC-161")).OrderBy(n => n));
    }

    [Fact]
    public void ClearThenSeedFillsEveryKeyTableOnlyWhenEmpty()
    {
        using var _ = new TestDatabase();
        StoreKeys();
        // The database already holds the two stored short titles, so seeding must leave them
        // untouched.
        DatabaseSeedService.SeedDatabaseIfEmpty();
        using (var db = new KeyContext())
            Assert.Equal(2, db.ShortTitles.Count());

        // Once ClearDatabase has emptied the tables, the same seeding call must fill them.
        DatabaseSeedService.ClearDatabase();
        DatabaseSeedService.SeedDatabaseIfEmpty();

        using var read = new KeyContext();
        // The expected seed is 1 Tier3 payload, 1 key, 2 short titles, 3 editions and 9 segments.
        Assert.Equal((1, 1, 2, 3, 9), (read.Tier3Payloads.Count(), read.Keys.Count(), read.ShortTitles.Count(), read.Editions.Count(), read.Segments.Count()));
    }

    [Fact]
    public void FillToEcuTakesTheKeyMaterialOfAStoredKeyAndNothingOfAnEmptyOne()
    {
        using var _ = new TestDatabase();
        // Each byte equals its position (0 to 95), so the extracted slice shows exactly which
        // offsets were taken.
        var key96 = Enumerable.Range(0, 96).Select(i => (byte)i).ToArray();
        using (var db = new KeyContext())
        {
            // The 96 bytes are stored base64-encoded as the segment's EncryptedKey, and then read
            // back through a new context.
            db.ShortTitles.Add(NewShortTitle("AKAT 1234", NewEdition("A", NewSegment(1, Convert.ToBase64String(key96)))));
            db.SaveChanges();
        }

        using var read = new KeyContext();
        string stored = read.Segments.Single().EncryptedKey;

        // The key material is bytes 32 through 79 of the stored key, 48 bytes whose values also
        // run from 32 to 79.
        Assert.Equal(key96.Skip(32).Take(48), ViewModels.FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(stored));
        // An empty string and text that is not base64 both give an empty array rather than an
        // exception.
        Assert.Empty(ViewModels.FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic(""));
        Assert.Empty(ViewModels.FillKeyToEcuViewModel.ExtractKeyMaterialBytesPublic("not base64!"));
    }
}
