/*
 * Tests that run the SOI services and the SOI manager view model end to end. They cover the DCL
 * stream format and round trips, editions kept in the database, in a .SOI file and in a CT3
 * transfer, the page's save-and-open cycle, TSK generation and storage, hopsets decoded back to
 * their lockouts, and LST loadset build and parse. Tests that touch storage hold a TestDatabase in
 * a using for their whole body. Whole editions are compared by serializing both sides to JSON, so
 * every serialized property and every list order must match.
 */
using System.Reflection;
using System.Text;
using System.Text.Json;
using ReceivedKeyProcessorApp.Services.Soi;
using ReceivedKeyProcessorApp.ViewModels;
using Xunit;

namespace ReceivedKeyProcessorApp.Tests;

public class SoiTests
{
    /// <summary>
    /// Spaces in each hex literal are removed before Convert.FromHexString, so the grouping in the
    /// literal is only for reading.
    /// </summary>
    [Theory]
    // The published example: binary literals, 1024-byte dictionary.
    [InlineData("0004822425 8f807f", "AIAIAIAIAIAIA")]
    // Made by another DCL implementation: two-byte matches, and Huffman-coded ASCII literals
    // with a 4096-byte dictionary.
    [InlineData("00049c14a10222081328488280cc49889420569e364f088821441bdb4e11a30d130af807", "NET ALPHA NET BRAVO AB CD AB EF AB")]
    [InlineData("01066caec0238b7962a82ec74bbd80c7667110452c01770b3c1f9eb7807f", "SOI MANAGER - INSTRUCTIONS. SOI MANAGER - INSTRUCTIONS.")]
    public void PkwareDclExplodesStreamsOfOtherImplementations(string hex, string expected)
    {
        // The exploded bytes are read as ASCII, so every byte must equal the expected text.
        Assert.Equal(expected, Encoding.ASCII.GetString(PkwareDcl.Explode(Convert.FromHexString(hex.Replace(" ", "")))));
    }

    /// <summary>
    /// Each dictionary setting gets its own seeded input, so a failure reproduces with the same
    /// data.
    /// </summary>
    [Theory]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    public void PkwareDclImplodeExplodeRoundTripsAtEachDictionarySize(int dictionaryBits)
    {
        // Random blocks repeated at distances from a few bytes to beyond the largest dictionary.
        var random = new Random(dictionaryBits);
        // The input grows until it holds at least 20000 bytes.
        var data = new List<byte>();
        while (data.Count < 20000)
        {
            // When the input is not empty, half the time a block is copied from up to 5999 bytes
            // back, with a length of 2 to 699. Take stops at the current end, so with 100 bytes
            // and a back distance of 30, Skip(70) copies only 30 bytes. Otherwise 1 to 49 random
            // bytes are appended.
            if (data.Count > 0 && random.Next(2) == 0)
                data.AddRange(data.Skip(Math.Max(0, data.Count - random.Next(1, 6000))).Take(random.Next(2, 700)).ToList());
            else
                data.AddRange(Enumerable.Range(0, random.Next(1, 50)).Select(_ => (byte)random.Next(256)));
        }

        // The same random data is imploded at the dictionary setting under test.
        byte[] compressed = PkwareDcl.Implode(data.ToArray(), dictionaryBits);

        // Implode writes a two-byte header: zero, then the dictionary bits it was given.
        Assert.Equal(new byte[] { 0, (byte)dictionaryBits }, compressed[..2]);
        // The repeated blocks let the output come in under half the input size. Output made only
        // of literals would fail this check.
        Assert.True(compressed.Length < data.Count / 2);
        // Explode reads the dictionary setting from the header, so it is not passed in here.
        Assert.Equal(data, PkwareDcl.Explode(compressed));
        // Empty input must come back as empty output at every dictionary setting.
        Assert.Empty(PkwareDcl.Explode(PkwareDcl.Implode(Array.Empty<byte>(), dictionaryBits)));
        // A stream with its last two bytes cut off must raise InvalidDataException and must not
        // return partial data.
        Assert.Throws<InvalidDataException>(() => PkwareDcl.Explode(compressed[..^2]));
    }

