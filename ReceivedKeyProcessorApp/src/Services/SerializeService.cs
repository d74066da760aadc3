using System.Xml.Serialization;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.ViewModels;
using System.Collections.ObjectModel;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Reads key XML into the database and reads the key and mission plan tables back for the pages.
/// Every method opens its own KeyContext, so the lists it returns are detached.
/// </summary>
public static class SerializeService
{
    /// <summary>
    /// Imports a Tier3 or CUAS (Tier2) key XML file, merging short titles, editions and segments
    /// that the database already holds. Throws when nothing could be imported; the reason is in
    /// tier2_xml_import_errors.log or tier3_xml_import_errors.log beside the program.
    /// </summary>
    public static string InsertXmlIntoDatabase(string filePath)
    {
        if (!UnifiedPayloadService.ImportXmlToDatabase(filePath))
            throw new InvalidOperationException($"The key XML {filePath} could not be imported into the database; see the XML import error log beside the program.");
        return $"{Path.GetFileName(filePath)} imported successfully.";
    }

    public static T DeserializeFromXmlFile<T>(string filePath)
    {
        using var reader = new StreamReader(filePath);
        return (T)new XmlSerializer(typeof(T)).Deserialize(reader)!;
    }

    /// <summary>
    /// Short titles with their editions and each edition's segments.
    /// </summary>
    public static List<ShortTitle> RetrieveShortTitlesFromDatabase()
    {
        using var db = new KeyContext();
        return db.ShortTitles.Include(st => st.Edition).ThenInclude(e => e.Segment).ToList();
    }

    /// <summary>
    /// Editions with their short title and segments.
    /// </summary>
    public static List<Edition> RetrieveEditionsFromDatabase()
    {
        using var db = new KeyContext();
        return db.Editions.Include(e => e.ShortTitle).Include(e => e.Segment).ToList();
    }

    public static List<MissionPlan> RetrieveMissionsFromDatabase()
    {
        using var db = new KeyContext();
        return db.MissionPlans.ToList();
    }

    /// <summary>
    /// The segments of one edition, in segment number order.
    /// </summary>
    public static List<Segment> RetrieveSelectSegmentsFromDatabase(int editionId)
    {
        using var db = new KeyContext();
        return db.Segments.Where(s => s.EditionId == editionId).OrderBy(s => s.Number).ToList();
    }

    /// <summary>
    /// The mission plan of that name with its groups (and each group's WII), or null.
    /// </summary>
    public static MissionPlan? RetrieveMissionPlanWithGroups(string missionName)
    {
        using var db = new KeyContext();
        return db.MissionPlans.Include(m => m.MissionGroups).ThenInclude(g => g.WII)
            .FirstOrDefault(m => m.MissionName == missionName);
    }

    /// <summary>
    /// Saves a mission plan under its name: a new name adds a plan, a known name replaces that
    /// plan's description, profile and groups. The groups are the domain rows that the mission
    /// page's group view models give (GetMissionPlanGroup); only their own columns are written,
    /// so the short titles and editions they point at are never inserted again.
    /// </summary>
    public static void InsertMissionIntoDatabase(string missionName, string description, ObservableCollection<MissionGroupViewModel> groups, string equipmentProfile)
        => InsertMissionIntoDatabase(missionName, description, groups.Select(g => g.GetMissionPlanGroup()), equipmentProfile);

    public static void InsertMissionIntoDatabase(string missionName, string description, IEnumerable<MissionPlanGroup> groups, string equipmentProfile)
    {
        using var db = new KeyContext();
        var mission = db.MissionPlans.FirstOrDefault(m => m.MissionName == missionName);
        if (mission == null)
            db.MissionPlans.Add(mission = new MissionPlan { MissionName = missionName });
        else
            db.MissionPlanGroups.RemoveRange(db.MissionPlanGroups.Where(g => g.MissionPlanId == mission.MissionId));
        mission.Description = description;
        mission.EquipmentProfile = equipmentProfile;

        foreach (var group in groups)
        {
            group.MissionPlanGroupId = 0;
            group.MissionPlan = mission;
            // Setting the state tracks this one row and not the graph behind its navigations.
            db.Entry(group).State = EntityState.Added;
        }
        db.SaveChanges();
    }
}
