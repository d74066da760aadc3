using ReceivedKeyProcessorApp.Domain.Entities;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Known ECU equipment types and their physical fill locations (from the
/// Fill Tool's ecu_locations configuration)
/// Each location carries a DefaultTemplateName for the MIDS JTRS (KYK-13
/// 21-word) file tag that GSKTT matches when uploading the key.
/// </summary>
public static class EcuCatalog
{
    private static IReadOnlyList<string> BuildEquipmentTypes() =>
    [
        "AN/PRC-161",
        "ARC-210M",
        "AN/PRC-162",
        "MIDS JTRS",
        "L16 SYS",
        "LINK16-CM",
        "IFDL",
        "TTNT",
        "KGV-8 (MIDS)",
        "KGV-8B (MIDS)",
        "KOR-9 SDB2",
        "CM-SDB2",
        "CM-MALDN",
        "CM-JSM",
        "CM-SPEAR3",
        "CM-LRASM",
        "CM-JSOW",
        "CM-HARPOON-II",
        "CM-LRASM-C3",
        "CM-JASSM-D",
        "CM-PASM",
        "KIV-77",
        "KIV-78",
        "KIV-79",
        "APX-123/UPX-41",
        "APX-124",
    ];

    /// <summary>
    /// ECUs whose harvest tag is the NSA TR (Transmission Security) tag rather than
    /// a MIDS JTRS (KYK-13 21-word) file tag.
    /// </summary>
    public static readonly HashSet<string> TrTagEquipment = new(StringComparer.OrdinalIgnoreCase)
    {
        "ARC-210M",
        "AN/PRC-162",
        "KOV-74A",
    };

    /// <summary>ECUs that use the IFF KYK-13 tag.</summary>
    private static readonly HashSet<string> IffEquipment = new(StringComparer.OrdinalIgnoreCase)
    {
        "KIV-77",
        "KIV-78",
        "KIV-79",
        "APX-123/UPX-41",
        "APX-124",
    };

    /// <summary>
    /// True when <paramref name="equipmentType"/> uses the IFF KYK-13 tag rather than
    /// the MIDS JTRS tag.
    /// </summary>
    public static bool IsIffEquipment(string equipmentType) => IffEquipment.Contains(equipmentType);

    // ── IFF key-location → key-location type ──

    /// <summary>
    /// Maps an IFF location name to its key-location type for the IFF KYK-13 tag
    /// formulation: M4RT=1, M5RT=2, M4BT=3, M5BT=4, KEK1=5, KEK2=6, KEK3=7, AEK=8.
    /// Unknown locations map to 0.
    /// </summary>
    public static byte IffKeyLocationType(string location) =>
        location.ToUpperInvariant() switch
        {
            "M4RT" => 1,
            "M5RT" => 2,
            "M4BT" => 3,
            "M5BT" => 4,
            "KEK1" or "KEK" => 5,   // "KEK" alias used by KIV-79 location
            "KEK2" => 6,
            "KEK3" => 7,
            "AEK" or "JA" => 8,     // "JA" alias used by KIV-79 location
            _ => 0,
        };

    /// <summary>
    /// True for black TEK locations (M4BT, M5BT).
    /// </summary>
    public static bool IsIffBlackLocation(string location) =>
        location.Equals("M4BT", StringComparison.OrdinalIgnoreCase) ||
        location.Equals("M5BT", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True for KEK locations (KEK1, KEK2, KEK3) that hold a meta-key rather
    /// than a working TEK.
    /// </summary>
    public static bool IsIffKekLocation(string location) =>
        IffKeyLocationType(location) is >= 5 and <= 7;

    /// <summary>
    /// Returns the valid Decrypt-panel location index range [first, last]
    /// (0-based, inclusive) for the given IFF equipment (KIV-77/78: 1–3;
    /// APX-123/UPX-41/APX-124: 0–1; KIV-79: 0 only; other equipment: null).
    /// </summary>
    public static (int First, int Last)? IffDecryptLocationRange(string equipmentType)
    {
        // The range is 0-based over the Decrypt-panel location list. For KIV-77/78, index 0 is
        // skipped, so indexes 1–3 are used.
        if (equipmentType.Equals("KIV-77", StringComparison.OrdinalIgnoreCase))
            return (1, 3);
        if (equipmentType.Equals("KIV-78", StringComparison.OrdinalIgnoreCase))
            return (1, 3);
        if (equipmentType.Equals("APX-123/UPX-41", StringComparison.OrdinalIgnoreCase))
            return (0, 1);
        if (equipmentType.Equals("APX-124", StringComparison.OrdinalIgnoreCase))
            return (0, 1);
        // KIV-79 takes no location parameter, so only index 0 is valid.
        if (equipmentType.Equals("KIV-79", StringComparison.OrdinalIgnoreCase))
            return (0, 0);  // no location parameter — move 0 only
        return null;
    }

    public static readonly string[] EquipmentCategories =
    [
        "All", "IFF", "MIDS JTRS", "TR",
    ];

    /// <summary>
    /// Returns equipment types that belong to <paramref name="category"/>.
    /// "All" returns the full list; category names are matched case-insensitively.
    /// </summary>
    public static IEnumerable<string> EquipmentTypesOfCategory(string category)
    {
        if (category.Equals("IFF", StringComparison.OrdinalIgnoreCase))
            return EquipmentTypes.Where(IsIffEquipment);
        if (category.Equals("TR", StringComparison.OrdinalIgnoreCase))
            return EquipmentTypes.Where(TrTagEquipment.Contains);
        // MIDS JTRS is the remainder: everything that is neither IFF nor TR. A new equipment type
        // lands here unless it is added to one of those sets.
        if (category.Equals("MIDS JTRS", StringComparison.OrdinalIgnoreCase))
            return EquipmentTypes.Where(t => !IsIffEquipment(t) && !TrTagEquipment.Contains(t));
        // "All" and any unrecognised category both return the full list.
        return EquipmentTypes;
    }

    /// <summary>
    /// Initialised from BuildEquipmentTypes when the class is first used. The order of the list is
    /// the display and category order.
    /// </summary>
    public static IReadOnlyList<string> EquipmentTypes { get; } = BuildEquipmentTypes();

    public static IReadOnlyList<EcuLocationSpec>? GetLocations(string equipmentType)
    {
        // AN/PRC-161 and IFF equipment are built in code and never read from EcuLocationData. Rows
        // for them in that table are ignored here, although HarvestTagType still reads the table.
        if (string.Equals(equipmentType, "AN/PRC-161", StringComparison.OrdinalIgnoreCase))
            return GetAnPrc161Locations();

        if (IsIffEquipment(equipmentType))
            return GetIffLocations(equipmentType);

        // Rows are positional: [0] equipment, [1] location name, [2] number, [3] key_type_id, [4]
        // description, [5] key_tag_type. int.Parse throws on a malformed numeric field rather than
        // skipping the row.
        var rows = EcuLocationData.Rows
            .Where(r => string.Equals(r[0], equipmentType, StringComparison.OrdinalIgnoreCase))
            .Select(r => (name: r[1], number: int.Parse(r[2]), keyTypeId: int.Parse(r[3]), description: r[4], tagType: int.Parse(r[5])))
            .OrderBy(x => x.number)
            .ToList();

        // Equipment with no rows returns null, not an empty list. Callers such as
        // BuildDefaultAssignments rely on this to tell an unknown type apart from one with no
        // locations.
        if (rows.Count == 0)
            return null;

        var list = new List<EcuLocationSpec>();
        foreach (var row in rows)
        {
            string? template;
            string tagType;

            // The tag-type 0 check comes before the TR check. Wireless locations on TR equipment
            // therefore also get "None" and no template.
            if (row.tagType == 0)
            {
                // External/wireless location — no file tag; operator enters
                // frequency/timing instead of a local key slot.
                template = null;
                tagType = "None";
            }
            else if (TrTagEquipment.Contains(equipmentType))
            {
                // NSA TR tag — no per-location tag type, no cable.
                template = TrTagTemplateCatalog.DefaultTemplateName(
                    equipmentType, KeyTypeLabel(row.keyTypeId, row.description));
                tagType = "TR";
            }
            else
            {
                // MIDS_JTRS_21WORD — pick the catalog tag whose location set
                // covers this location. Locations with no covering tag get
                // no template and the "None" tag type.
                template = FindDefaultTemplate(equipmentType, row.name);
                tagType = TagTypeFor(equipmentType, template);
            }
            list.Add(new EcuLocationSpec(
                row.name,
                row.number,
                KeyTypeLabel(row.keyTypeId, row.description),
                row.description,
                tagType,
                template,
                EcuRestriction.OneSegmentOnly));
        }

        return list;
    }

    /// <summary>
    /// Returns the harvest tag-type code for <paramref name="equipmentType"/> at
    /// <paramref name="location"/>: 1 = NSA TR tag, 2 = MIDS JTRS (KYK-13
    /// 21-word) tag, 0 = external/wireless (no file tag), -1 = unknown location.
    /// </summary>
    public static int HarvestTagType(string equipmentType, string location)
    {
        // The first matching row wins. -1 means that no row exists for this equipment/location
        // pair; it is distinct from 0, which means a wireless location.
        var row = EcuLocationData.Rows.FirstOrDefault(r =>
            string.Equals(r[0], equipmentType, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(r[1], location, StringComparison.OrdinalIgnoreCase));
        return row != null ? int.Parse(row[5]) : -1;
    }

    public static string? GetDefaultTemplateName(string equipmentType, string location)
    {
        // This rebuilds the full location list on each call, including the 130 AN/PRC-161 entries
        // and a catalog scan per row.
        var locations = GetLocations(equipmentType);
        if (locations == null)
            return null;

        return locations
            .FirstOrDefault(l => string.Equals(l.Location, location, StringComparison.OrdinalIgnoreCase))
            ?.DefaultTemplateName;
    }

    /// <summary>
    /// File-tag type produced when a key in <paramref name="location"/> is
    /// harvested: "IFF", "TR", "MIDS JTRS", or "None" for the wireless case
    /// (external location, no file tag).
    /// </summary>
    public static string TagTypeOf(string equipmentType, string location)
    {
        // The IFF check must stay ahead of the TR check; a type in both sets would report "IFF".
        // "KOV-74A" is in the TR set but not in EquipmentTypes, so category listings never show
        // it.
        if (IsIffEquipment(equipmentType))
            return "IFF";

        if (TrTagEquipment.Contains(equipmentType))
        {
            // External/wireless locations (key_tag_type 0) are "None" —
            // the operator enters frequency/timing instead.
            return HarvestTagType(equipmentType, location) == 0 ? "None" : "TR";
        }

        // "None" here covers a location with no covering template, a location declared untagged,
        // and an unknown equipment type or location, because no spec or its tag type says so.
        return GetLocations(equipmentType)?
            .FirstOrDefault(l => string.Equals(l.Location, location, StringComparison.OrdinalIgnoreCase))
            ?.TagType ?? "None";
    }

    public static string GetLocationDescription(string equipmentType, string location)
    {
        var locations = GetLocations(equipmentType);
        return locations?
            .FirstOrDefault(l => string.Equals(l.Location, location, StringComparison.OrdinalIgnoreCase))
            ?.Description ?? string.Empty;
    }

    /// <summary>
    /// KEK association is enabled only for R-series (MIDS JTRS), WKEK,
    /// WBK/WBK1/WBK2, and M4BT/M5BT — i.e. locations that
    /// can carry a working TEK encrypted under a KEK.
    /// </summary>
    public static bool CanAssociateKek(string location) =>
        location.StartsWith('R') ||
        location.Equals("WKEK", StringComparison.OrdinalIgnoreCase) ||
        location.StartsWith("WBK", StringComparison.OrdinalIgnoreCase) ||
        location.Equals("M4BT", StringComparison.OrdinalIgnoreCase) ||
        location.Equals("M5BT", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Key-function grouping: 5 (KEK), 10 (CKK), 17 (IKEK) and 35
    /// (WKEK) are "KEK"; everything else ("TEK") is a working key.
    /// </summary>
    public static string KeyTypeOf(byte keyFunction) => keyFunction switch
    {
        5 or 10 or 17 or 35 => "KEK",
        _ => "TEK",
    };

    /// <summary>
    /// key_type_id → key-type label (1=FFK, 2=KEK, 3=KPK, 6=TEK, 7=TSK,
    /// 22=AEK, 23/24=FFK, -3=TEK/KEK). Other ids fall back to KEK when the
    /// description mentions "KEK", otherwise TEK.
    /// </summary>
    public static string KeyTypeLabel(int keyTypeId, string description = "") => keyTypeId switch
    {
        1 => "FFK",
        2 => "KEK",
        3 => "KPK",
        6 => "TEK",
        7 => "TSK",
        22 => "AEK",
        23 or 24 => "FFK",
        -3 => "TEK/KEK", // AN/PRC-161 can carry either
        _ => description.Contains("KEK", StringComparison.OrdinalIgnoreCase) ? "KEK" : "TEK",
    };

    /// <summary>
    /// Returns the name of the ECU-location template covering
    /// <paramref name="location"/> for <paramref name="equipmentType"/> —
    /// the tag the assignment defaults to. When several tags cover the same
    /// location, the first one in catalog order wins.
    /// </summary>
    private static string? FindDefaultTemplate(string equipmentType, string location)
    {
        // Specs are filtered per equipment and scanned in catalog order. The first spec whose
        // slash-separated location list covers the location wins, so reordering the catalog
        // changes the defaults.
        foreach (var s in MidsJtrsTemplateCatalog.BuildSpecs()
                     .Where(s => string.Equals(s.Equipment, equipmentType,
                                StringComparison.OrdinalIgnoreCase))
                     .ToList())
        {
            // A spec's Location may list several names or patterns joined by '/'. Each one is
            // tried as an exact match before it is tried as a pattern.
            foreach (var loc in s.Location.Split('/'))
            {
                if (string.Equals(loc, location, StringComparison.OrdinalIgnoreCase) ||
                    MatchesPattern(loc, location))
                    return MidsJtrsTemplateCatalog.TemplateName(s);
            }
        }

        return null;
    }

    /// <summary>
    /// Catalog location patterns: 'x' trailing wildcard ("R0xx") or a numeric
    /// range written as prefix-low-high.
    /// </summary>
    private static bool MatchesPattern(string pattern, string location)
    {
        // Trailing-'x' wildcard: the pattern and location must have equal length, and only the
        // part before the x run is compared. For example, "R0xx" has prefix "R0", so it matches
        // "R012" but not "R12" or "R0123".
        if (pattern.EndsWith('x'))
        {
            if (pattern.Length != location.Length)
                return false;
            int prefix = pattern.TrimEnd('x').Length;
            return string.Equals(
                pattern[..prefix], location[..prefix], StringComparison.OrdinalIgnoreCase);
        }

        // Range form "prefix-lo-hi". The first dash must not be at index 0, and the pattern must
        // end in '9'. Ranges whose high bound ends in any other digit are not recognised.
        var dash = pattern.IndexOf('-');
        if (dash <= 0 || !pattern.EndsWith('9'))
            return false;

        var prefix2 = pattern[..dash];
        // Splitting after the first dash must give exactly two numbers. "R-100-199" gives prefix
        // "R", lo 100 and hi 199, so "R150" matches. "R0150" also matches, because the suffix is
        // parsed as an integer.
        var range = pattern[(dash + 1)..].Split('-');
        if (range.Length != 2 ||
            !int.TryParse(range[0], out var lo) ||
            !int.TryParse(range[1], out var hi))
            return false;

        // The suffix must parse as a whole integer. A location with trailing letters after the
        // prefix fails instead of partially matching.
        return location.StartsWith(prefix2, StringComparison.OrdinalIgnoreCase) &&
               int.TryParse(location[prefix2.Length..], out var n) &&
               n >= lo && n <= hi;
    }

    private static string TagTypeFor(string equipmentType, string? template)
    {
        if (IsIffEquipment(equipmentType))
            return "IFF";

        if (template == null)
            return "None";

        return "MIDS JTRS";
    }

    private static IReadOnlyList<EcuLocationSpec> GetIffLocations(string equipmentType)
    {
        var locations = new List<EcuLocationSpec>();

        // KIV-79 uses the alias names "JA" and "KEK". IffKeyLocationType maps them to 8 and 5, the
        // same as AEK and KEK1.
        if (equipmentType.Equals("KIV-79", StringComparison.OrdinalIgnoreCase))
        {
            void AddK79(string name, int number, string keyType, string description) =>
                locations.Add(new EcuLocationSpec(
                    name, number, keyType, description,
                    TagType: "IFF",
                    DefaultTemplateName: null,
                    Restriction: EcuRestriction.OneSegmentOnly));

            AddK79("JA",   1, "AEK", "AEK (JA)");
            AddK79("KEK",  2, "KEK", "KEK");
            AddK79("M5RT", 3, "TEK", "M5RT TEK");
            AddK79("M5BT", 4, "TEK", "M5BT TEK");
            return locations;
        }

        // APX-124 has a single KEK and orders M5 ahead of M4. Its descriptions are empty, so
        // GetLocationDescription returns "" for it.
        if (equipmentType.Equals("APX-124", StringComparison.OrdinalIgnoreCase))
        {
            void AddApx(string name, int number, string keyType, string description) =>
                locations.Add(new EcuLocationSpec(
                    name, number, keyType, description,
                    TagType: "IFF",
                    DefaultTemplateName: null,
                    Restriction: EcuRestriction.OneSegmentOnly));

            AddApx("KEK",  1, "KEK", "");
            AddApx("M5RT", 2, "TEK", "");
            AddApx("M5BT", 3, "TEK", "");
            AddApx("M4RT", 4, "TEK", "");
            AddApx("M4BT", 5, "TEK", "");
            AddApx("AEK",  6, "AEK", "");
            return locations;
        }

        void Add(string name, int number, string keyType, string description) =>
            locations.Add(new EcuLocationSpec(
                name,
                number,
                keyType,
                description,
                TagType: "IFF",
                DefaultTemplateName: null,
                Restriction: EcuRestriction.OneSegmentOnly));

        Add("KEK1", 1, "KEK", "Mode 5 KEK 1");
        Add("KEK2", 2, "KEK", "Mode 5 KEK 2");
        Add("KEK3", 3, "KEK", "Mode 5 KEK 3");

        // KIV-77 puts M4 locations ahead of M5 (M4RT=4, M5RT=5, M4BT=6,
        // M5BT=7); the other equipment uses the reverse.
        var m4First = equipmentType.Equals("KIV-77", StringComparison.OrdinalIgnoreCase);
        // Numbers 4–7 stay fixed and only the names swap. A location's number therefore depends on
        // the equipment: M4RT is 4 on KIV-77 but 6 elsewhere.
        var pairs = m4First
            ? new[] { ("M4RT", 4, "Mode 4 RT"), ("M5RT", 5, "Mode 5 RT"), ("M4BT", 6, "Mode 4 Black TEK"), ("M5BT", 7, "Mode 5 Black TEK") }
            : new[] { ("M5RT", 4, "Mode 5 RT"), ("M5BT", 5, "Mode 5 Black TEK"), ("M4RT", 6, "Mode 4 RT"), ("M4BT", 7, "Mode 4 Black TEK") };

        foreach (var (name, number, description) in pairs)
            Add(name, number, "TEK", description);

        Add("AEK", 8, "AEK", "");

        return locations;
    }

    private static IReadOnlyList<EcuLocationSpec> GetAnPrc161Locations()
    {
        var locations = new List<EcuLocationSpec>
        {
            new(
                Location: "MKEK",
                Number: 1,
                KeyType: "KEK",
                Description: "",
                TagType: "MIDS JTRS",
                DefaultTemplateName: "AN/PRC-161 MKEK",
                Restriction: EcuRestriction.OneSegmentAndLocation),
            new(
                Location: "EFEK",
                Number: 2,
                KeyType: "TEK",
                Description: "",
                TagType: "MIDS JTRS",
                DefaultTemplateName: "AN/PRC-161 EFEK",
                Restriction: EcuRestriction.OneSegmentAndLocation),
        };

        // R001–R127 take numbers 3–129 (n + 2), following MKEK=1 and EFEK=2. GPS is placed at 130
        // right after them, so changing the loop bound requires moving GPS too.
        for (var n = 1; n <= 127; n++)
        {
            locations.Add(new(
                Location: $"R{n:000}",
                Number: n + 2,
                KeyType: "TEK",
                Description: "",
                TagType: "MIDS JTRS",
                DefaultTemplateName: "AN/PRC-161 BTEK",
                Restriction: EcuRestriction.Unrestricted));
        }

        // GPS has tag type "None" but still carries a BTEK template name. Callers that go by
        // template alone would treat it as tagged.
        locations.Add(new(
            Location: "GPS",
            Number: 130,
            KeyType: "TEK",
            Description: "",
            TagType: "None",
            DefaultTemplateName: "AN/PRC-161 BTEK",
            Restriction: EcuRestriction.OneLocationOnly));

        return locations;
    }

    /// <summary>
    /// Default Received Key Processor location assignments for an equipment type,
    /// seeded from the fill tool catalog so the app ships ready to use.
    /// </summary>
    public static List<EcuLocationAssignment> BuildDefaultAssignments(string equipmentType)
    {
        var assignments = new List<EcuLocationAssignment>();
        var specs = GetLocations(equipmentType);
        if (specs == null)
            return assignments;

        foreach (var spec in specs)
        {
            assignments.Add(new EcuLocationAssignment
            {
                Location = spec.Location,
                LocationNumber = spec.Number,
                KeyType = spec.KeyType,
                SortOrder = spec.Number,
            });
        }

        return assignments;
    }
}
