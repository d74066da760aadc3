/*
 * Tests for the mission plan page, run against a TestDatabase and the real services. The tests
 * save and reload a plan, validate edition sequences, write and parse 8727 content, recheck the
 * send command, read a segment's DS100 tag from the database, build MIDS/JTRS tags from templates,
 * and send a fill file. SeedKeys and PlanTwoGroups build a shared setup: a BTEK short title with
 * two monthly editions, a WKEK short title, and a two-group plan.
 */
using System.Globalization;
using Microsoft.Extensions.Logging.Abstractions;
using ReceivedKeyProcessorApp.Core.Services;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;
using Xunit;
using static ReceivedKeyProcessorApp.Tests.DatabaseTests;

namespace ReceivedKeyProcessorApp.Tests;

/// <summary>The mission plan page's jobs: plan, check and save mission groups, build tags and fill files, send them.</summary>
public class MissionPlanTests
{
    /// <summary>
    /// One decoder is shared by the generator, the view models and the assertions, so encoding and
    /// decoding use the same instance.
    /// </summary>
    private static readonly MIDS_JTRS_TagDecoder Decoder = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so every test runs under the invariant culture,
    /// where dates such as "01/31/2026" come out the same on any machine.
    /// </summary>
    public MissionPlanTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

    private static MIDSJTRSTagGenerationService NewGenerator()
        => new(new MIDSJTRSTagTemplateService(null!), new PlaceholderResolutionService(Decoder), Decoder);

    private static MissionPlanViewModel NewViewModel() => new(new NEWProfileService(), new ZALROZAKeyService(),
        new RTXKeyService(), new EncryptionService(), null!, NewGenerator(), Decoder, new PlaceholderResolutionService(Decoder));

    /// <summary>
    /// The key is 32 bytes, each equal to the segment number; segment 3, for example, holds 32
    /// bytes of 0x03. KeyType is set by the caller: 6 for the BTEK short title and 2 for the WKEK
    /// one.
    /// </summary>
    private static Segment KeySegment(int number, int keyType)
    {
        var segment = NewSegment(number, Convert.ToBase64String(Enumerable.Repeat((byte)number, 32).ToArray()));
        segment.KeyType = keyType;
        segment.EncryptedKeySize = 32;
        return segment;
    }

    /// <summary>A BTEK short title with editions A (January 2026) and B (February), and a WKEK one.</summary>
    private static void SeedKeys()
    {
        // Edition B moves to February 1, while edition A keeps the builder's January 1 date.
        var btekB = NewEdition("B", KeySegment(1, 6));
        btekB.EffectiveDate = "2026-02-01";
        using var db = new KeyContext();
        // Giving each short title one key type is what lets PlanTwoGroups expect exactly one BTEK
        // and one WKEK short title.
        db.ShortTitles.Add(NewShortTitle("AKAT 1001", NewEdition("A", KeySegment(1, 6), KeySegment(2, 6)), btekB));
        db.ShortTitles.Add(NewShortTitle("AKAT 2002", NewEdition("A", KeySegment(1, 2))));
        db.SaveChanges();
    }

    /// <summary>Group 1 on BTEK edition A, and group 2 added after it, which moves on to edition B.</summary>
    private static MissionPlanViewModel PlanTwoGroups()
    {
        var vm = NewViewModel();
        // A new view model starts with exactly one mission group.
        var first = vm.MissionGroups.Single();
        first.BTEKShortTitle = vm.BTEKShortTitles.Single();
        // Only the first group's BTEK edition is chosen; the group added next is expected to take
        // edition B on its own.
        first.BTEKEdition = first.BTEKEditions.Single(e => e.EditionName == "A");
        vm.AddMissionGroupCommand.Execute(null);
        foreach (var group in vm.MissionGroups)
        {
            group.WKEKShortTitle = vm.WKEKShortTitles.Single();
            group.WKEKEdition = group.WKEKEditions.Single();
            // The typed WII and CVLL values are committed through the add commands; the reload
            // test expects "wii000002" to come back upper-cased as "WII000002".
            group.WIIValue = "wii00000" + group.GroupNumber;
            group.AddWiiCommand.Execute(null);
            group.MissionCVLL = "R00" + group.GroupNumber;
            group.AddCvllCommand.Execute(null);
        }
        vm.MissionName = "Exercise 1";
        return vm;
    }