    /// <summary>
    /// A new instance is built on each call. The time periods 2 and 3 match TpStart and TpEnd. The
    /// 17 smoke and pyro bytes are nonzero only at 3, 6, 9, 12 and 15. The frequencies include a
    /// zero cue and a zero manual value, so both of those cases must persist.
    /// </summary>
    private static SoiEditionData SampleEdition() => new()
    {
        Edition = "BA", TpStart = 2, TpEnd = 3, Classification = 2,
        SmokePyroMeanings = Enumerable.Range(1, 17).Select(i => (byte)(i % 3 == 0 ? i : 0)).ToArray(),
        Suffixes = { "ALPHA SUFFIX", "BRAVO" },
        Expanders = { "EXPANDER ONE" },
        Nets =
        {
            new SoiNetEntry { NetId = 101, Name = "COMMAND NET", NetClass = Services.Soi.SoiNetClass.NoCallword },
            new SoiNetEntry { NetId = 102, Name = "FIRES", NetClass = Services.Soi.SoiNetClass.Fixed },
            new SoiNetEntry { NetId = 750, Name = "ADMIN LOG", NetClass = Services.Soi.SoiNetClass.Random },
        },
        Groups = { new SoiGroupEntry { Name = "BDE", NetPointers = { 1, 3 } } },
        TimePeriods = Enumerable.Range(2, 2).Select(tp => new SoiTimePeriodEntry
        {
            TimePeriod = tp, Sign = "SIGN" + tp, Countersign = "COUNTER",
            SuffixIds = { (byte)tp, 7 }, ExpanderIds = { 9 },
            Callsigns = { "A1" + tp, "B2", "C3" },
            RandomCallwords = { "RANDOM" + tp },
            FixedCallwords = { "FIXEDWORD" },
            Frequencies =
            {
                new SoiFrequencyEntry { Manual = 300_250, Cue = 450_000 },
                new SoiFrequencyEntry { Manual = 879_750, Cue = 0 },
                new SoiFrequencyEntry { Manual = 0, Cue = 1_200_000 },
            },
        }).ToList(),
    };

    /// <summary>
    /// The edition is saved under a padded name, listed, then loaded by its stored id.
    /// </summary>
    [Fact]
    public async Task SoiEditionSavedInTheDatabaseLoadsBackEqual()
    {
        using var _ = new TestDatabase();
        var service = new SoiDatabaseService();
        var edition = SampleEdition();

        await service.SaveEditionAsync(" EDITION BA ", edition);
        // Exactly one edition may be listed after a single save.
        var stored = Assert.Single(await service.ListEditionsAsync());

        // The stored name is trimmed of the spaces it was saved with.
        Assert.Equal("EDITION BA", stored.Name);
        Assert.Equal(JsonSerializer.Serialize(edition), JsonSerializer.Serialize(await service.LoadEditionAsync(stored.Id)));
    }

    /// <summary>
    /// The edition must survive a save and load of a .SOI file, then an export and parse of a CT3
    /// stream.
    /// </summary>
    [Fact]
    public void SoiFileAndCt3TransferCarryTheEdition()
    {
        var edition = SampleEdition();
        // A Guid gives each run its own temporary file, and finally deletes it even when an
        // assertion fails.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".soi");
        try
        {
            SoiFileService.Save(path, edition);
            Assert.Equal(JsonSerializer.Serialize(edition), JsonSerializer.Serialize(SoiFileService.Load(path)));
        }
        finally
        {
            File.Delete(path);
        }

        // The exported CT3 stream is parsed straight back without touching disk.
        var transfer = SoiCt3Transfer.ParseSoiTransfer(SoiFileService.ExportCt3Stream(edition));

        // The file name joins the edition with the start and end periods as three digits: BA, 2
        // and 3 give BA002003.SOI.
        Assert.Equal(("BA002003.SOI", 2, 3, "BA", (byte)2), (transfer.FileName, transfer.TpStart, transfer.TpEnd, transfer.Edition, transfer.Classification));
        // The period sizes in the transfer header must equal those the edition's image computes.
        Assert.Equal(edition.ToImage().ComputeHeaderTpSizes(), transfer.TpSizes);
        // The import is given only the compressed image and the period range. The test then copies
        // Edition and Classification from the parsed header before it compares.
        var imported = SoiFileService.ImportCompressedImage(transfer.CompressedImage, transfer.TpStart, transfer.TpEnd);
        imported.Edition = transfer.Edition;
        imported.Classification = transfer.Classification;
        Assert.Equal(JsonSerializer.Serialize(edition), JsonSerializer.Serialize(imported));
    }

