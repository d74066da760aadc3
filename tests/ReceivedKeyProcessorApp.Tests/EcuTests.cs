using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;
using Xunit;

namespace ReceivedKeyProcessorApp.Tests;

public class EcuTests
{
    /// <summary>
    /// The segment id doubles as the segment number, so Segment(3, 30, 300) summarises as "ST3 A
    /// seg 300".
    /// </summary>
    private static EcuKeySelection Segment(int shortTitleId, int editionId, int segmentId) => new()
    {
        ShortTitleId = shortTitleId, ShortTitle = "ST" + shortTitleId, EditionIds = { editionId }, EditionNames = { "A" },
        SingleEditionId = editionId, SegmentIds = { segmentId }, SegmentNumbers = { segmentId }
    };

    /// <summary>
    /// The assignment keeps the selection as JSON, as a stored assignment would.
    /// </summary>
    private static EcuLocationKeyState Held(int assignmentId, string location, EcuKeySelection selection) =>
        new(new EcuLocationAssignment { AssignmentId = assignmentId, Location = location, KeyJson = selection.ToJson() }, selection);

    [Fact]
    public void AssignmentRulesRefuseASecondKeyWhereTheLocationAllowsOnlyOne()
    {
        // One segment only (LINK16-CM, from the location table): another segment of the edition
        // already at MKEK is refused at EKEK; a key of another short title is not.
        var link16 = EcuCatalog.GetLocations("LINK16-CM")!;
        var ekek = link16.Single(l => l.Location == "EKEK");
        Assert.Equal(EcuRestriction.OneSegmentOnly, ekek.Restriction);
        // EKEK is empty. MKEK holds segment 100 of edition 10 under short title 1.
        var states = new[] { Held(1, "MKEK", Segment(1, 10, 100)), Held(2, "EKEK", new EcuKeySelection()) };
        var target = states[1].Assignment;

        // Segment 101 comes from the same edition as the segment at MKEK, so it is refused.
        var (ok, message) = EcuAssignmentRules.ValidateAssignment(ekek, states, Segment(1, 10, 101), target);
        Assert.False(ok);
        Assert.Contains("already assigned to location MKEK", message);
        Assert.True(EcuAssignmentRules.ValidateAssignment(ekek, states, Segment(2, 20, 200), target).Ok);

        // One location only (AN/PRC-161 GPS): refused while any other location holds a key.
        var gps = EcuCatalog.GetLocations("AN/PRC-161")!.Single(l => l.Location == "GPS");
        // GPS carries the BTEK template name but takes no file tag.
        Assert.Equal("None", EcuCatalog.TagTypeOf("AN/PRC-161", "GPS"));
        states = new[] { Held(1, "R001", Segment(1, 10, 100)), Held(2, "GPS", new EcuKeySelection()) };
        (ok, message) = EcuAssignmentRules.ValidateAssignment(gps, states, Segment(2, 20, 200), states[1].Assignment);
        Assert.False(ok);
        Assert.Contains("no other location has keys", message);
    }

    [Fact]
    public void KeySelectionRoundTripsThroughJsonAndEmptyJsonIsEmpty()
    {
        var selection = Segment(3, 30, 300);
        var read = EcuKeySelection.FromJson(selection.ToJson());

        Assert.Equal(selection.ToJson(), read.ToJson());
        Assert.Equal("ST3 A seg 300", read.Summary);
        // An empty string gives an empty selection rather than an error.
        Assert.True(EcuKeySelection.FromJson(string.Empty).IsEmpty);
    }

    [Fact]
    public async Task MidsTemplateExportedAndImportedBackKeepsItsFields()
    {
        using var test = new TestDatabase();
        var templates = new MIDSJTRSTagTemplateService(null!);
        var original = await templates.CreateTemplateAsync(MidsJtrsTemplateCatalog.CreateTemplate(MidsJtrsTemplateCatalog.BuildSpecs()[0]));
        using (var db = new KeyContext())
            TrTagTemplateCatalog.SeedMissingTemplates(db);
        var service = new MIDSJTRSTagTemplateImportExportService(templates);
        var file = Path.Combine(test.Folder, "templates.midstag.json");

        Assert.True(await service.ExportAllTemplatesAsync(file));
        Assert.True(service.ValidateImportSchema(file));
        // Deleted first so the import adds it back instead of meeting a name conflict.
        await templates.DeleteTemplateAsync(original.TemplateId);
        Assert.Equal((1, 0, 0), await service.ImportTemplatesAsync(file, TrTagTemplateImportExportService.ImportConflictResolution.Skip));

        var imported = Assert.Single(await templates.GetAllTemplatesAsync());
        Assert.Equal((original.TemplateName, original.Description, "MIDS"), (imported.TemplateName, imported.Description, imported.TemplateKind));
        Assert.Equal(original.ControlTagFieldsJson, imported.ControlTagFieldsJson);
        Assert.Equal(original.ExtensionTagFieldsJson, imported.ExtensionTagFieldsJson);
    }
}