    [Fact]
    public void ASavedMissionReloadsWithItsGroups()
    {
        using var _ = new TestDatabase();
        SeedKeys();
        var vm = PlanTwoGroups();
        // The plan must be ready to execute before it is saved.
        Assert.True(vm.ExecuteEnabled);

        SerializeService.InsertMissionIntoDatabase("Exercise 1", "two months", vm.MissionGroups, "L3Harris");

        // The page rebuilds each saved group as UpdateMissionUI does (it shows a message box when
        // the plan is missing, so it cannot run here).
        var saved = SerializeService.RetrieveMissionPlanWithGroups("Exercise 1")!;
        Assert.Equal(("two months", "L3Harris"), (saved.Description, saved.EquipmentProfile));
        var page = NewViewModel();
        var reloaded = saved.MissionGroups.OrderBy(g => g.MissionPlanGroupId).Select(g => new MissionGroupViewModel(page, g)).ToList();
        Assert.Equal(new[] { "A", "B" }, reloaded.Select(g => g.BTEKEdition?.EditionName));
        // Each group spans the month of its edition: A gives 01/01 to 01/31 and B gives 02/01 to
        // 02/28.
        Assert.Equal(new[] { "01/01/2026", "02/01/2026" }, reloaded.Select(g => g.StartDate));
        Assert.Equal(new[] { "01/31/2026", "02/28/2026" }, reloaded.Select(g => g.EndDate));
        Assert.Equal(new[] { "WII000002" }, reloaded[1].WIISelection);
        Assert.Equal(new[] { "R002" }, reloaded[1].CVLLSelection);
        // Both groups come back with the WKEK short title and encryption type "AES", though
        // PlanTwoGroups never sets an encryption type.
        Assert.All(reloaded, g => Assert.Equal(("AKAT 2002", "AES"), (g.WKEKShortTitle?.NationalShortTitle, g.EncryptionType?.Name)));
    }

    [Fact]
    public void ValidationFlagsAGapBetweenConsecutiveEditionsAndPassesAConsistentPlan()
    {
        using var _ = new TestDatabase();
        SeedKeys();
        var vm = PlanTwoGroups();
        Assert.Empty(MissionValidationService.Validate(vm.MissionGroups));

        // Starting group 2 on March 1 leaves February uncovered between editions A and B.
        vm.MissionGroups[1].StartDate = "03/01/2026";

        var finding = Assert.Single(MissionValidationService.Validate(vm.MissionGroups), f => f.Check == MissionValidationCheck.BtekEditionSequence);
        // The finding names both groups on either side of the gap.
        Assert.Equal(new[] { 1, 2 }, finding.GroupNumbers);
    }

    [Fact]
    public async Task The8727ContentHoldsEachKeyBehindItsDs100Tag()
    {
        // No database is used here, so the short title and each segment's Edition back-reference
        // are set by hand.
        var edition = NewEdition("B7", KeySegment(3, 6), KeySegment(4, 6));
        edition.Register = 77;
        edition.ShortTitle = NewShortTitle("AKAT 1001");
        var segments = edition.Segment.Select(s => { s.Edition = edition; return s; }).ToList();
        // Segment 4 has no text ID, so the test can check that a missing one reads back as null.
        segments[1].TextID = null;
        string file = Path.Combine(Directory.CreateTempSubdirectory("mission").FullName, "keys.8727");
        File.WriteAllBytes(file, new FDUExportService().Generate8727Content(segments, false));

        var viewer = new FDUViewerService(new BinaryTagDetectionEngine(
            new BinaryTagParser(new EquipmentIdLookup(NullLogger<EquipmentIdLookup>.Instance), NullLogger<BinaryTagParser>.Instance),
            NullLogger<BinaryTagDetectionEngine>.Instance));
        var fdus = await viewer.Parse8727FileAsync(file);

        // The expected records are one 0x0190 record, one 0x01B0 record per key, and one 0x0198
        // record.
        Assert.Equal(new ushort[] { 0x0190, 0x01B0, 0x01B0, 0x0198 }, fdus.Select(f => f.FCI));
        Assert.Empty(fdus.SelectMany(f => f.Errors.Concat(f.Warnings)));
        var keys = fdus.Where(f => f.FCI == 0x01B0).ToList();
        // Replacing "33" with "03" turns 64 '3' characters into "0303…03", the hex of segment 3's
        // 32 bytes of 0x03; segment 4 works the same way.
        Assert.Equal(new[] { new string('3', 64).Replace("33", "03"), new string('4', 64).Replace("44", "04") }, keys.Select(f => Convert.ToHexString(f.KeyMaterial!)));
        Assert.Equal(new[] { "T3", null }, keys.Select(f => f.TextID));
        // The first 32 bytes of a key record hold its DS100 tag, and this tag names segment 4 of
        // edition B7, register 77.
        var tag = new DS100_1_TagDecoder().Decode(keys[1].Data[..32]);
        Assert.Equal(("AKAT 1001", "B7", 77L, 4), (tag.ShortTitle, tag.Edition, tag.RegisterNumber, tag.SegmentNumber));
    }

    [Fact]
    public void SendToUPhilIsReCheckedWithThePlan()
    {
        using var _ = new TestDatabase();
        SeedKeys();
        var vm = PlanTwoGroups();
        int raised = 0;
        // Counting the events shows how many times the command told the UI to recheck it.
        vm.SendMissionToUPhilCommand.CanExecuteChanged += (_, _) => raised++;

        vm.RevalidateExecuteEnabled();

        // Revalidating raises the event exactly once and leaves the send command executable.
        Assert.Equal(1, raised);
        Assert.True(vm.SendMissionToUPhilCommand.CanExecute(null));
    }