    /// <summary>
    /// One TskService instance is passed both to the page and to the EpShareGroupService.
    /// </summary>
    private static SoiManagerViewModel NewSoiPage()
    {
        var tsk = new TskService();
        return new(tsk, new FrequencyResourceService(), new EpShareGroupService(tsk), new SoiDatabaseService(), new MwodService());
    }

    [Fact]
    public void SoiPageSavesAnEditionThatOpensBackTheSame()
    {
        // Periods 3 and 4 give the page two time periods.
        var page = NewSoiPage();
        (page.Edition, page.TpStart, page.TpEnd) = ("BC", 3, 4);
        foreach (var text in new[] { "ALPHA", "BRAVO", "CHARLIE" })
        {
            // Each Add command appends a row, and the test then sets the text of that last row
            // through the index ^1.
            page.AddSuffixCommand.Execute(null);
            page.Suffixes[^1].Text = text;
        }
        page.AddExpanderCommand.Execute(null);
        page.Expanders[^1].Text = "EXP ONE";
        // Nets in No Callword, Fixed, Random order; each added net gets its time-period row.
        foreach (var (id, name, netClass) in new[] { ("101", "COMMAND", "No Callword"), ("102", "RECON", "Fixed"), ("103", "FIRES", "Random"), ("104", "ADMIN", "Random") })
        {
            page.AddNetCommand.Execute(null);
            (page.Nets[^1].NetId, page.Nets[^1].Name, page.Nets[^1].NetClass) = (id, name, netClass);
        }
        // The callwords follow the net order: none for the No Callword net, a fixed word for the
        // Fixed net, and one each for the two Random nets.
        string[] callwords = { "", "FIXEDONE", "DELTA1", "DELTA2" };
        // TimePeriodRows is expected to hold one row per added net, in the order the nets were
        // added.
        for (int n = 0; n < 4; n++)
        {
            // Row 0 leaves the cue frequency empty, so the save and reopen must keep an empty
            // value too.
            var row = page.TimePeriodRows[n];
            (row.Callword, row.Callsign, row.ManualFrequency, row.CueFrequency) = (callwords[n], "A" + n, "31.02500", n == 0 ? "" : "45.50000");
        }
        // Assignment values count up from 3 in row order. The reopened page expects the suffixes
        // at 3, 4 and 5 before the expander at 6.
        for (int a = 0; a < page.AssignmentRows.Count; a++)
            page.AssignmentRows[a].TpValue = (a + 3).ToString();

        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".soi");
        var opened = NewSoiPage();
        try
        {
            // SaveFileCommand writes to CurrentFilePath and reports its result through StatusText.
            page.CurrentFilePath = path;
            page.SaveFileCommand.Execute(null);
            Assert.StartsWith("Saved", page.StatusText);
            // Open File reads a .SOI file with SoiFileService.Load and hands it to LoadFromData.
            typeof(SoiManagerViewModel).GetMethod("LoadFromData", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(opened, new object[] { SoiFileService.Load(path) });
        }
        finally
        {
            File.Delete(path);
        }

        // The reopened page must agree on edition, periods and selected period, as well as nets,
        // rows and assignments.
        Assert.Equal((page.Edition, page.TpStart, page.TpEnd, page.SelectedTimePeriodText), (opened.Edition, opened.TpStart, opened.TpEnd, opened.SelectedTimePeriodText));
        Assert.Equal(page.Nets.Select(n => (n.NetId, n.Name, n.NetClass)), opened.Nets.Select(n => (n.NetId, n.Name, n.NetClass)));
        Assert.Equal(page.TimePeriodRows.Select(r => (r.Callword, r.Callsign, r.ManualFrequency, r.CueFrequency)),
                     opened.TimePeriodRows.Select(r => (r.Callword, r.Callsign, r.ManualFrequency, r.CueFrequency)));
        Assert.Equal(new[] { ("Suffix", "ALPHA", "3"), ("Suffix", "BRAVO", "4"), ("Suffix", "CHARLIE", "5"), ("Expander", "EXP ONE", "6") },
                     opened.AssignmentRows.Select(a => (a.Kind, a.Description, a.TpValue)));
    }

