/*
 * Keeps ECU instances, their per-location assignment rows and named configuration snapshots in the
 * database through KeyContext, and fills each instance's rows from EcuCatalog. Every public method
 * opens and disposes its own context, so the only shared state is the database and the static JSON
 * options. Key and KEK choices are stored on each row as EcuKeySelection JSON. HealSelection fills
 * in missing ids and names before a selection is validated and saved. ResolveKeyJson and
 * ResolveSelectionJson map stored selections back onto current rows when a configuration is
 * applied. After the catalog changes, EnsureAssignmentsMatchCatalog brings existing rows back in
 * line with it.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// The ECU Manager: named ECU instances (keying-material setups), each with its location inventory,
    /// the key/template assigned to each location, and saved named configurations per equipment type.
    /// </summary>
    public class EcuManagerService
    {
        /// <summary>
        /// SaveConfigurationAs writes configuration JSON with these options and ApplyConfiguration
        /// reads it back with them, so both sides use the same settings; the output is compact,
        /// with no indentation.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = false };

        /// <summary>All ECU instances, ordered by name.</summary>
        public List<EcuInstance> GetInstances()
        {
            // The context is disposed on return, so the returned entities are no longer tracked;
            // editing them changes nothing in the database unless a method reloads them by id.
            using var db = new KeyContext();
            return db.EcuInstances.OrderBy(i => i.Name).ToList();
        }

        /// <summary>One ECU instance by id.</summary>
        public EcuInstance GetInstance(int instanceId)
        {
            using var db = new KeyContext();
            // First throws InvalidOperationException when no instance has this id, while the
            // Find-based methods below return a message or do nothing.
            return db.EcuInstances.First(i => i.EcuInstanceId == instanceId);
        }

        /// <summary>Create a new ECU instance and populate its inventory from the equipment type's catalog.</summary>
        public EcuInstance CreateInstance(string name, string equipmentType)
        {
            // Null becomes empty, and trimming happens before both checks, so whitespace alone
            // fails as empty and the 16-character limit counts only the trimmed text; " ABC " is
            // stored as "ABC".
            name = (name ?? string.Empty).Trim();
            if (name.Length == 0) throw new InvalidOperationException("The ECU name must not be empty.");
            if (name.Length > 16)
                throw new InvalidOperationException("The ECU name must be at most 16 characters (SKL UAS limit).");
            // The equipment type is checked against the catalog before any database work, so an
            // unknown type leaves nothing behind.
            if (EcuCatalog.GetLocations(equipmentType) == null)
                throw new InvalidOperationException($"Unknown equipment type '{equipmentType}'.");

            using var db = new KeyContext();
            // The name check runs as a separate query before the insert; any existing instance
            // with this name stops creation.
            if (db.EcuInstances.Any(i => i.Name == name))
                throw new InvalidOperationException("This equipment name is already in use.");

            var instance = new EcuInstance
            {
                Name = name,
                EquipmentType = equipmentType,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            db.EcuInstances.Add(instance);
            // This first save is needed so that instance.EcuInstanceId holds the key the database
            // assigned, which each assignment row below uses as its owner id.
            db.SaveChanges();

            // Each catalog row gets its template id by looking up the location's default template
            // name; a missing or unknown name leaves TemplateId null.
            foreach (var assignment in EcuCatalog.BuildDefaultAssignments(equipmentType))
            {
                assignment.EcuInstanceId = instance.EcuInstanceId;
                assignment.TemplateId =
                    GetTemplateId(db, DefaultTemplateNameOf(equipmentType, assignment.Location));
                db.EcuLocationAssignments.Add(assignment);
            }
            // The rows are saved separately from the instance. If this save fails, the instance
            // already stored stays without rows until EnsureAssignmentsMatchCatalog adds them.
            db.SaveChanges();
            return instance;
        }

        /// <summary>
        /// Re-align an instance's stored assignment rows with the current catalog: known locations
        /// take the catalog's number and key type, removed ones are dropped, new ones get the default
        /// template. A no-op if the instance or its equipment type is unknown.
        /// </summary>
        public void EnsureAssignmentsMatchCatalog(int instanceId)
        {
            using var db = new KeyContext();
            // An unknown id or an equipment type the catalog no longer lists makes this a silent
            // no-op.
            var instance = db.EcuInstances.Find(instanceId);
            if (instance == null) return;
            var locations = EcuCatalog.GetLocations(instance.EquipmentType);
            if (locations == null) return;

            // Remove assignments whose location the catalog no longer knows, realign the rest.
            var byName = locations.ToDictionary(l => l.Location, StringComparer.OrdinalIgnoreCase);
            var assignments = db.EcuLocationAssignments.Where(a => a.EcuInstanceId == instanceId).ToList();
            foreach (var assignment in assignments)
            {
                // Rows for locations the catalog no longer lists are removed, and their key, KEK,
                // WII override and decrypt location are removed with them.
                if (!byName.TryGetValue(assignment.Location, out var spec))
                {
                    db.EcuLocationAssignments.Remove(assignment);
                    continue;
                }
                // LocationNumber and SortOrder both take the catalog number, so GetAssignments and
                // GetIffKekSlots list the rows in catalog order.
                assignment.LocationNumber = spec.Number;
                assignment.SortOrder = spec.Number;
                // The key type follows the catalog.
                assignment.KeyType = spec.KeyType;
                // A row keeps any template it already has, even one that differs from the default;
                // only rows without a template get the catalog default.
                if (!assignment.TemplateId.HasValue && spec.DefaultTemplateName != null)
                    assignment.TemplateId = GetTemplateId(db, spec.DefaultTemplateName);
            }

            // Remove only marks rows for deletion, and they are still in the list, so the byName
            // filter is what keeps removed locations out of the present set.
            var present = assignments
                .Where(a => byName.ContainsKey(a.Location))
                .Select(a => a.Location)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Example: the catalog has R1, R2 and R3, and the stored rows are R1 and X9. X9 was
            // removed, R1 was realigned above, and R2 and R3 are added here.
            foreach (var spec in locations)
            {
                if (present.Contains(spec.Location)) continue;
                db.EcuLocationAssignments.Add(new EcuLocationAssignment
                {
                    EcuInstanceId = instanceId,
                    Location = spec.Location,
                    LocationNumber = spec.Number,
                    KeyType = spec.KeyType,
                    TemplateId = GetTemplateId(db, DefaultTemplateNameOf(instance.EquipmentType, spec.Location)),
                    SortOrder = spec.Number
                });
            }
            // Removals, updates and additions are all sent in this one SaveChanges call.
            db.SaveChanges();
        }

        /// <summary>Delete an ECU instance together with its inventory.</summary>
        public void DeleteInstance(int instanceId)
        {
            using var db = new KeyContext();
            // The rows and the instance are removed in one SaveChanges call. An unknown id finds
            // no rows and no instance, so the save has nothing to do.
            var rows = db.EcuLocationAssignments.Where(a => a.EcuInstanceId == instanceId).ToList();
            db.EcuLocationAssignments.RemoveRange(rows);
            var instance = db.EcuInstances.Find(instanceId);
            if (instance != null) db.EcuInstances.Remove(instance);
            db.SaveChanges();
        }

        /// <summary>Delete a saved configuration.</summary>
        public void DeleteConfiguration(int configurationId)
        {
            using var db = new KeyContext();
            var config = db.EcuConfigurations.Find(configurationId);
            // A missing configuration id is ignored without an error.
            if (config == null) return;
            db.EcuConfigurations.Remove(config);
            db.SaveChanges();
        }

        /// <summary>The inventory of one ECU instance, in catalog order.</summary>
        public List<EcuLocationAssignment> GetAssignments(int instanceId)
        {
            using var db = new KeyContext();
            // AssignmentId breaks ties between rows with the same SortOrder, which keeps the order
            // stable.
            return db.EcuLocationAssignments
                .Where(a => a.EcuInstanceId == instanceId)
                .OrderBy(a => a.SortOrder)
                .ThenBy(a => a.AssignmentId)
                .ToList();
        }

        /// <summary>The instance's inventory with each location's assigned key resolved to names.</summary>
        public List<EcuLocationKeyState> GetKeyStates(int instanceId)
        {
            using var db = new KeyContext();
            // This uses the same helper that AssignKey uses for its slot-rule check; the helper
            // does not sort, so rows come back in query order.
            return GetLocationState(db, instanceId);
        }

        /// <summary>Segments (long titles) a location's assigned key covers - the assignment drill-down.</summary>
        public List<ReceivedKeyProcessorApp.Domain.Models.Segment> GetAssignedSegments(int assignmentId)
        {
            using var db = new KeyContext();
            var assignment = db.EcuLocationAssignments.Find(assignmentId);
            // A missing row or an empty selection gives an empty list, not an exception.
            if (assignment == null) return new List<ReceivedKeyProcessorApp.Domain.Models.Segment>();
            var selection = EcuKeySelection.FromJson(assignment.KeyJson);
            if (selection.IsEmpty) return new List<ReceivedKeyProcessorApp.Domain.Models.Segment>();

            // Edition and its ShortTitle are loaded with each segment so that callers can still
            // read them after the context is disposed; GetIffKekSlots reads segment.Edition.
            var segmentsQuery = db.Segments
                .Include(s => s.Edition)
                .ThenInclude(e => e!.ShortTitle);
            // AllEditions takes precedence over AllSegments. A selection with AllEditions set
            // lists every segment of the short title, whatever edition or segment ids it also
            // holds.
            if (selection.AllEditions)
                // A whole short title across all editions - its segments, ordered by edition name,
                // then segment number.
                return segmentsQuery.AsQueryable().Where(s => s.Edition!.ShortTitleId == selection.ShortTitleId)
                    .OrderBy(s => s.Edition!.EditionName).ThenBy(s => s.Number).ToList();
            // A selection with edition ids but no segment ids is treated as whole editions. For
            // example, edition ids {4, 9} with no segment ids list every segment of editions 4 and
            // 9.
            if (selection.AllSegments || selection.SegmentIds.Count == 0)
                // A whole edition - its segments, ordered by edition name, then segment number.
                return segmentsQuery.AsQueryable().Where(s => selection.EditionIds.Contains(s.EditionId))
                    .OrderBy(s => s.Edition!.EditionName).ThenBy(s => s.Number).ToList();
            // One or more discrete segments, ordered by segment number.
            return segmentsQuery.AsQueryable().Where(s => selection.SegmentIds.Contains(s.SegmentId))
                .OrderBy(s => s.Number).ToList();
        }

        /// <summary>Assign a MIDS-JTRS tag/fill template to a location (null clears it).</summary>
        public void SetAssignmentTemplate(int assignmentId, int? templateId)
        {
            using var db = new KeyContext();
            // An unknown id throws here, while AssignKey reports the same case as a returned
            // message.
            var assignment = db.EcuLocationAssignments.Find(assignmentId)
                             ?? throw new InvalidOperationException("Location assignment not found.");
            // The template id is stored as given, with no lookup, and null removes the template.
            assignment.TemplateId = templateId;
            db.SaveChanges();
        }

        /// <summary>
        /// Assign the received key (and optionally a KEK) to a location. Returns an empty string on
        /// success, otherwise an error message (slot rule violation, missing key, ...).
        /// </summary>
        public string AssignKey(int assignmentId, EcuKeySelection selection, EcuKeySelection? kekSelection = null)
        {
            using var db = new KeyContext();
            // Healing runs first so that the rule check and the stored JSON both carry the short
            // title id and the names.
            HealSelection(db, selection);
            if (selection.IsEmpty) return "Nothing to assign.";
            var assignment = db.EcuLocationAssignments.Find(assignmentId);
            if (assignment == null) return "Location assignment not found.";

            // The state of every location on the same instance is passed to the rule check, so it
            // can consider what the other locations already hold.
            var locations = GetLocationState(db, assignment.EcuInstanceId);
            // If the instance row is missing, the equipment type becomes empty; ToLocationSpec
            // then falls back to tag type "None" and Unrestricted.
            string equipmentType = db.EcuInstances.Where(i => i.EcuInstanceId == assignment.EcuInstanceId)
                                       .Select(i => i.EquipmentType).FirstOrDefault() ?? string.Empty;

            // Slot rule: each location accepts only its kind of crypto.
            var (ruleOk, ruleMessage) = EcuAssignmentRules.ValidateAssignment(
                ToLocationSpec(assignment, equipmentType), locations, selection, assignment);
            // A slot-rule failure returns before anything on the row is changed.
            if (!ruleOk) return ruleMessage;

            // The new KeyJson only changes the tracked entity. If the KEK check below returns an
            // error, SaveChanges is never reached and the key change is discarded as well.
            assignment.KeyJson = selection.ToJson();
            // A null KEK selection leaves the stored KekJson as it is, while an empty selection
            // clears it.
            if (kekSelection != null)
            {
                HealSelection(db, kekSelection);
                var kekError = ValidateKekSelection(kekSelection);
                if (kekError != null) return kekError;
                assignment.KekJson = kekSelection.IsEmpty ? null : kekSelection.ToJson();
            }
            db.SaveChanges();
            return string.Empty;
        }

        /// <summary>Assign a KEK to a location without touching its key.</summary>
        public string AssignKek(int assignmentId, EcuKeySelection kekSelection)
        {
            using var db = new KeyContext();
            var assignment = db.EcuLocationAssignments.Find(assignmentId);
            if (assignment == null) return "Location assignment not found.";
            string equipmentType = db.EcuInstances.Where(i => i.EcuInstanceId == assignment.EcuInstanceId)
                                       .Select(i => i.EquipmentType).FirstOrDefault() ?? string.Empty;
            string tagType = EcuCatalog.TagTypeOf(equipmentType, assignment.Location);
            // A KEK can be carried only by a location whose catalog tag type is "MIDS JTRS" or
            // "IFF" and which the catalog also allows a KEK association for.
            bool canCarryKek = (tagType == "MIDS JTRS" || tagType == "IFF")
                               && EcuCatalog.CanAssociateKek(assignment.Location);
            if (!canCarryKek)
                return $"The location '{assignment.Location}' cannot carry a KEK association " +
                       $"(only the R-locations, the WKEK/WBKEK locations, and the IFF black-TEK locations can).";

            // Apart from the location check, the KEK only has to pass the one-edition, one-segment
            // check; no slot rule is applied to it.
            HealSelection(db, kekSelection);
            string? kekError = ValidateKekSelection(kekSelection);
            if (kekError != null) return kekError;
            // An empty selection stores null, which removes the KEK association.
            assignment.KekJson = kekSelection.IsEmpty ? null : kekSelection.ToJson();
            db.SaveChanges();
            return string.Empty;
        }

        /// <summary>Clear the key and KEK assignment of a location.</summary>
        public void ClearAssignment(int assignmentId)
        {
            using var db = new KeyContext();
            var assignment = db.EcuLocationAssignments.Find(assignmentId);
            if (assignment == null) return;
            // Only the key and the KEK are cleared; the template, WII override and decrypt
            // location stay.
            assignment.KeyJson = null;
            assignment.KekJson = null;
            db.SaveChanges();
        }

        /** The effective WII: a non-empty instance WII applies to every R-location that has no own WII. */
        public static string GetEffectiveWii(string equipmentType, string location, string instanceWii, string overrideWii)
        {
            // The override wins first, then the instance WII, which applies only to R-locations.
            // For example, ("", "R3", "ABC", "") gives "ABC", ("", "M4BT", "ABC", "") gives "" and
            // ("", "M4BT", "ABC", "XYZ") gives "XYZ".
            if (!string.IsNullOrEmpty(overrideWii)) return overrideWii;
            if (string.IsNullOrEmpty(instanceWii) || !IsWiiLocation(location)) return string.Empty;
            return instanceWii;
        }

        /** Only the R-locations take a WII. */
        public static bool IsWiiLocation(string location) => location.StartsWith('R');

        /// <summary>
        /// Whether the template needs a WII: a template without the Waveform Instance ID field
        /// requires one, a hardcoded field never does, otherwise only an empty or placeholder
        /// ("&lt;&lt;") value does.
        /// </summary>
        public static bool WiiIsRequiredForTemplate(List<ReceivedKeyProcessorApp.Domain.Models.MIDSJTRSTemplateField>? controlFields)
        {
            // A null field list finds no field, so it counts as requiring a WII; the field name
            // must match exactly.
            var field = controlFields?.FirstOrDefault(f => f.FieldName == "Waveform Instance ID");
            if (field == null) return true;
            if (field.IsHardcoded) return false;
            // For a non-hardcoded field, a value of "" requires a WII, "<<WII>>" requires one, and
            // "NET7" does not.
            return field.Value.Length == 0 || field.Value.Contains("<<", StringComparison.Ordinal);
        }

        /// <summary>Set the instance's common WII (empty clears it; 16-char max; 9 for CM- equipment).</summary>
        public string SetInstanceWii(int instanceId, string wii)
        {
            wii = (wii ?? string.Empty).Trim();
            using var db = new KeyContext();
            var instance = db.EcuInstances.Find(instanceId);
            if (instance == null) return "ECU instance not found.";
            // ValidateWii accepts an empty string, so an empty input clears the instance WII, and
            // UpdatedAt is touched in that case too.
            var error = ValidateWii(instance.EquipmentType, wii);
            if (error != null) return error;
            instance.WiiValue = wii; // empty = no common WII
            instance.UpdatedAt = DateTime.UtcNow;
            db.SaveChanges();
            return string.Empty;
        }

        /// <summary>Per-location WII override (empty = no override).</summary>
        public string SetLocationWiiOverride(int assignmentId, string wii)
        {
            wii = (wii ?? string.Empty).Trim();
            using var db = new KeyContext();
            var assignment = db.EcuLocationAssignments.Find(assignmentId);
            if (assignment == null) return "Location assignment not found.";
            var equipmentType = db.EcuInstances.Where(i => i.EcuInstanceId == assignment.EcuInstanceId)
                                        .Select(i => i.EquipmentType).FirstOrDefault() ?? string.Empty;
            // An empty value skips validation because it means removing the override.
            if (wii.Length > 0)
            {
                string? error = ValidateWii(equipmentType, wii);
                if (error != null) return error;
            }
            assignment.WiiOverride = wii.Length > 0 ? wii : null; // empty clears the override
            db.SaveChanges();
            return string.Empty;
        }

        /// <summary>Validates a WII for the equipment type; null when valid (empty is valid).</summary>
        private static string? ValidateWii(string equipmentType, string wii)
        {
            if (wii.Length == 0) return null;
            // The CM- test runs before the general limit, so CM- equipment needs exactly 9
            // characters. For other types 1 to 16 characters pass, and 17 fail.
            if (equipmentType.StartsWith("CM-", StringComparison.OrdinalIgnoreCase) && wii.Length != 9)
                return "CM- ECUs use a 9-character WII (network number).";
            if (wii.Length > 16) return "The WII must be at most 16 characters.";
            return null;
        }

        /// <summary>
        /// Set the decrypt location of an IFF black-TEK location (null clears it). Returns an empty
        /// string on success, otherwise an error message.
        /// </summary>
        public string SetLocationDecryptLocation(int assignmentId, int? decryptLocation)
        {
            using var db = new KeyContext();
            var assignment = db.EcuLocationAssignments.Find(assignmentId);
            if (assignment == null) return "Location assignment not found.";
            var equipmentType = db.EcuInstances.Where(i => i.EcuInstanceId == assignment.EcuInstanceId)
                                        .Select(i => i.EquipmentType).FirstOrDefault() ?? string.Empty;
            // A non-null value is first checked against the location kind and then against the
            // equipment's range. Null skips both checks and clears the stored value.
            if (decryptLocation.HasValue && !EcuCatalog.IsIffBlackLocation(assignment.Location))
                return $"Only the IFF black-TEK locations (M4BT/M5BT) carry a decrypt location - '{assignment.Location}' does not.";
            if (decryptLocation.HasValue)
            {
                var range = EcuCatalog.IffDecryptLocationRange(equipmentType);
                if (!range.HasValue)
                    return $"'{equipmentType}' is not an IFF ECU - it has no decrypt locations.";
                // Both bounds are inclusive, so for a range (a, b) the values a and b themselves
                // are accepted.
                if (decryptLocation < range.Value.Item1 || decryptLocation > range.Value.Item2)
                    return $"Decrypt location {decryptLocation} is out of range for {equipmentType} " +
                           $"(valid: {range.Value.Item1}-{range.Value.Item2}).";
            }
            assignment.DecryptLocation = decryptLocation;
            db.SaveChanges();
            return string.Empty;
        }

        /// <summary>
        /// The IFF KEK slots of an instance: every keyed KEK location (types 5-7) with the validity
        /// windows of its assigned segments. Empty for non-IFF equipment.
        /// </summary>
        public List<IffKekSlot> GetIffKekSlots(int instanceId)
        {
            using var db = new KeyContext();
            string equipmentType = db.EcuInstances.Where(i => i.EcuInstanceId == instanceId)
                                       .Select(i => i.EquipmentType).FirstOrDefault() ?? string.Empty;
            var slots = new List<IffKekSlot>();
            // Equipment with no decrypt range, including an unknown instance whose type is empty,
            // gives an empty list.
            var range = EcuCatalog.IffDecryptLocationRange(equipmentType);
            if (!range.HasValue) return slots;

            var assignments = db.EcuLocationAssignments
                .Where(a => a.EcuInstanceId == instanceId)
                .OrderBy(a => a.SortOrder)
                .ToList();
            foreach (var assignment in assignments)
            {
                byte locationType = EcuCatalog.IffKeyLocationType(assignment.Location);
                // Only locations of type 5 to 7 that hold a key count; the slot number is the type
                // minus 4, so 5 gives slot 1 and 7 gives slot 3.
                if (locationType < 5 || locationType > 7 || string.IsNullOrEmpty(assignment.KeyJson)) continue;

                var windows = new List<IffKekWindow>();
                // GetAssignedSegments opens its own context for each location; its segments arrive
                // with Edition loaded, which the lines below depend on.
                foreach (var segment in GetAssignedSegments(assignment.AssignmentId))
                {
                    // One query per segment fetches the short title name; if none is found, the
                    // label shows an empty name.
                    string shortTitle = db.ShortTitles
                        .Where(s => s.ShortTitleId == segment.Edition!.ShortTitleId)
                        .Select(s => s.NationalShortTitle)
                        .FirstOrDefault();
                    string label = $"{shortTitle} {segment.Edition!.EditionName} seg {segment.Number}";
                    // Each date prefers the segment's own value and falls back to the edition's
                    // effective or supersession date.
                    DateTime? effective = FDUExportService.ParseSegmentDate(segment.SegmentEffectiveDate)
                                          ?? FDUExportService.ParseSegmentDate(segment.Edition.EffectiveDate);
                    DateTime? expiration = FDUExportService.ParseSegmentDate(segment.SegmentExpirationDate)
                                           ?? FDUExportService.ParseSegmentDate(segment.Edition.SupersessionDate);
                    // If there is still no expiration, it is derived from the crypto period. An
                    // effective date with duration "3" and units 3 gives an expiration 36 months
                    // later; unknown units leave it null.
                    if (!expiration.HasValue && effective.HasValue)
                    {
                        int months = CryptoPeriodSpanMonths(segment.Edition);
                        if (months > 0) expiration = effective.Value.AddMonths(months);
                    }
                    windows.Add(new IffKekWindow(effective, expiration, label));
                }
                // A keyed KEK location whose selection resolves to no segments is left out of the
                // result.
                if (windows.Count > 0)
                    slots.Add(new IffKekSlot(locationType - 4, assignment.Location, windows));
            }
            return slots;
        }

        /// <summary>The edition's crypto period in months (units 2 = months, 3 = years); 0 if unknown.</summary>
        private static int CryptoPeriodSpanMonths(ReceivedKeyProcessorApp.Domain.Models.Edition edition)
        {
            // A non-numeric, zero or negative duration gives 0. For example, "6" with units 2
            // gives 6, "6" with units 3 gives 72, and any other units give 0.
            if (!int.TryParse(edition.CryptoDuration, out int duration) || duration <= 0) return 0;
            return edition.CryptoUnits switch
            {
                2 => duration,
                3 => duration * 12,
                _ => 0
            };
        }

        /// <summary>Saved configurations, optionally for one equipment type, ordered by name.</summary>
        public List<EcuConfiguration> GetConfigurations(string? equipmentType = null)
        {
            using var db = new KeyContext();
            var query = db.EcuConfigurations.AsQueryable();
            // A null or empty type returns configurations for every equipment type.
            if (!string.IsNullOrEmpty(equipmentType))
                query = query.Where(c => c.EquipmentType == equipmentType);
            return query.OrderBy(c => c.Name).ToList();
        }

        /// <summary>Save the instance's inventory as a named configuration (overwrites one of the same name).</summary>
        public EcuConfiguration SaveConfigurationAs(int instanceId, string name)
        {
            name = (name ?? string.Empty).Trim();
            if (name.Length == 0) throw new InvalidOperationException("The configuration name must not be empty.");

            using var db = new KeyContext();
            var instance = db.EcuInstances.Find(instanceId)
                           ?? throw new InvalidOperationException("ECU instance not found.");
            var assignments = db.EcuLocationAssignments
                .Where(a => a.EcuInstanceId == instanceId)
                .OrderBy(a => a.SortOrder)
                .ToList();

            var entries = new List<EcuConfigurationEntry>();
            foreach (var assignment in assignments)
            {
                // The template name is saved alongside its id so that ApplyConfiguration can find
                // the template by name if the id no longer exists.
                string templateName = !assignment.TemplateId.HasValue
                    ? string.Empty
                    : db.MIDSJTRSTagTemplates.Where(t => t.TemplateId == assignment.TemplateId)
                          .Select(t => t.TemplateName).FirstOrDefault() ?? string.Empty;
                // The snapshot holds only per-location data; the instance-level WiiValue is not
                // part of it.
                entries.Add(new EcuConfigurationEntry
                {
                    Location = assignment.Location,
                    LocationNumber = assignment.LocationNumber,
                    KeyType = assignment.KeyType,
                    TemplateId = assignment.TemplateId,
                    TemplateName = templateName,
                    KeyJson = assignment.KeyJson,
                    KekJson = assignment.KekJson,
                    WiiOverride = assignment.WiiOverride,
                    DecryptLocation = assignment.DecryptLocation
                });
            }

            // The overwrite is keyed on name plus equipment type, so the same name under another
            // type becomes a separate configuration; an overwritten one keeps its CreatedAt.
            var existing = db.EcuConfigurations
                .FirstOrDefault(c => c.Name == name && c.EquipmentType == instance.EquipmentType);
            if (existing != null)
            {
                existing.ConfigJson = JsonSerializer.Serialize(entries, JsonOptions);
                existing.UpdatedAt = DateTime.UtcNow;
                db.SaveChanges();
                return existing;
            }

            var config = new EcuConfiguration
            {
                Name = name,
                EquipmentType = instance.EquipmentType,
                ConfigJson = JsonSerializer.Serialize(entries, JsonOptions),
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            db.EcuConfigurations.Add(config);
            db.SaveChanges();
            return config;
        }

        /// <summary>Apply a saved configuration to an instance's matching locations.</summary>
        public void ApplyConfiguration(int instanceId, int configurationId)
        {
            using var db = new KeyContext();
            var config = db.EcuConfigurations.Find(configurationId)
                         ?? throw new InvalidOperationException("Configuration not found.");
            // JSON that deserializes to null becomes an empty list, so nothing is changed. The
            // configuration's equipment type is not compared with the instance's.
            var entries = JsonSerializer.Deserialize<List<EcuConfigurationEntry>>(config.ConfigJson, JsonOptions)
                          ?? new List<EcuConfigurationEntry>();
            // Rows are keyed by location ignoring case; two rows with the same location make
            // ToDictionary throw.
            var byLocation = db.EcuLocationAssignments
                .Where(a => a.EcuInstanceId == instanceId)
                .ToDictionary(a => a.Location, StringComparer.OrdinalIgnoreCase);

            foreach (var entry in entries)
            {
                // Entries for locations this instance lacks are skipped, and instance locations
                // with no entry keep their current values.
                if (!byLocation.TryGetValue(entry.Location, out var assignment)) continue;
                // A stored TemplateId wins while that template still exists; otherwise the
                // template is looked up by its stored name.
                assignment.TemplateId = entry.TemplateId.HasValue
                                        && db.MIDSJTRSTagTemplates.Any(t => t.TemplateId == entry.TemplateId)
                    ? entry.TemplateId
                    : GetTemplateId(db, entry.TemplateName);
                // The WII override and decrypt location are copied as saved, without ValidateWii
                // or the decrypt range check.
                assignment.WiiOverride = entry.WiiOverride;
                assignment.DecryptLocation = entry.DecryptLocation;
                // Keys and KEKs are re-resolved so that they point at the current short title,
                // edition and segment rows even if the saved ids have gone.
                assignment.KeyJson = ResolveKeyJson(db, entry);
                assignment.KekJson = ResolveSelectionJson(db, entry.KekJson);
            }
            db.SaveChanges();
        }

        /// <summary>Reset every location of an instance to its catalog default template.</summary>
        public void ResetToDefault(int instanceId)
        {
            using var db = new KeyContext();
            var instance = db.EcuInstances.Find(instanceId)
                           ?? throw new InvalidOperationException("ECU instance not found.");
            foreach (var assignment in db.EcuLocationAssignments.Where(a => a.EcuInstanceId == instanceId).ToList())
            {
                // Every row's template is overwritten, manual choices included, and a location
                // with no default gets null; keys, KEKs and WII values are left alone.
                string? templateName = EcuCatalog.GetDefaultTemplateName(instance.EquipmentType, assignment.Location);
                assignment.TemplateId = GetTemplateId(db, templateName);
            }
            db.SaveChanges();
        }

        private static string? DefaultTemplateNameOf(string equipmentType, string location) =>
            EcuCatalog.GetDefaultTemplateName(equipmentType, location);

        /// <summary>
        /// A null or empty name gives null, as does an unknown name. If several templates share a
        /// name, the query returns the id of whichever matching row comes first.
        /// </summary>
        private static int? GetTemplateId(KeyContext db, string? templateName)
        {
            if (string.IsNullOrEmpty(templateName)) return null;
            return db.MIDSJTRSTagTemplates
                .Where(t => t.TemplateName == templateName)
                .Select(t => (int?)t.TemplateId)
                .FirstOrDefault();
        }

        /// <summary>A KEK association must be exactly one segment of one edition; null when valid.</summary>
        private static string? ValidateKekSelection(EcuKeySelection kekSelection)
        {
            // The checks run in order. For example, a selection of two editions fails with
            // "exactly one edition", and one edition with AllSegments set fails with "one
            // segment".
            if (kekSelection.IsEmpty) return null;
            if (kekSelection.AllEditions)
                return "Only one KEK can be associated - select one edition (not 'All editions').";
            if (kekSelection.EditionIds.Count != 1)
                return "Only one KEK can be associated - select exactly one edition.";
            if (kekSelection.AllSegments)
                return "Only one KEK can be associated - select one segment of the edition.";
            if (kekSelection.SegmentIds.Count != 1)
                return "Only one KEK can be associated - select exactly one segment.";
            return null;
        }

        /// <summary>Fill in a selection's missing short title id, short title and edition names.</summary>
        private static void HealSelection(KeyContext db, EcuKeySelection selection)
        {
            // The short title id is looked up only when it is 0. The sources are tried in order:
            // first segment, then the single or first edition, then the short title name. If none
            // resolves, the method returns without filling the names.
            if (selection.ShortTitleId == 0)
            {
                int segId = selection.SegmentIds.FirstOrDefault();
                int edId = selection.SingleEditionId ?? selection.EditionIds.FirstOrDefault();
                int? shortTitleId = null;
                if (segId != 0)
                    shortTitleId = db.Segments.Where(s => s.SegmentId == segId)
                        .Select(s => (int?)s.Edition!.ShortTitleId).FirstOrDefault();
                if (!shortTitleId.HasValue && edId != 0)
                    shortTitleId = db.Editions.Where(e => e.EditionId == edId)
                        .Select(e => (int?)e.ShortTitleId).FirstOrDefault();
                if (!shortTitleId.HasValue && !string.IsNullOrEmpty(selection.ShortTitle))
                    shortTitleId = db.ShortTitles.Where(s => s.NationalShortTitle == selection.ShortTitle)
                        .Select(s => (int?)s.ShortTitleId).FirstOrDefault();
                if (!shortTitleId.HasValue) return;
                selection.ShortTitleId = shortTitleId.Value;
            }
            // A short title id with no matching row leaves the name as an empty string.
            if (string.IsNullOrEmpty(selection.ShortTitle))
                selection.ShortTitle = db.ShortTitles.Where(s => s.ShortTitleId == selection.ShortTitleId)
                    .Select(s => s.NationalShortTitle).FirstOrDefault() ?? string.Empty;
            // Edition names are sorted by name, so their order can differ from the order of
            // EditionIds.
            if (selection.EditionIds.Count > 0 && selection.EditionNames.Count == 0)
                selection.EditionNames = db.Editions.Where(e => selection.EditionIds.Contains(e.EditionId))
                    .OrderBy(e => e.EditionName).Select(e => e.EditionName).ToList();
        }

        /// <summary>
        /// Re-resolve a stored selection against the current database: ids that still exist are kept,
        /// otherwise the selection is rebuilt from its short title, edition names and segment numbers.
        /// </summary>
        private static string? ResolveSelectionJson(KeyContext db, string? json)
        {
            // A missing or empty stored selection resolves to null, which clears the field on the
            // row.
            if (string.IsNullOrEmpty(json)) return null;
            var selection = EcuKeySelection.FromJson(json);
            if (selection.IsEmpty) return null;

            // While the short title still exists, the stored JSON is returned unchanged if every
            // id it depends on still exists. For example, three stored segment ids of which only
            // two remain are rewritten with those two.
            if (db.ShortTitles.Any(s => s.ShortTitleId == selection.ShortTitleId))
            {
                var editionIds = db.Editions.Where(e => selection.EditionIds.Contains(e.EditionId))
                    .Select(e => e.EditionId).ToList();
                var segmentIds = db.Segments.Where(s => selection.SegmentIds.Contains(s.SegmentId))
                    .Select(s => s.SegmentId).ToList();
                if (selection.AllEditions
                    || (selection.AllSegments && editionIds.Count == selection.EditionIds.Count)
                    || (!selection.AllSegments && segmentIds.Count == selection.SegmentIds.Count))
                    return json;
                selection.EditionIds = editionIds;
                selection.SegmentIds = segmentIds;
                // SingleEditionId is recomputed so that it never names an edition that has been
                // dropped.
                selection.SingleEditionId = selection.EditionIds.Count == 1 ? selection.EditionIds[0] : null;
                return selection.ToJson();
            }

            // If the short title id is gone, the selection is rebuilt by national short title
            // name; an unknown name resolves to null.
            int? stId = db.ShortTitles.Where(s => s.NationalShortTitle == selection.ShortTitle)
                .Select(s => (int?)s.ShortTitleId).FirstOrDefault();
            if (!stId.HasValue) return null;
            selection.ShortTitleId = stId.Value;
            selection.EditionIds = db.Editions
                .Where(e => e.ShortTitleId == stId && selection.EditionNames.Contains(e.EditionName))
                .Select(e => e.EditionId).ToList();
            // If no edition name matches, the selection widens to the whole short title rather
            // than becoming empty.
            if (selection.EditionIds.Count == 0)
            {
                selection.AllEditions = true;
                return selection.ToJson();
            }
            // Segments are matched by number within the matched editions. If none match,
            // SegmentIds is empty, and GetAssignedSegments then lists the whole editions.
            selection.SegmentIds = db.Segments
                .Where(s => selection.EditionIds.Contains(s.EditionId) && selection.SegmentNumbers.Contains(s.Number))
                .Select(s => s.SegmentId).ToList();
            selection.SingleEditionId = selection.EditionIds.Count == 1 ? selection.EditionIds[0] : null;
            return selection.ToJson();
        }

        /// <summary>
        /// Re-resolve a configuration entry's key: the stored selection if its ids still exist,
        /// otherwise rebuilt from the entry's short title, edition and segment number.
        /// </summary>
        private static string? ResolveKeyJson(KeyContext db, EcuConfigurationEntry entry)
        {
            var selection = EcuKeySelection.FromJson(entry.KeyJson);
            if (!selection.IsEmpty && db.ShortTitles.Any(s => s.ShortTitleId == selection.ShortTitleId))
            {
                var editionIds = db.Editions.Where(e => selection.EditionIds.Contains(e.EditionId))
                    .Select(e => e.EditionId).ToList();
                var segmentIds = db.Segments.Where(s => selection.SegmentIds.Contains(s.SegmentId))
                    .Select(s => s.SegmentId).ToList();
                if (selection.AllEditions
                    || (selection.AllSegments && editionIds.Count == selection.EditionIds.Count)
                    || (!selection.AllSegments && segmentIds.Count == selection.SegmentIds.Count))
                    return entry.KeyJson;
                // Unlike ResolveSelectionJson, this path leaves SingleEditionId at its stored
                // value when ids are trimmed.
                selection.EditionIds = editionIds;
                selection.SegmentIds = segmentIds;
                return selection.ToJson();
            }

            // Without a short title name on the entry, the stored selection is rebuilt from its own
            // short title, edition names and segment numbers.
            if (string.IsNullOrEmpty(entry.ShortTitle)) return ResolveSelectionJson(db, entry.KeyJson);
            // The entry's own short title, edition name and segment number are used here in place
            // of the stored ids; an unknown short title name gives null.
            int? stId = db.ShortTitles.Where(s => s.NationalShortTitle == entry.ShortTitle)
                .Select(s => (int?)s.ShortTitleId).FirstOrDefault();
            if (!stId.HasValue) return null;

            var rebuilt = new EcuKeySelection { ShortTitleId = stId.Value, ShortTitle = entry.ShortTitle };
            // An entry with no edition name, or one whose edition no longer exists under this
            // short title, selects the whole short title.
            if (string.IsNullOrEmpty(entry.Edition))
            {
                rebuilt.AllEditions = true;
                return rebuilt.ToJson();
            }
            var edIds = db.Editions.Where(e => e.EditionName == entry.Edition && e.ShortTitleId == stId)
                .Select(e => e.EditionId).ToList();
            if (edIds.Count == 0)
            {
                rebuilt.AllEditions = true;
                return rebuilt.ToJson();
            }
            rebuilt.EditionIds = edIds;
            rebuilt.EditionNames.Add(entry.Edition);
            // An entry with no segment number selects the whole edition.
            rebuilt.AllSegments = !entry.SegmentNumber.HasValue;
            if (entry.SegmentNumber.HasValue)
            {
                var segIds = db.Segments.Where(s => edIds.Contains(s.EditionId) && s.Number == entry.SegmentNumber)
                    .Select(s => s.SegmentId).ToList();
                rebuilt.SegmentIds = segIds;
                rebuilt.SingleEditionId = edIds.FirstOrDefault();
                // If the segment number is not found in the edition, the selection falls back to
                // all of the edition's segments.
                if (segIds.Count == 0) rebuilt.AllSegments = true;
            }
            return rebuilt.ToJson();
        }

        private static List<EcuLocationKeyState> GetLocationState(KeyContext db, int instanceId)
        {
            // No ordering is applied, so states come back in query order, not catalog order.
            var assignments = db.EcuLocationAssignments.Where(a => a.EcuInstanceId == instanceId).ToList();
            var states = new List<EcuLocationKeyState>();
            foreach (var assignment in assignments)
            {
                var selection = EcuKeySelection.FromJson(assignment.KeyJson);
                FillSelectionNames(db, selection);
                var kekSelection = EcuKeySelection.FromJson(assignment.KekJson);
                // An empty KEK selection is reported as a null KekSelection rather than an empty
                // one.
                if (!kekSelection.IsEmpty) FillSelectionNames(db, kekSelection);
                states.Add(new EcuLocationKeyState(assignment, selection)
                {
                    KekSelection = kekSelection.IsEmpty ? null : kekSelection
                });
            }
            return states;
        }

        private static void FillSelectionNames(KeyContext db, EcuKeySelection selection)
        {
            // Names are filled only when the short title name is missing. Unlike HealSelection,
            // this never looks up ids, and it keeps the current name if the lookup finds nothing.
            if (selection.IsEmpty || !string.IsNullOrEmpty(selection.ShortTitle)) return;
            selection.ShortTitle = db.ShortTitles.Where(s => s.ShortTitleId == selection.ShortTitleId)
                .Select(s => s.NationalShortTitle).FirstOrDefault() ?? selection.ShortTitle;
            if (selection.EditionIds.Count > 0 && selection.EditionNames.Count == 0)
                selection.EditionNames = db.Editions.Where(e => selection.EditionIds.Contains(e.EditionId))
                    .OrderBy(e => e.EditionName).Select(e => e.EditionName).ToList();
        }

        /// <summary>
        /// The spec takes the stored row's number and key type but the catalog's description, tag
        /// type, default template and restriction. A location not in the catalog gets "None" and
        /// Unrestricted.
        /// </summary>
        private static EcuLocationSpec ToLocationSpec(EcuLocationAssignment assignment, string equipmentType)
        {
            var spec = EcuCatalog.GetLocations(equipmentType)?
                .FirstOrDefault(l => string.Equals(l.Location, assignment.Location, StringComparison.OrdinalIgnoreCase));
            return new EcuLocationSpec(assignment.Location, assignment.LocationNumber, assignment.KeyType,
                spec?.Description ?? string.Empty, spec?.TagType ?? "None", spec?.DefaultTemplateName,
                spec?.Restriction ?? EcuRestriction.Unrestricted);
        }
    }
}
