namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// The ecu_locations table that <see cref="EcuCatalog"/> reads, one row per equipment location:
/// [0] equipment, [1] location, [2] number, [3] key_type_id, [4] description, [5] key_tag_type
/// (1 = TR tag, 2 = MIDS JTRS tag, 0 = external/wireless). The Fill Tool's own table is not
/// shipped; this one holds the locations the code names: one per MIDS JTRS template location,
/// a TEK and an ECU KEK location per TR equipment, and the AN/PRC-161 locations. IFF equipment
/// is built in code only (there is no IFF tag-type code), so it has no rows here.
/// </summary>
public static class EcuLocationData
{
    public static IReadOnlyList<string[]> Rows { get; } = BuildRows();

    private static List<string[]> BuildRows()
    {
        var rows = new List<string[]>();
        // Locations are numbered 1, 2, ... per equipment in the order they are added.
        void Add(string equipment, string location, int keyTypeId, int tagType) =>
            rows.Add([equipment, location, (rows.Count(r => r[0] == equipment) + 1).ToString(),
                      keyTypeId.ToString(), string.Empty, tagType.ToString()]);

        // A template location may name several locations ("KS0/WBKY"); each is a row of its own.
        foreach (var spec in MidsJtrsTemplateCatalog.BuildSpecs())
            foreach (var location in spec.Location.Split('/'))
                Add(spec.Equipment, location, KeyTypeId(spec.KeyFunction), 2);
        foreach (var spec in TrTagTemplateCatalog.BuildSpecs())
            Add(spec.Equipment, spec.KeyFunctionName, KeyTypeId(spec.KeyFunction), 1);

        // AN/PRC-161 (EcuCatalog builds its locations in code): R-locations carry TEK or KEK (-3).
        Add("AN/PRC-161", "MKEK", 2, 2);
        Add("AN/PRC-161", "EFEK", 6, 2);
        for (var n = 1; n <= 127; n++)
            Add("AN/PRC-161", $"R{n:000}", -3, 2);
        Add("AN/PRC-161", "GPS", 6, 0);
        return rows;
    }

    /// <summary>
    /// Key function byte → key_type_id (see EcuCatalog.KeyTypeLabel): TEK 6, TSK 7, AEK 22, and the
    /// key-encrypting functions (KEK, QKEK, ECU KEK, KS0, KS1) 2; any other function 0.
    /// </summary>
    private static int KeyTypeId(byte keyFunction) => keyFunction switch
    {
        0x0C => 6,
        0x0F => 7,
        0x17 => 22,
        0x05 or 0x0A or 0x11 or 0x20 or 0x23 => 2,
        _ => 0,
    };
}
