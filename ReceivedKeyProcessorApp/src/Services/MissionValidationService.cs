/*
 * Runs a fixed set of consistency checks over the mission groups of a profile and returns every
 * problem found as a MissionValidationFinding, rather than stopping at the first one. Validate
 * cleans the input, calls five private checks in turn and concatenates their results, so findings
 * come out grouped by check in that order. Two checks bucket groups by string keys built with the
 * public BuildGroupKey and BuildMissionIdentityKey helpers. The rest compare BTEK short titles,
 * editions and start dates. Only the duplicate-identity check marks its findings as blocking, and
 * no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Validates that all mission groups in a profile form a coherent rekey plan.
/// Call before exporting. Returns structured findings so callers can render a
/// modal without parsing strings.
/// </summary>
public static class MissionValidationService
{
    public static List<MissionValidationFinding> Validate(IEnumerable<MissionGroupViewModel> groups)
    {
        var findings = new List<MissionValidationFinding>();
        // A null sequence is treated as empty and null entries are dropped, so every check below
        // can read each group without a null test. An empty profile yields an empty list.
        var list = (groups ?? Array.Empty<MissionGroupViewModel>())
            .Where(g => g is not null)
            .ToList();

        // The order of these calls fixes the order of findings in the returned list. Reordering
        // them changes how findings are listed, not which ones are produced.
        findings.AddRange(ValidateConsistentWKEKPairings(list));
        findings.AddRange(ValidateNoDuplicateGroups(list));
        findings.AddRange(ValidateNoDuplicateMissionIdentities(list));
        findings.AddRange(ValidateBtekDateAlignment(list));
        findings.AddRange(ValidateConsecutiveBtekEditionDates(list));

        return findings;
    }

    /// <summary>
    /// Checks that each group's Start Date falls within the month its BTEK edition is
    /// effective. Groups whose edition has no valid effective date, whose Start Date
    /// cannot be parsed, or whose month differs are flagged.
    /// </summary>
    static List<MissionValidationFinding> ValidateBtekDateAlignment(List<MissionGroupViewModel> groups)
    {
        var findings = new List<MissionValidationFinding>();

        // Groups without a BTEK edition are skipped entirely and produce no date finding here.
        foreach (var group in groups.Where(g => g.BTEKEdition is not null))
        {
            // The effective date is checked first, and if it cannot be parsed the Start Date is
            // never examined, so a group yields at most one finding from this method.
            // DateTime.TryParse reads both dates with the current culture.
            if (!DateTime.TryParse(group.BTEKEdition!.EffectiveDate, out var effective))
            {
                findings.Add(new MissionValidationFinding
                {
                    Check = MissionValidationCheck.BtekDateMismatch,
                    Message = $"Group {group.GroupNumber}: BTEK edition '{group.BTEKEdition!.EditionName}' has no valid effective date - verify the Start Date ({group.StartDate}) matches the edition month before exporting.",
                    GroupNumbers = new[] { group.GroupNumber }
                });
                continue;
            }

            if (!DateTime.TryParse(group.StartDate, out var start))
            {
                findings.Add(new MissionValidationFinding
                {
                    Check = MissionValidationCheck.BtekDateMismatch,
                    Message = $"Group {group.GroupNumber}: Start Date '{group.StartDate}' is not a valid date.",
                    GroupNumbers = new[] { group.GroupNumber }
                });
                continue;
            }

            // Only year and month are compared and the day is ignored. With an edition effective
            // 11/01/2024, a Start Date of 11/15/2024 passes while 12/01/2024 is flagged.
            if (start.Year != effective.Year || start.Month != effective.Month)
            {
                findings.Add(new MissionValidationFinding
                {
                    Check = MissionValidationCheck.BtekDateMismatch,
                    Message = $"Group {group.GroupNumber}: BTEK edition '{group.BTEKEdition!.EditionName}' is effective {effective:MM/yyyy} but the Start Date is {start:MM/dd/yyyy} - segment dates in the payload would be wrong.",
                    GroupNumbers = new[] { group.GroupNumber }
                });
            }
        }

        return findings;
    }

    /// <summary>
    /// When a group advances to the next BTEK edition in sequence (e.g. J to K), its Start
    /// Date should advance by one month (e.g. 11/01/2024 to 12/01/2024). Flags groups that
    /// step to the next edition but whose Start Date does not advance by exactly one month.
    /// </summary>
    static List<MissionValidationFinding> ValidateConsecutiveBtekEditionDates(List<MissionGroupViewModel> groups)
    {
        var findings = new List<MissionValidationFinding>();

        // Buckets by short title alone, so the different editions of one title are compared
        // against each other. Groups lacking a short title or an edition are left out.
        var byShortTitle = groups
            .Where(g => g.BTEKShortTitle is not null && g.BTEKEdition is not null)
            .GroupBy(g => g.BTEKShortTitle!.NationalShortTitle);

        foreach (var entryGroup in byShortTitle)
        {
            // Groups whose Start Date cannot be parsed are dropped here, which is what lets the
            // DateTime.Parse calls below succeed. Such dates are reported by
            // ValidateBtekDateAlignment when the edition's effective date parses.
            var ordered = entryGroup
                .Where(g => DateTime.TryParse(g.StartDate, out _))
                .OrderBy(g => EditionSequencing.NameToValue(g.BTEKEdition!.EditionName))
                .ToList();

            // Only entries adjacent in edition order are compared. Pairs that
            // EditionSequencing.IsNextInSequence rejects are skipped without a finding.
            for (int i = 1; i < ordered.Count; i++)
            {
                var prev = ordered[i - 1];
                var curr = ordered[i];

                if (!EditionSequencing.IsNextInSequence(prev.BTEKEdition!.EditionName, curr.BTEKEdition!.EditionName))
                    continue;

                var prevStart = DateTime.Parse(prev.StartDate!);
                var currStart = DateTime.Parse(curr.StartDate!);
                // The expected month is the first of the previous group's month plus one, so the
                // previous day is irrelevant and December rolls into January. A previous start of
                // 12/15/2024 expects 01/2025, and a current start of 01/20/2025 passes because
                // only year and month are compared.
                var expected = new DateTime(prevStart.Year, prevStart.Month, 1).AddMonths(1);

                if (currStart.Year != expected.Year || currStart.Month != expected.Month)
                {
                    findings.Add(new MissionValidationFinding
                    {
                        Check = MissionValidationCheck.BtekEditionSequence,
                        Message = $"Groups {prev.GroupNumber} and {curr.GroupNumber}: BTEK editions " +
                                $"'{prev.BTEKEdition.EditionName}' → '{curr.BTEKEdition.EditionName}' are consecutive, so the Start Date should advance one month " +
                                $"({prevStart:MM/dd/yyyy} → expected {expected:MM/yyyy}, but found {currStart:MM/dd/yyyy}).",
                        GroupNumbers = new[] { prev.GroupNumber, curr.GroupNumber }
                    });
                }
            }
        }

        return findings;
    }

    /// <summary>
    /// All groups on the same BTEK short title and edition must be paired with the same
    /// WKEK/WBKEK short title and edition. Flags each BTEK whose groups use differing pairings.
    /// </summary>
    static List<MissionValidationFinding> ValidateConsistentWKEKPairings(List<MissionGroupViewModel> groups)
    {
        var findings = new List<MissionValidationFinding>();

        // Groups lacking a BTEK short title or edition are ignored, and the rest are bucketed by
        // the pair of both.
        var byBtek = groups
            .Where(g => g.BTEKShortTitle is not null && g.BTEKEdition is not null)
            .GroupBy(g => (ShortTitle: g.BTEKShortTitle!.NationalShortTitle, Edition: g.BTEKEdition!.EditionName));

        foreach (var btekGroup in byBtek)
        {
            var pairings = btekGroup
                .Select(g => (ShortTitle: g.WKEKShortTitle?.NationalShortTitle ?? "(none)", Edition: g.WKEKEdition?.EditionName ?? "(none)", Group: g))
                .GroupBy(p => (p.ShortTitle, p.Edition))
                .ToList();

            // One finding is made per BTEK bucket, however many distinct pairings it holds. The
            // message lists each pairing with the group numbers that use it.
            if (pairings.Count > 1)
            {
                var details = string.Join("; ", pairings.Select(p =>
                    $"group(s) {string.Join(",", p.Select(x => x.Group.GroupNumber))} use WKEK {p.Key.ShortTitle} edition {p.Key.Edition}"));

                findings.Add(new MissionValidationFinding
                {
                    Check = MissionValidationCheck.WkekMismatch,
                    Message = $"BTEK {btekGroup.Key.ShortTitle} edition {btekGroup.Key.Edition} is paired with different WKEK/WBKEK keys: {details}",
                    GroupNumbers = btekGroup.Select(g => g.GroupNumber).Distinct().OrderBy(n => n).ToArray()
                });
            }
        }

        return findings;
    }

    /// <summary>
    /// Flags groups whose BuildGroupKey values are equal and checks every group, including those
    /// without a BTEK. Because that key uses the raw Start Date text, 11/1/2024 and 11/01/2024 do
    /// not match here. Group numbers keep input order, so three matches give one message reading
    /// 'Mission groups 2 and 5 and 7'.
    /// </summary>
    static List<MissionValidationFinding> ValidateNoDuplicateGroups(List<MissionGroupViewModel> groups)
    {
        var findings = new List<MissionValidationFinding>();
        var byKey = new Dictionary<string, List<int>>();

        foreach (var group in groups)
        {
            var key = BuildGroupKey(group);
            if (!byKey.TryGetValue(key, out var list))
            {
                list = new List<int>();
                byKey[key] = list;
            }
            list.Add(group.GroupNumber);
        }

        // Each key shared by two or more groups produces one finding, and keys seen once produce
        // nothing.
        foreach (var list in byKey.Values.Where(list => list.Count > 1))
        {
            findings.Add(new MissionValidationFinding
            {
                Check = MissionValidationCheck.DuplicateGroups,
                Message = "Mission groups " + string.Join(" and ", list) + " have identical information (BTEK, WKEK, KS0, WII, CVLL, encryption, start date).",
                GroupNumbers = list.ToArray()
            });
        }

        return findings;
    }

    /// <summary>
    /// Detects sets of mission groups that share the same Short Title + Edition + Start Date + CVLL.
    /// Returns one blocking finding per set of identical groups, listing the clashing group numbers.
    /// Callers should refuse to export until this is resolved.
    /// </summary>
    static List<MissionValidationFinding> ValidateNoDuplicateMissionIdentities(List<MissionGroupViewModel> groups)
    {
        var findings = new List<MissionValidationFinding>();
        var byKey = new Dictionary<string, List<int>>();

        // Groups missing a BTEK short title or edition never take part in this check.
        foreach (var group in groups.Where(g => g.BTEKShortTitle is not null && g.BTEKEdition is not null))
        {
            var key = BuildMissionIdentityKey(group);
            if (!byKey.TryGetValue(key, out var list))
            {
                list = new List<int>();
                byKey[key] = list;
            }
            list.Add(group.GroupNumber);
        }

        foreach (var list in byKey.Values.Where(list => list.Count > 1))
        {
            findings.Add(new MissionValidationFinding
            {
                Check = MissionValidationCheck.DuplicateMissionIdentity,
                IsBlocking = true,
                Message = "Mission groups " + string.Join(" and ", list) + " have the same Short Title, Edition, Start Date, and CVLL. " +
                          "Change one of them (Start Date, CVLL, or editions) before exporting.",
                GroupNumbers = list.ToArray()
            });
        }

        return findings;
    }

    /// <summary>Mission identity key: Short Title + Edition + Start Date + CVLL.</summary>
    public static string BuildMissionIdentityKey(MissionGroupViewModel group)
    {
        // Parseable Start Dates are normalised to MM/dd/yyyy, so 11/1/2024 and 11/01/2024 give the
        // same key. Text that does not parse is kept as it is, and null becomes empty.
        var startRaw = group.StartDate;
        string start;
        if (!DateTime.TryParse(startRaw, out var startDt))
        {
            start = startRaw ?? "";
        }
        else
        {
            start = startDt.ToString("MM/dd/yyyy");
        }

        // Besides BTEK, the key also holds the WKEK and KS0 short titles and editions, so groups
        // that differ only in those do not clash. Missing parts become empty strings, and the
        // parts are joined with underscores. CVLL entries are sorted so selection order does not
        // matter, and a null selection contributes an empty part.
        return string.Join("_", new[]
        {
            group.BTEKShortTitle?.NationalShortTitle ?? "",
            group.BTEKEdition?.EditionName ?? "",
            group.WKEKShortTitle?.NationalShortTitle ?? "",
            group.WKEKEdition?.EditionName ?? "",
            group.KS0ShortTitle?.NationalShortTitle ?? "",
            group.KS0Edition?.EditionName ?? "",
            start,
            string.Join(",", group.CVLLSelection?.OrderBy(c => c) ?? Enumerable.Empty<string>())
        });
    }

    /// <summary>
    /// Builds the full-equality key used by ValidateNoDuplicateGroups. It holds the BTEK, WKEK and
    /// KS0 titles and editions, the sorted WII and CVLL selections, the encryption type name and
    /// the Start Date text as entered, unparsed, all joined with underscores. Sorting the
    /// selections makes the key independent of selection order.
    /// </summary>
    public static string BuildGroupKey(MissionGroupViewModel group)
    {
        return string.Join("_", new[]
        {
            group.BTEKShortTitle?.NationalShortTitle ?? "",
            group.BTEKEdition?.EditionName ?? "",
            group.WKEKShortTitle?.NationalShortTitle ?? "",
            group.WKEKEdition?.EditionName ?? "",
            group.KS0ShortTitle?.NationalShortTitle ?? "",
            group.KS0Edition?.EditionName ?? "",
            string.Join(",", group.WIISelection.OrderBy(w => w)),
            string.Join(",", group.CVLLSelection.OrderBy(c => c)),
            group.EncryptionType?.Name ?? "",
            group.StartDate ?? ""
        });
    }
}