    [Fact]
    public void TheDs100TagOfASegmentWithoutItsEditionIsReadFromTheDatabase()
    {
        using var _ = new TestDatabase();
        var edition = NewEdition("B7", KeySegment(3, 6));
        edition.Register = 77;
        using (var db = new KeyContext())
        {
            db.ShortTitles.Add(NewShortTitle("AKAT 1001", edition));
            db.SaveChanges();
        }
        // As the GPS export takes it: the segment row with its EditionId, no Edition navigation.
        var segment = SerializeService.RetrieveSelectSegmentsFromDatabase(edition.EditionId).Single();

        // The segment carries only its EditionId, so the short title, edition and register in the
        // tag must be looked up in the database.
        var tag = new DS100_1_TagDecoder().Decode(new FDUExportService().CreateDS100Tag(segment));

        Assert.Equal(("AKAT 1001", "B7", 77L, 3), (tag.ShortTitle, tag.Edition, tag.RegisterNumber, tag.SegmentNumber));
    }

    [Fact]
    public async Task AMidsJtrsTagFromABuiltInTemplateDecodesToTheKey()
    {
        using var _ = new TestDatabase();
        DatabaseSeedService.EnsureAnPrc161Templates();
        int templateId;
        using (var db = new KeyContext())
            templateId = db.MIDSJTRSTagTemplates.Single(t => t.TemplateName == "AN/PRC-161 BTEK").TemplateId;
        var segment = KeySegment(12, 6);
        // The segment's effective date becomes the control tag's start time, shown as "2026-01-12
        // 00:00:00.000 GMT".
        segment.SegmentEffectiveDate = "2026-01-12";
        var edition = NewEdition("A", segment);
        edition.Register = 77;

        // On success the generator returns the tag bytes with an empty error string.
        var (bytes, error) = await NewGenerator().GenerateMIDSJTRSTagAsync(templateId, NewShortTitle("AKAT 1001"), edition, segment, "WII000001");

        Assert.Equal(string.Empty, error);
        Assert.True(Decoder.Verify(bytes!).isValid);
        var tag = Decoder.Decode(bytes!);
        Assert.Equal(("AKAT 1001", "A", 77L, 12, "T12"),
            (tag.ExtensionTag.ShortTitle, tag.ExtensionTag.Edition, tag.ExtensionTag.Register, tag.ExtensionTag.SegmentNumber, tag.ExtensionTag.TagDS1001TextField));
        Assert.Equal("WII000001", tag.ControlTag.WaveformInstanceID);
        Assert.Equal("2026-01-12 00:00:00.000 GMT", tag.ControlTag.StartTimeFormatted);

        // A template whose fields cannot be read gives no tag, rather than a zero one written as the key's.
        using (var db = new KeyContext())
        {
            // "{" is not valid JSON, so deserializing the control fields throws before any
            // template field is used, and the method rethrows the exception.
            db.MIDSJTRSTagTemplates.Single(t => t.TemplateName == "AN/PRC-161 EKEK").ControlTagFieldsJson = "{";
            db.SaveChanges();
        }
        var vm = NewViewModel();
        // The method is private, so it is reached through reflection. The arguments follow its
        // signature: template name, edition, segment, group, encryption type, date, and the two
        // overrides, left null.
        var generate = typeof(MissionPlanViewModel).GetMethod("GenerateANPRC161TagFromTemplateAsync", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        await Assert.ThrowsAnyAsync<System.Text.Json.JsonException>(() => (Task<byte[]>)generate.Invoke(vm,
            new object?[] { "AN/PRC-161 EKEK", edition, segment, vm.MissionGroups.Single(), "AES", new DateTime(2026, 1, 12), null, null })!);
    }

    /// <summary>
    /// Collects the progress lines, and locks the list because reports may arrive on other threads.
    /// </summary>
    private sealed class Lines : IProgress<string>
    {
        public List<string> Items { get; } = new();
        public void Report(string value) { lock (Items) Items.Add(value); }
    }

    [Fact]
    public async Task LoadExeSendsAFillFileAndFailsForAMissingOne()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory("mission").FullName, "fill.bin");
        File.WriteAllBytes(file, new byte[] { 1, 2, 3, 250 });
        var service = new LoadExeService();
        var lines = new Lines();

        var sent = await service.ExecuteAsync(new LoadExeParameters { FilePath = file, UseRS232 = true, BaudRate = 9600 }, lines);
        // A file path that does not exist, with no progress sink, must give a failed result
        // instead of an exception.
        var missing = await service.ExecuteAsync(new LoadExeParameters { FilePath = file + ".gone" }, null);

        Assert.True(sent.Success);
        Assert.Contains(lines.Items, l => l.Contains("Would send 4 bytes") && l.Contains("0x00000100"));
        Assert.False(missing.Success);
        Assert.NotEqual(0, missing.ExitCode);
        Assert.Contains("not found", missing.Error);
    }
}