    [Fact]
    public async Task SoiPageStoresTsksThatLoadBackWithTheirParities()
    {
        using var _ = new TestDatabase();
        var page = NewSoiPage();
        // Three TSKs are generated, then saved and read back by a separate page.
        page.TskCount = 3;
        page.GenerateTskCommand.Execute(null);
        await page.SaveTskToDatabaseCommand.ExecuteAsync(null);
        var loaded = NewSoiPage();
        await loaded.LoadTskFromDatabaseCommand.ExecuteAsync(null);

        // Names, variable hex and both parities must match in the same order.
        Assert.Equal(page.TskRows.Select(r => (r.Name, r.VariableHex, r.NormalParity, r.InverseParity)),
                     loaded.TskRows.Select(r => (r.Name, r.VariableHex, r.NormalParity, r.InverseParity)));
    }

    [Fact]
    public async Task HopsetGeneratedFromAFrequencyResourceDecodesToItsLockouts()
    {
        // The resource text has two ranges and one single channel. Error explains the failure if
        // parsing does not succeed.
        var resource = FrequencyResourceService.Parse("M30.000-M45.000, M50.000-M60.000, M70.000");
        Assert.True(resource.Ok, resource.Error);

        var result = SincgarsHopsetGeneration.Generate(new HopsetGenerationInput
        {
            Channels = resource.Channels, Target = Services.Soi.HopsetTargetDefinition.NetDef, NetId = 613, ResourceName = "RES1",
        });
        // The generated net set is decoded again so it can be compared with the resource it came
        // from.
        var decoded = SincgarsHopsetCodec.DecodeSet(result.NetSet, true);

        Assert.Equal(613, decoded.NetId);
        // LockedOut has one entry for each channel index from 0 to 2319. A channel is locked out
        // exactly when the resource does not list it.
        Assert.Equal(Enumerable.Range(0, 2320).Select(ch => !resource.Channels.Contains(ch)), decoded.LockedOut);
        // The net set is four 16-byte cells, each ending in the CRC-8 of its first 15 bytes, so
        // the bytes checked are 15, 31, 47 and 63.
        for (int cell = 0; cell < 4; cell++)
            Assert.Equal(RbecsCrc8.ChecksumBlock(result.NetSet, cell * 16, 15), result.NetSet[cell * 16 + 15]);

        // The fixed canonical sets of slots 6 and 7 carry the RBECs CRC-8 of their first row.
        foreach (int slot in new[] { 6, 7 })
        {
            var set = SincgarsHopsetCodec.CanonicalCommonSet(slot);
            Assert.Equal(set[15], RbecsCrc8.ChecksumBlock(set, 0, 15));
        }

        // A window given by its first channel alone runs to the band end.
        var window = SincgarsHopsetCodec.DecodeSet(SincgarsHopsetGeneration.Generate(new HopsetGenerationInput
        {
            Channels = resource.Channels, NetId = 613, ResourceName = "RES1", WindowFirst = 1000,
        }).NetSet, true);
        // With only WindowFirst given, the window ends at 2319, the last of the 2320 channel
        // indices.
        Assert.Equal((1000, 2319), (window.WindowFirst, window.WindowLast));

        // On the page: three hopsets of a resource named with an underscore, the first removed, one more.
        using var _ = new TestDatabase();
        var page = NewSoiPage();
        // The resource is saved before any hopset is made. Every stored hopset must then carry
        // this resource's id.
        page.FrequencyResources.Add(new FrequencyResourceRow { Name = "RES_A", FrequencyText = "M30.000-M45.000" });
        await page.SaveFrequencyResourcesToDatabaseCommand.ExecuteAsync(null);
        page.HopsetResourceName = "RES_A";
        for (int i = 0; i < 3; i++)
            await page.GenerateHopsetCommand.ExecuteAsync(null);
        // The first of three hopsets is removed and one more is generated. The names must still be
        // distinct afterwards.
        page.RemoveHopsetCommand.Execute(page.Hopsets[0]);
        await page.GenerateHopsetCommand.ExecuteAsync(null);
        await page.SaveHopsetsToDatabaseCommand.ExecuteAsync(null);

        // A new context reads what the page's save commands wrote.
        using var db = new Infrastructure.Data.KeyContext();
        Assert.Equal(3, page.Hopsets.Select(h => h.Name).Distinct().Count());
        // The database holds exactly the page's hopset names, so the removed hopset is not stored.
        Assert.Equal(page.Hopsets.Select(h => h.Name).Order(), db.SoiHopsetDefinitions.Select(h => h.Name).AsEnumerable().Order());
        // Exactly one frequency resource may be stored.
        int resourceId = db.SoiFrequencyResources.Single().FrequencyResourceId;
        Assert.All(db.SoiHopsetDefinitions, h => Assert.Equal(resourceId, h.FrequencyResourceId));
    }

