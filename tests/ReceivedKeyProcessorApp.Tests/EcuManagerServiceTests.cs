using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Services;
using Xunit;
using static ReceivedKeyProcessorApp.Tests.DatabaseTests;

namespace ReceivedKeyProcessorApp.Tests;

public class EcuManagerServiceTests
{
    [Fact]
    public void InstanceGetsItsDefaultsAndASavedConfigurationAppliesToASecondInstance()
    {
        using var _ = new TestDatabase();
        using (var db = new KeyContext())
        {
            // Default assignments point at these templates, so they are seeded before any instance
            // is created.
            MidsJtrsTemplateCatalog.SeedMissingTemplates(db);
            db.ShortTitles.Add(NewShortTitle("AKAT 1234", NewEdition("A", NewSegment(1, "AAAA"), NewSegment(2, "BBBB"))));
            db.ShortTitles.Add(NewShortTitle("KEKT 1", NewEdition("A", NewSegment(1, "CCCC"))));
            db.SaveChanges();
        }
        // Each call opens its own context and selects one segment of a single edition.
        EcuKeySelection Key(string shortTitle, int number)
        {
            using var db = new KeyContext();
            var segment = db.Segments.Single(s => s.Edition!.ShortTitle!.NationalShortTitle == shortTitle && s.Number == number);
            return new EcuKeySelection { EditionIds = { segment.EditionId }, SingleEditionId = segment.EditionId, SegmentIds = { segment.SegmentId }, SegmentNumbers = { number } };
        }
        var service = new EcuManagerService();

        var first = service.CreateInstance("ECU-1", "LINK16-CM");
        var defaults = service.GetAssignments(first.EcuInstanceId);
        // A LINK16-CM instance starts with these three locations in this order. Each is bound to
        // the template named after the type and the location.
        Assert.Equal(new[] { "Rxxx", "MKEK", "EKEK" }, defaults.Select(a => a.Location));
        using (var db = new KeyContext())
            Assert.All(defaults, a => Assert.Equal("LINK16-CM " + a.Location,
                db.MIDSJTRSTagTemplates.Single(t => t.TemplateId == a.TemplateId).TemplateName));

        var rxxx = defaults[0].AssignmentId;
        // An empty message means the assignment was accepted.
        Assert.Equal(string.Empty, service.AssignKey(rxxx, Key("AKAT 1234", 1)));
        Assert.Equal(string.Empty, service.AssignKek(rxxx, Key("KEKT 1", 1)));
        var configuration = service.SaveConfigurationAs(first.EcuInstanceId, "Mission 1");

        var second = service.CreateInstance("ECU-2", "LINK16-CM");
        service.ApplyConfiguration(second.EcuInstanceId, configuration.ConfigurationId);

        // Tuples compare by value. KekSelection is null where no KEK is assigned.
        static object State(EcuLocationKeyState s) =>
            (s.Assignment.Location, s.Assignment.TemplateId, s.Selection.Summary, s.KekSelection?.Summary);
        var expected = service.GetKeyStates(first.EcuInstanceId).Select(State).ToList();
        Assert.Contains(("Rxxx", defaults[0].TemplateId, "AKAT 1234 A seg 1", "KEKT 1 A seg 1"), expected);
        // The second instance must end with the same locations, templates and selections as the
        // first.
        Assert.Equal(expected, service.GetKeyStates(second.EcuInstanceId).Select(State));

        // A template deleted and seeded again gets a new id; the configuration finds it by name.
        using (var db = new KeyContext())
        {
            db.MIDSJTRSTagTemplates.Remove(db.MIDSJTRSTagTemplates.Single(t => t.TemplateName == "LINK16-CM Rxxx"));
            db.SaveChanges();
            MidsJtrsTemplateCatalog.SeedMissingTemplates(db);
        }
        // Applied again after the template's id has changed.
        service.ApplyConfiguration(second.EcuInstanceId, configuration.ConfigurationId);
        using (var db = new KeyContext())
            Assert.Equal("LINK16-CM Rxxx", db.MIDSJTRSTagTemplates.Single(t => t.TemplateId == service.GetAssignments(second.EcuInstanceId)[0].TemplateId).TemplateName);
    }
}
