/*
 * Builds a fixed catalog of key tag template specs and turns each one into a stored template
 * entity. BuildSpecs writes the hand-listed specs first, then derives the rest from the
 * per-equipment location table: it looks up each location's affiliation row by UID and lets
 * BuildNewCmSpec choose the slot, waveform instance ID, crypto period and update rule.
 * CreateTemplate names each spec, gives it a short description and stores its control and
 * extension fields as JSON. SeedMissingTemplates matches the catalog against the database by
 * template name, inserts absent templates and rewrites generated descriptions, saving once at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Static catalog of the MIDS JTRS tag templates mirrored from SKL UAS.
/// Builds <see cref="MIDSJTRSTagTemplate"/> entities and adds those missing
/// from the database.
/// </summary>
public static class MidsJtrsTemplateCatalog
{
    /// <summary>
    /// SeedMissingTemplates treats a stored description that starts with this text as generated and
    /// replaces it. ShortDescription output never starts with it, so a row is rewritten at most
    /// once and stays untouched after that.
    /// </summary>
    public const string GeneratedDescriptionMarker = "Default MIDS JTRS Tag Template for";

    /// <summary>
    /// One affiliation row supplies the key function, CEA and waveform affiliation codes for
    /// derived specs. UsesWii decides whether a derived spec gets an editable waveform instance ID
    /// placeholder, and EqLocPattern appears only in the spec's source text.
    /// </summary>
    private sealed record AffiliationRow(
        int Uid,
        byte KeyFunction,
        byte WaveformAffiliation,
        byte CeaAlgorithm,
        bool UsesWii,
        string EqLocPattern);

    // Affiliation rows mirrored from SKL UAS [Mids Tag Affiliation].
    private static readonly AffiliationRow[] AffiliationRows = new[]
    {
        new AffiliationRow(1, 0x11, 0x0F, 0xE3, false, "EKLx"),
        new AffiliationRow(2, 0x11, 0x0F, 0xA2, false, "EKMx"),
        new AffiliationRow(3, 0x11, 0x04, 0xE4, false, "EKUx"),
        new AffiliationRow(4, 0x23, 0x0F, 0xA2, false, "K0Lx"),
        new AffiliationRow(5, 0x23, 0x04, 0xE3, false, "K0UD"),
        new AffiliationRow(6, 0x23, 0x04, 0xE4, false, "K0UR"),
        new AffiliationRow(7, 0x23, 0x0F, 0xA2, false, "KS0"),
        new AffiliationRow(8, 0x20, 0x00, 0xFF, false, "KS01"),
        new AffiliationRow(9, 0x23, 0x25, 0xE4, false, "KS0L"),
        new AffiliationRow(10, 0x23, 0x25, 0x3B, false, "KS0L"),
        new AffiliationRow(11, 0x11, 0x0F, 0xE4, false, "KS0R"),
        new AffiliationRow(12, 0x23, 0x26, 0x3B, false, "KS0S"),
        new AffiliationRow(13, 0x23, 0x19, 0xE4, false, "KS0X"),
        new AffiliationRow(14, 0x23, 0x25, 0xE4, false, "KS0Y"),
        new AffiliationRow(15, 0x0C, 0x26, 0x3C, false, "LTEK"),
        new AffiliationRow(16, 0x0F, 0x26, 0x3C, false, "LTSK"),
        new AffiliationRow(17, 0x0C, 0x0F, 0xA2, true, "Rxxx"),
        new AffiliationRow(18, 0x0C, 0x26, 0x3C, false, "STEK"),
        new AffiliationRow(19, 0x0F, 0x26, 0x3A, false, "STSK"),
        new AffiliationRow(22, 0x0C, 0x04, 0xE1, true, "UTAx"),
        new AffiliationRow(23, 0x0C, 0x04, 0xE4, true, "UTBx"),
        new AffiliationRow(24, 0x0C, 0x04, 0x36, true, "UTLx"),
        new AffiliationRow(25, 0x11, 0x0F, 0xA2, false, "WBK"),
        new AffiliationRow(26, 0x11, 0x25, 0x3B, false, "WBKL"),
        new AffiliationRow(27, 0x11, 0x26, 0x3B, false, "WBKS"),
        new AffiliationRow(28, 0x11, 0x19, 0xE4, false, "WBKX"),
        new AffiliationRow(30, 0x11, 0x0F, 0xA2, false, "WKEK"),
        new AffiliationRow(32, 0x0C, 0x19, 0x3A, false, "XTEK"),
        new AffiliationRow(33, 0x0F, 0x19, 0x3C, false, "XTSK"),
        new AffiliationRow(34, 0x0F, 0x24, 0x3A, false, "YTEK"),
        new AffiliationRow(35, 0x0C, 0x24, 0x3C, false, "YTSK"),
    };

    /// <summary>
    /// Linear search by UID. First throws InvalidOperationException when no row has the UID, so
    /// every AffiliationUid in NewCmEquipment must exist in AffiliationRows. If two rows shared a
    /// UID, the earlier one would win.
    /// </summary>
    private static AffiliationRow Affiliation(int uid) =>
        AffiliationRows.First(a => a.Uid == uid);

    /// <summary>
    /// Label becomes the template location and drives slot and crypto period choices. It need not
    /// equal the affiliation's pattern: UID 18 has pattern "STEK" but is used for the labels "STKU"
    /// and "STKD". SklKeyType selects the slot rule in BuildNewCmSpec.
    /// </summary>
    private sealed record NewCmLocation(int AffiliationUid, string Label, byte SklKeyType);

    /// <summary>
    /// Each entry pairs an equipment name with its locations. BuildSpecs walks this table in order,
    /// so the order here is the order of the derived specs. An equipment name plus a label must not
    /// repeat anywhere in the catalog, because SeedMissingTemplates keys a dictionary on that pair.
    /// </summary>
    private static readonly (string Equipment, NewCmLocation[] Locations)[] NewCmEquipment =
    {
        ("KOR-9 SDB2", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(22, "UTAx", SklKeyTypeTEK),
            new NewCmLocation(23, "UTBx", SklKeyTypeTEK),
            new NewCmLocation(24, "UTLx", SklKeyTypeTEK),
            new NewCmLocation(1, "EKLx", SklKeyTypeKEK),
            new NewCmLocation(2, "EKMx", SklKeyTypeKEK),
            new NewCmLocation(3, "EKUx", SklKeyTypeKEK),
            new NewCmLocation(4, "K0Lx", SklKeyTypeKEK),
            new NewCmLocation(5, "K0UD", SklKeyTypeKEK),
            new NewCmLocation(6, "K0UR", SklKeyTypeKEK),
            new NewCmLocation(8, "KS01", SklKeyTypeKEK),
        }),
        ("CM-SDB2", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(22, "UTAx", SklKeyTypeTEK),
            new NewCmLocation(23, "UTBx", SklKeyTypeTEK),
            new NewCmLocation(24, "UTLx", SklKeyTypeTEK),
            new NewCmLocation(2, "EKMx", SklKeyTypeKEK),
            new NewCmLocation(3, "EKUx", SklKeyTypeKEK),
            new NewCmLocation(4, "K0Lx", SklKeyTypeKEK),
            new NewCmLocation(5, "K0UD", SklKeyTypeKEK),
            new NewCmLocation(6, "K0UR", SklKeyTypeKEK),
        }),
        ("CM-MALDN", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(9, "KS0L", SklKeyTypeKEK),
        }),
        ("CM-JSM", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(2, "EKMx", SklKeyTypeKEK),
            new NewCmLocation(4, "K0Lx", SklKeyTypeKEK),
        }),
        ("CM-SPEAR3", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(30, "WKEK", SklKeyTypeKEK),
            new NewCmLocation(11, "KS0R", SklKeyTypeKEK),
        }),
        ("CM-LRASM", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(30, "WKEK", SklKeyTypeKEK),
            new NewCmLocation(11, "KS0R", SklKeyTypeKEK),
        }),
        ("CM-JSOW", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(2, "EKMx", SklKeyTypeKEK),
            new NewCmLocation(4, "K0Lx", SklKeyTypeKEK),
        }),
        ("CM-HARPOON-II", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(9, "KS0L", SklKeyTypeKEK),
        }),
        ("CM-LRASM-C3", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(15, "LTEK", SklKeyTypeTEK),
            new NewCmLocation(16, "LTSK", SklKeyTypeTSK),
            new NewCmLocation(18, "STKU", SklKeyTypeTEK),
            new NewCmLocation(18, "STKD", SklKeyTypeTEK),
            new NewCmLocation(19, "STSU", SklKeyTypeTSK),
            new NewCmLocation(19, "STSD", SklKeyTypeTSK),
            new NewCmLocation(32, "XTEK", SklKeyTypeTEK),
            new NewCmLocation(33, "XTSK", SklKeyTypeTSK),
            new NewCmLocation(34, "YTEK", SklKeyTypeTEK),
            new NewCmLocation(35, "YTSK", SklKeyTypeTSK),
            new NewCmLocation(7, "KS0/WBKY", SklKeyTypeKEK),
            new NewCmLocation(10, "KS0L", SklKeyTypeKEK),
            new NewCmLocation(12, "KS0S", SklKeyTypeKEK),
            new NewCmLocation(13, "KS0X", SklKeyTypeKEK),
            new NewCmLocation(14, "KS0Y", SklKeyTypeKEK),
            new NewCmLocation(25, "WBK", SklKeyTypeKEK),
            new NewCmLocation(26, "WBKL", SklKeyTypeKEK),
            new NewCmLocation(27, "WBKS", SklKeyTypeKEK),
            new NewCmLocation(28, "WBKX", SklKeyTypeKEK),
        }),
        ("CM-JASSM-D", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(15, "LTEK", SklKeyTypeTEK),
            new NewCmLocation(16, "LTSK", SklKeyTypeTSK),
            new NewCmLocation(18, "STKU", SklKeyTypeTEK),
            new NewCmLocation(18, "STKD", SklKeyTypeTEK),
            new NewCmLocation(19, "STSU", SklKeyTypeTSK),
            new NewCmLocation(19, "STSD", SklKeyTypeTSK),
            new NewCmLocation(32, "XTEK", SklKeyTypeTEK),
            new NewCmLocation(33, "XTSK", SklKeyTypeTSK),
            new NewCmLocation(34, "YTEK", SklKeyTypeTEK),
            new NewCmLocation(35, "YTSK", SklKeyTypeTSK),
            new NewCmLocation(7, "KS0/WBKY", SklKeyTypeKEK),
            new NewCmLocation(10, "KS0L", SklKeyTypeKEK),
            new NewCmLocation(12, "KS0S", SklKeyTypeKEK),
            new NewCmLocation(13, "KS0X", SklKeyTypeKEK),
            new NewCmLocation(14, "KS0Y", SklKeyTypeKEK),
            new NewCmLocation(25, "WBK", SklKeyTypeKEK),
            new NewCmLocation(26, "WBKL", SklKeyTypeKEK),
            new NewCmLocation(27, "WBKS", SklKeyTypeKEK),
            new NewCmLocation(28, "WBKX", SklKeyTypeKEK),
        }),
        ("CM-PASM", new[]
        {
            new NewCmLocation(17, "Rxxx", SklKeyTypeTEK),
            new NewCmLocation(2, "EKMx", SklKeyTypeKEK),
            new NewCmLocation(4, "K0Lx", SklKeyTypeKEK),
        }),
    };

    // SKL KeyType / Compartment / Crypto / Update constants
    private const byte SklKeyTypeKEK = 0x02;
    /// <summary>
    /// These are compile-time constants, so the static tables above can use them before they are
    /// declared without depending on initialization order.
    /// </summary>
    private const byte SklKeyTypeTEK = 0x06;
    private const byte SklKeyTypeTSK = 0x07;
    /// <summary>
    /// BuildNewCmSpec compares an affiliation's waveform code with this value to pick
    /// UrWaveformCommand over UrNotDefined.
    /// </summary>
    private const byte WfLink16 = 0x0F;
    private const byte WfNonWaveform = 0xFF;
    private const byte CompUsOnly = 0x03;
    private const byte CompNa = 0xFF;
    private const byte Cp1Day = 0x01;
    private const byte Cp1Month = 0x03;
    private const byte Cp3Months = 0x04;
    /// <summary>
    /// This is the crypto period used when a key function has no specific rule in BuildNewCmSpec.
    /// </summary>
    private const byte CpIndefinite = 0x07;
    private const byte CmAutoExpireRollover = 0x02;
    private const byte CmNewMissionLoad = 0x03;
    private const byte UrNotDefined = 0x00;
    private const byte UrWaveformCommand = 0x02;

    /// <summary>
    /// Short builder for hand-listed specs. It takes CEA before compartment and waveform, but
    /// passes arguments to the record constructor in the order key function, classification,
    /// compartment, CEA, waveform. Keep both orders in mind when adding parameters. Classification
    /// defaults to 10 unless the caller names it.
    /// </summary>
    private static MidsJtrsTemplateSpec S(
        string equipment, string location,
        byte keyFunc, byte cea,
        byte compartment, byte waveformAff,
        string wii, bool wiiEditable,
        string slot, bool slotEditable,
        byte cryptoPeriod, byte controlMethod, byte updateRule,
        string source,
        byte classification = 10) =>
        new(equipment, location, keyFunc, classification, compartment, cea, waveformAff,
            wii, wiiEditable, slot, slotEditable, cryptoPeriod, controlMethod, updateRule, source);

    /// <summary>Produces all template specs of the catalog.</summary>
    public static IReadOnlyList<MidsJtrsTemplateSpec> BuildSpecs()
    {
        // Every call builds a fresh list, so callers can keep or change the result without
        // affecting later calls.
        var list = new List<MidsJtrsTemplateSpec>();

        // === MIDS JTRS ===
        var SM = "Mirrors SKL UAS CKeyMidsTagListHelper::BuildMidsJtrsKeyTagAttributes.";

        // Each of these eight locations also uses its own name as the fixed, non-editable key slot
        // reference.
        foreach (var d in new[] { "CRYO", "CRYD", "SPMO", "SPMD", "IF", "FPRL", "FPSW", "APNR" })
            list.Add(S("MIDS JTRS", d, 0x17, 0xE5, CompNa, WfNonWaveform, "", false, d, false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));
        // MKEK and EKEK get an empty slot, while EXT uses its own name as the slot, like the eight
        // locations above.
        list.Add(S("MIDS JTRS", "MKEK", 0x05, 0xE4, CompNa, WfNonWaveform, "", false, "", false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));
        list.Add(S("MIDS JTRS", "EXT", 0x1D, 0xE4, CompNa, WfNonWaveform, "", false, "EXT", false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));
        list.Add(S("MIDS JTRS", "EKEK", 0x11, 0x6D, CompNa, WfNonWaveform, "", false, "", false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));
        // PRF is the only hand-listed MIDS JTRS entry with a one-day period and the
        // new-mission-load control method.
        list.Add(S("MIDS JTRS", "PRF", 0x0C, 0xE5, CompNa, WfNonWaveform, "", false, "PRF", false, Cp1Day, CmNewMissionLoad, UrNotDefined, SM));
        // QKEK is the only spec that overrides the default classification of 10. It also sets CEA
        // to 0xFF.
        list.Add(S("MIDS JTRS", "QKEK", 0x0A, 0xFF, CompNa, WfNonWaveform, "", false, "", false, CpIndefinite, CmNewMissionLoad, UrNotDefined, SM, classification: 0x3F));

        // === L16 SYS — same as MIDS JTRS but CEA=168 ===
        foreach (var d in new[] { "CRYO", "CRYD", "SPMO", "SPMD", "IF", "FPRL", "FPSW", "APNR" })
            list.Add(S("L16 SYS", d, 0x17, 168, CompNa, WfNonWaveform, "", false, d, false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));
        // This group repeats the MIDS JTRS locations except PRF and QKEK, changing only the CEA
        // value.
        list.Add(S("L16 SYS", "MKEK", 0x05, 168, CompNa, WfNonWaveform, "", false, "", false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));
        list.Add(S("L16 SYS", "EXT", 0x1D, 168, CompNa, WfNonWaveform, "", false, "EXT", false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));
        list.Add(S("L16 SYS", "EKEK", 0x11, 168, CompNa, WfNonWaveform, "", false, "", false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));

        // === LINK16-CM ===
        list.Add(S("LINK16-CM", "Rxxx", 0x0C, 162, CompUsOnly, WfLink16, "<<placeholder>>", true, "<<placeholder>>", true, Cp1Day, CmAutoExpireRollover, UrWaveformCommand, SM));
        // The key-encryption entries in this group are not waveform-bound: the compartment is not
        // applicable, there is no waveform instance ID and there is no slot.
        list.Add(S("LINK16-CM", "MKEK", 0x05, 162, CompNa, WfNonWaveform, "", false, "", false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));
        list.Add(S("LINK16-CM", "EKEK", 0x11, 162, CompNa, WfNonWaveform, "", false, "", false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));

        // === IFDL — note WaveformAffiliation=0x12 ===
        list.Add(S("IFDL", "R000", 0x0C, 183, CompUsOnly, 0x12, "<<placeholder>>", true, "<<placeholder>>", true, Cp1Day, CmAutoExpireRollover, UrNotDefined, SM));

        // === TTNT — note WaveformAffiliation=0x1E ===
        list.Add(S("TTNT", "RAxx", 0x0C, 184, CompUsOnly, 0x1E, "<<placeholder>>", true, "<<placeholder>>", true, Cp1Day, CmAutoExpireRollover, UrNotDefined, SM));
        // Both TTNT locations take an editable waveform instance ID and slot. The second one uses
        // key function 0x0F, which KeyFunctionName labels TSK.
        list.Add(S("TTNT", "TAxx", 0x0F, 184, CompUsOnly, 0x1E, "<<placeholder>>", true, "<<placeholder>>", true, Cp1Day, CmAutoExpireRollover, UrNotDefined, SM));

        // === KGV-8 (MIDS) ===
        list.Add(S("KGV-8 (MIDS)", "R0-R7", 0x0C, 0x20, CompUsOnly, WfLink16, "<<placeholder>>", true, "<<placeholder>>", true, Cp1Day, CmAutoExpireRollover, UrWaveformCommand, SM));

        // === KGV-8B (MIDS) ===
        list.Add(S("KGV-8B (MIDS)", "E1-E9", 0x05, 0x21, CompUsOnly, WfLink16, "<<placeholder>>", true, "<<placeholder>>", true, CpIndefinite, CmAutoExpireRollover, UrWaveformCommand, SM));
        // Unlike the KGV-8 entry, this group uses CEA 0x21 and adds an indefinite E1-E9 key and a
        // PKEK entry with a fixed slot.
        list.Add(S("KGV-8B (MIDS)", "R0-R7", 0x0C, 0x21, CompUsOnly, WfLink16, "<<placeholder>>", true, "<<placeholder>>", true, Cp1Day, CmAutoExpireRollover, UrWaveformCommand, SM));
        // PKEK reuses key function 0x11 and is not waveform-bound, like EKEK in the groups above.
        list.Add(S("KGV-8B (MIDS)", "PKEK", 0x11, 0x21, CompNa, WfNonWaveform, "", false, "PKEK", false, CpIndefinite, CmAutoExpireRollover, UrNotDefined, SM));

        // === NEW CM equipment ===
        foreach (var (equipment, locations) in NewCmEquipment)
        {
            // Exact name comparison decides SF2 handling. A new equipment that needs the SF2 slot
            // names or the SF2 three-month KS0 periods must be added to this test.
            var sf2 = equipment == "CM-LRASM-C3" || equipment == "CM-JASSM-D";
            foreach (var loc in locations)
            {
                // Throws if the location names a UID that is not in AffiliationRows.
                var aff = Affiliation(loc.AffiliationUid);
                list.Add(BuildNewCmSpec(equipment, loc, aff, sf2));
            }
        }

        // Hand-listed specs come first, then the derived ones in table order.
        return list;
    }

    /// <summary>
    /// Derives one spec from a location and its affiliation row. Classification is always 10,
    /// compartment is always not applicable and the control method is always auto-expire rollover,
    /// while the other values follow the rules below. For example, KOR-9 SDB2 location "Rxxx" with
    /// UID 17 gets an editable slot and waveform instance ID placeholder, key function 0x0C (12)
    /// gives a one-day period, and waveform 0x0F gives the waveform-command update rule.
    /// </summary>
    private static MidsJtrsTemplateSpec BuildNewCmSpec(
        string equipment, NewCmLocation loc, AffiliationRow aff, bool isSf2)
    {
        // TEK locations use their label as the key slot (an editable
        // placeholder for pattern labels); other key types get no slot.
        // SF2 equipment uses fixed slot names for its SALT locations.
        var (slot, slotEditable) = loc.SklKeyType switch
        {
            SklKeyTypeTEK when IsPatternLabel(loc.Label) =>
                ("<<placeholder>>", true),
            SklKeyTypeTEK => (loc.Label, false),
            _ => ("", false),
        };
        // This override runs after the switch, so on SF2 equipment it replaces even the empty slot
        // that TSK labels received. For example, "LTSK" goes from an empty slot to "L002". Labels
        // not listed here, such as "Rxxx" or "KS0L", keep the slot chosen above.
        if (isSf2)
        {
            (slot, slotEditable) = loc.Label switch
            {
                "LTEK" => ("L001", false),
                "LTSK" => ("L002", false),
                "XTEK" => ("X001", false),
                "XTSK" => ("X002", false),
                "YTEK" => ("Y001", false),
                "YTSK" => ("Y002", false),
                "STKU" => ("G001", false),
                "STKD" => ("G003", false),
                "STSU" => ("G002", false),
                "STSD" => ("G004", false),
                _ => (slot, slotEditable),
            };
        }

        // Only affiliation rows with UsesWii set (UIDs 17, 22, 23, 24) get the placeholder, and
        // they always get it as editable. The others get an empty, fixed value.
        var waveformInstanceId = aff.UsesWii ? "<<placeholder>>" : "";
        var wiiEditable = aff.UsesWii;

        // Crypto period follows the affiliation's decimal KeyFunction:
        // 12 = TEK family (indefinite for LTEK/STKU/STKD/XTEK, 1 day otherwise),
        // 17 = ECU KEK + WBK (3 months for WBKL/WBKS/WBKX and locations containing
        //      EKU, 1 month otherwise), 35 = KS0 (3 months for K0UD/K0UR and, on
        //      SF2 equipment, KS0L/KS0S/KS0X; 1 month otherwise). Everything else: indefinite.
        var cryptoPeriod = aff.KeyFunction switch
        {
            12 => IsIndefiniteTekLocation(loc.Label) ? CpIndefinite : Cp1Day,
            17 => (ContainsEku(loc.Label) || IsWbk3MonthLocation(loc.Label)) ? Cp3Months : Cp1Month,
            35 => (IsKs0ThreeMonthLocation(loc.Label, isSf2)) ? Cp3Months : Cp1Month,
            _ => CpIndefinite,
        };
        // Worked periods: "EKUx" under UID 3 has key function 0x11 (17) and contains "EKU", so it
        // gets three months. "KS0L" under UID 9 on CM-MALDN has 0x23 (35) but is not SF2, so it
        // gets one month. The same label under UID 10 on an SF2 equipment gets three months.
        var controlMethod = CmAutoExpireRollover;
        // The update rule depends only on the affiliation's waveform code, never on the location
        // label.
        var updateRule = aff.WaveformAffiliation == WfLink16 ? UrWaveformCommand : UrNotDefined;

        // The source text records which affiliation row produced the spec. The pattern shown is
        // the row's, not the location label.
        var source = $"Mirrors SKL UAS [Mids Tag Affiliation] UID {aff.Uid} ({aff.EqLocPattern}).";

        // The record constructor takes key function, classification, compartment and then CEA, so
        // the affiliation's CEA goes fourth, after the fixed 10 and CompNa.
        return new MidsJtrsTemplateSpec(
            equipment, loc.Label, aff.KeyFunction, 10,
            CompNa, aff.CeaAlgorithm, aff.WaveformAffiliation,
            waveformInstanceId, wiiEditable,
            slot, slotEditable, cryptoPeriod, controlMethod, updateRule, source);
    }

    /// <summary>
    /// This is a case-sensitive check of the last character. "Rxxx" and "UTAx" match, while "R0-R7"
    /// and "KS0/WBKY" do not.
    /// </summary>
    private static bool IsPatternLabel(string label) => label.EndsWith('x');

    /// <summary>
    /// Only consulted for key function 12. Every other TEK-family label gets one day.
    /// </summary>
    private static bool IsIndefiniteTekLocation(string label) =>
        label == "LTEK" || label == "STKU" || label == "STKD" || label == "XTEK";

    /// <summary>
    /// This is a case-sensitive substring test, so "EKUx" matches but "EKMx" and "WBK" do not.
    /// </summary>
    private static bool ContainsEku(string label) => label.Contains("EKU");

    private static bool IsWbk3MonthLocation(string label) =>
        label == "WBKL" || label == "WBKS" || label == "WBKX";

    /// <summary>
    /// "K0UD" and "K0UR" get three months on any equipment, while the KS0 L/S/X labels need the SF2
    /// flag. "KS0Y" and "KS0/WBKY" stay at one month either way.
    /// </summary>
    private static bool IsKs0ThreeMonthLocation(string label, bool isSf2) =>
        label == "K0UD" || label == "K0UR"
        || (isSf2 && (label == "KS0L" || label == "KS0S" || label == "KS0X"));

    /// <summary>
    /// This name is also the lookup key SeedMissingTemplates uses against stored rows. Changing the
    /// format or a label makes the seeder insert a new template and leave the old row in place. For
    /// example, "L16 SYS" and "EXT" give "L16 SYS EXT".
    /// </summary>
    public static string TemplateName(MidsJtrsTemplateSpec spec) => spec.Equipment + " " + spec.Location;

    /// <summary>
    /// Swaps the internal placeholder for the display token named after the field. Any other value,
    /// including an empty string, passes through unchanged.
    /// </summary>
    private static string ResolveWiiValue(MidsJtrsTemplateSpec spec) =>
        spec.WaveformInstanceId == "<<placeholder>>"
            ? "<<Waveform Instance ID>>"
            : spec.WaveformInstanceId;

    /// <summary>
    /// Fixed slot names such as "L001" or "PRF" pass through, and only the placeholder becomes the
    /// display token.
    /// </summary>
    private static string ResolveSlotValue(MidsJtrsTemplateSpec spec) =>
        spec.KeySlotReferenceId == "<<placeholder>>"
            ? "<<Key Slot Reference ID>>"
            : spec.KeySlotReferenceId;

    /// <summary>
    /// Produces seventeen control tag fields in a fixed order, which is also their order in the
    /// serialized JSON. Byte values are written as "0x" plus two uppercase hex digits, so a CEA of
    /// 168 becomes "0xA8" and a key function of 0x17 becomes "0x17".
    /// </summary>
    public static List<MIDSJTRSTemplateField> BuildControlFields(MidsJtrsTemplateSpec spec) =>
    [
        new()
        {
            // Only the key ID and, depending on the spec, the waveform instance ID and key slot
            // are editable. Those last two are always marked hardcoded exactly when they are not
            // editable. Update Method is fixed at "0x04" and does not come from the spec.
            FieldName = "Internal JTRS Key ID",
            Value = "0x00000000",
            IsEditable = true,
            IsHardcoded = false,
            MaxLength = 8
        },
        new()
        {
            FieldName = "Spare #1",
            Value = "0",
            IsEditable = false,
            IsHardcoded = true,
            MaxLength = 1
        },
        new()
        {
            FieldName = "Key Function",
            Value = $"0x{spec.KeyFunction:X2}",
            IsEditable = false,
            IsHardcoded = true,
            MaxLength = 4
        },
        new()
        {
            FieldName = "Spare #2",
            Value = "0",
            IsEditable = false,
            IsHardcoded = true,
            MaxLength = 1
        },
        new()
        {
            FieldName = "Classification",
            Value = $"0x{spec.Classification:X2}",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 20
        },
        new()
        {
            FieldName = "Compartment",
            Value = $"0x{spec.Compartment:X2}",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 20
        },
        new()
        {
            FieldName = "CEA Affiliation",
            Value = $"0x{spec.CeaAffiliation:X2}",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 20
        },
        new()
        {
            FieldName = "Waveform Affiliation",
            Value = $"0x{spec.WaveformAffiliation:X2}",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 20
        },
        new()
        {
            FieldName = "Waveform Instance ID",
            Value = ResolveWiiValue(spec),
            IsEditable = spec.WaveformInstanceIdEditable,
            IsHardcoded = !spec.WaveformInstanceIdEditable,
            MaxLength = 16
        },
        new()
        {
            FieldName = "Key Slot Reference ID",
            Value = ResolveSlotValue(spec),
            IsEditable = spec.KeySlotEditable,
            IsHardcoded = !spec.KeySlotEditable,
            MaxLength = 4
        },
        new()
        {
            FieldName = "Start Time",
            Value = "<<Effective Date Of Key>>",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 50
        },
        new()
        {
            FieldName = "Crypto Period",
            Value = $"0x{spec.CryptoPeriod:X2}",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 20
        },
        new()
        {
            FieldName = "Control Method",
            Value = $"0x{spec.ControlMethod:X2}",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 30
        },
        new()
        {
            FieldName = "Update Method",
            Value = "0x04",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 20
        },
        new()
        {
            FieldName = "Update Rule",
            Value = $"0x{spec.UpdateRule:X2}",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 20
        },
        new()
        {
            FieldName = "Update Count",
            Value = "0",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 3
        },
        new()
        {
            FieldName = "Control Tag CRC",
            Value = "<<Control Tag CRC>>",
            IsEditable = false,
            IsHardcoded = true,
            MaxLength = 8
        },
    ];

    /// <summary>
    /// Produces the same eleven extension fields for every template, because nothing here depends
    /// on a spec. The list order is kept in the serialized JSON.
    /// </summary>
    public static List<MIDSJTRSTemplateField> BuildExtensionFields() =>
    [
        new()
        {
            // Values in double angle brackets are display tokens filled in later, and the user may
            // edit all of them. The spares and the overall CRC are marked hardcoded.
            FieldName = "Internal JTRS Key ID",
            Value = "0x00000000",
            IsEditable = true,
            IsHardcoded = false,
            MaxLength = 8
        },
        new()
        {
            FieldName = "Spare",
            Value = "0",
            IsEditable = false,
            IsHardcoded = true,
            MaxLength = 1
        },
        new()
        {
            FieldName = "Source Tag Data Format Type",
            Value = "1",
            IsEditable = false,
            IsHardcoded = false,
            MaxLength = 20
        },
        new()
        {
            FieldName = "ECU KEK ID",
            Value = "<<ECU KEK ID>>",
            IsEditable = true,
            IsHardcoded = false,
            MaxLength = 8
        },
        new()
        {
            FieldName = "Short Title",
            Value = "<<Short Title>>",
            IsEditable = true,
            IsHardcoded = false,
            MaxLength = 24
        },
        new()
        {
            FieldName = "Edition",
            Value = "<<Edition>>",
            IsEditable = true,
            IsHardcoded = false,
            MaxLength = 6
        },
        new()
        {
            FieldName = "Register",
            Value = "<<Register>>",
            IsEditable = true,
            IsHardcoded = false,
            MaxLength = 20
        },
        new()
        {
            FieldName = "Spare #2",
            Value = "0",
            IsEditable = false,
            IsHardcoded = true,
            MaxLength = 1
        },
        new()
        {
            FieldName = "Segment Number",
            Value = "<<Segment Number>>",
            IsEditable = true,
            IsHardcoded = false,
            MaxLength = 3
        },
        new()
        {
            FieldName = "TagDS-100-1 Text Field",
            Value = "<<TagDS-100-1 Text Field>>",
            IsEditable = true,
            IsHardcoded = false,
            MaxLength = 16
        },
        new()
        {
            FieldName = "Overall Tag CRC",
            Value = "<<Overall Tag CRC>>",
            IsEditable = false,
            IsHardcoded = true,
            MaxLength = 8
        },
    ];

    /// <summary>
    /// Each JSON column comes from default JsonSerializer settings. LastUsedValuesJson starts as an
    /// empty object, "{}". CreatedAt and UpdatedAt read the clock separately and may differ
    /// slightly.
    /// </summary>
    public static MIDSJTRSTagTemplate CreateTemplate(MidsJtrsTemplateSpec spec) =>
        new()
        {
            TemplateName = TemplateName(spec),
            Description = ShortDescription(spec),
            ControlTagFieldsJson = JsonSerializer.Serialize(BuildControlFields(spec)),
            ExtensionTagFieldsJson = JsonSerializer.Serialize(BuildExtensionFields()),
            LastUsedValuesJson = JsonSerializer.Serialize(new Dictionary<string, string>()),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };

    /// <summary>
    /// For example, "L16 SYS" at "EXT" with key function 0x1D becomes "L16 SYS EXT (FEK)". This
    /// text never starts with GeneratedDescriptionMarker.
    /// </summary>
    public static string ShortDescription(MidsJtrsTemplateSpec spec) =>
        $"{spec.Equipment} {spec.Location} ({KeyFunctionName(spec.KeyFunction)})";

    /// <summary>
    /// Inserts any catalog templates missing from the DB. Generated templates
    /// also get their Description refreshed when it still carries the
    /// generated marker.
    /// </summary>
    public static int SeedMissingTemplates(KeyContext context)
    {
        // ToDictionary throws ArgumentException if two specs share a template name, so the whole
        // catalog must keep names unique.
        var expected = BuildSpecs().ToDictionary(TemplateName);
        // Every stored name goes into this set, whether or not it is in the catalog, so a stored
        // row always blocks inserting a spec with the same name.
        var seen = new HashSet<string>();
        // Refreshed descriptions count toward deciding whether to save, but not toward the return
        // value.
        int inserted = 0, refreshed = 0;

        // Loads every stored template into memory at once. Later changes to these tracked entities
        // are written by the single SaveChanges below.
        foreach (var template in context.MIDSJTRSTagTemplates.ToList())
        {
            // Name matching uses the dictionary's default string comparer, which is
            // case-sensitive, so a stored name that differs only in case counts as a separate
            // template.
            if (expected.TryGetValue(template.TemplateName, out var spec))
            {
                // A description is rewritten only when it is non-null, starts with the marker
                // under ordinal comparison, and differs from the current short description.
                // Hand-written descriptions are never touched.
                if (template.Description is not null
                    && template.Description.StartsWith(GeneratedDescriptionMarker, StringComparison.Ordinal)
                    && template.Description != ShortDescription(spec))
                {
                    // The new text lacks the marker, so this row will not be refreshed again on
                    // later runs.
                    template.Description = ShortDescription(spec);
                    template.UpdatedAt = DateTime.UtcNow;
                    refreshed++;
                }
                // Marks the name so the insert pass skips this spec.
                seen.Add(template.TemplateName);
            }
            else
            {
                // Stored templates that are not in the catalog are kept unchanged. They are only
                // recorded so that nothing is inserted under their name.
                seen.Add(template.TemplateName);
            }
        }

        // Specs are inserted in dictionary enumeration order, which for a dictionary that has only
        // been added to follows BuildSpecs order.
        foreach (var spec in expected.Values)
        {
            if (!seen.Contains(TemplateName(spec)))
            {
                // Adding to the set only stages the entity. It is written by the SaveChanges call
                // below.
                context.MIDSJTRSTagTemplates.Add(CreateTemplate(spec));
                inserted++;
            }
        }

        // Saving is skipped when nothing changed, so a run with no missing templates and no stale
        // descriptions does not touch the database.
        if (inserted > 0 || refreshed > 0)
            context.SaveChanges();

        // Returns only the number of inserted templates. A run that only refreshes descriptions
        // returns 0 but still saves.
        return inserted;
    }

    /// <summary>
    /// Maps key function codes to short names for descriptions. An unmapped code such as 0x12
    /// becomes "Key Function 0x12" rather than throwing.
    /// </summary>
    private static string KeyFunctionName(byte keyFunction) => keyFunction switch
    {
        0x05 => "KEK",
        0x0A => "QKEK",
        0x0C => "TEK",
        0x0F => "TSK",
        0x11 => "ECU KEK",
        0x17 => "AEK",
        0x1D => "FEK",
        0x20 => "KS1",
        0x23 => "KS0",
        _ => $"Key Function 0x{keyFunction:X2}",
    };
}