    [Fact]
    public void LstLoadsetParsesBackToTheSameNets()
    {
        var tsk = new TskService().Generate("TSK01");
        var nets = new[]
        {
            new SincgarsNetDefinition { NetId = 12, NetName = "ALPHA NET", WindowFirst = 100, WindowLast = 600, Tsk = tsk.Variable, TskName = "TSK01" },
            new SincgarsNetDefinition { NetId = 900, NetName = "BRAVO", Tsk = new byte[15] },
        };
        // One encoded set with a lockout run of 40 to 44 is combined with canonical set 7.
        var common = SincgarsLoadsetService.BuildCommonSection(
            new[] { SincgarsHopsetCodec.EncodeCommonSet(new[] { new SincgarsHopsetCodec.LockoutRun(40, 44) }) }, 1, null,
            SincgarsHopsetCodec.CanonicalCommonSet(7));
        string[] keynames = { "TEK1", "TEK2", "TEK3", "TEK4", "TSK1", "KEK1" };

        // The loadset is built and then parsed by the same service, with six keynames and two
        // nets.
        byte[] lst = SincgarsLoadsetService.BuildLstFile("LOADSET1", keynames, nets, common);
        var (filename, parsedKeynames, parsedNets) = SincgarsLoadsetService.ParseLstFile(lst);

        Assert.Equal("LOADSET1", filename);
        Assert.Equal(keynames, parsedKeynames);
        Assert.Equal(nets.Select(n => (n.NetId, n.NetName, n.WindowFirst, n.WindowLast, Convert.ToHexString(n.Tsk), n.TskName)),
                     parsedNets.Select(n => (n.NetId, n.NetName, n.WindowFirst, n.WindowLast, Convert.ToHexString(n.Tsk), n.TskName)));
        // RbecsLstFile parses the same bytes on its own, and its common lockout payloads must
        // match those built.
        var file = RbecsLstFile.Parse(lst);
        Assert.Equal(common.Select(c => Convert.ToHexString(c.BuildPayload())), file.CommonLockouts.Select(c => Convert.ToHexString(c.BuildPayload())));
        // The net's first TSK record carries the normal parity, its second (non-ICOM) the inverse.
        int first = lst.AsSpan().IndexOf(tsk.Variable), second = first + 16 + lst.AsSpan(first + 16).IndexOf(tsk.Variable);
        Assert.Equal((tsk.NormalParity, tsk.InverseParity), (lst[first + 15], lst[second + 15]));
    }

    [Fact]
    public async Task TsksStoredInTheDatabaseReadBack()
    {
        using var _ = new TestDatabase();
        var service = new TskService();
        var generated = service.GenerateMany("NETTSK", 3);

        // StoreInDatabaseAsync returns how many TSKs it stored, which must be all 3.
        Assert.Equal(3, await service.StoreInDatabaseAsync("SOI TSK", "2601", TskService.KeyTypeIcomTsk, generated, "01 Jan 2026", "31 Jan 2026", 3, "1", 2));
        var loaded = await service.RetrieveFromDatabaseAsync();

        Assert.Equal(generated.Select(t => (t.Name, t.VariableHex, t.NormalParity, t.InverseParity)),
                     loaded.Select(l => (l.Record.Name, l.Record.VariableHex, l.Record.NormalParity, l.Record.InverseParity)));
        // Every loaded TSK carries the key type, short title, edition, classification and crypto
        // duration and units given at storage.
        Assert.All(loaded, l => Assert.Equal((TskService.KeyTypeIcomTsk, "SOI TSK", "2601", 3, "1", 2),
            (l.KeyType, l.ShortTitle, l.EditionName, l.Classification, l.EditionData.CryptoDuration, l.EditionData.CryptoUnits)));
        // The second generated TSK must be found under the name nettsk02, written in lower case.
        Assert.Equal(generated[1].VariableHex, (await service.FindByNameAsync("nettsk02"))!.VariableHex);
    }
}
