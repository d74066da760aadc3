using ReceivedKeyProcessorApp.Domain.Entities;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Assignment state for every ECU location during validation and reconciliation.
/// </summary>
public record EcuLocationKeyState(
    EcuLocationAssignment Assignment,
    EcuKeySelection       Selection)
{
    public EcuKeySelection? KekSelection { get; init; }
}

/// <summary>
/// Pure assignment-validation logic for ECU key loading, extracted from the
/// MainWindow so it can be unit tested without WPF.
/// </summary>
public static class EcuAssignmentRules
{
    /// <summary>
    /// Validates assigning <paramref name="selection"/> to the catalog location
    /// <paramref name="location"/>, replacing whatever key (if any) previously
    /// occupied <paramref name="targetAssignment"/>. The proposed new assignment
    /// is held in memory (not yet written to the database), so restrictions are
    /// checked against the simulated resulting state.
    /// </summary>
    public static (bool Ok, string Message) ValidateAssignment(
        EcuLocationSpec                       location,
        IEnumerable<EcuLocationKeyState>      locations,
        EcuKeySelection                       selection,
        EcuLocationAssignment?                targetAssignment)
    {
        var target = targetAssignment;

        // Pattern location (IFFx): the slot being assigned must be empty.
        if (target is not null
            && !EcuKeySelection.FromJson(target.KeyJson).IsEmpty
            && location.Restriction == EcuRestriction.OneSegmentAndLocation)
        {
            return (false, $"Multiple keys cannot be assigned to the {location.Location} equipment location. Clear it first.");
        }

        foreach (var state in locations)
        {
            // Skips the slot being replaced, so a key can be reassigned to the location it already
            // occupies, and skips empty slots, which never conflict.
            if (state.Assignment.AssignmentId == target?.AssignmentId || state.Selection.IsEmpty)
                continue;

            // Segment overlap is refused for every restriction, including None; editions and
            // titles below only count when a restriction applies.
            if (selection.SegmentIds.Any(s => state.Selection.SegmentIds.Contains(s)))
            {
                return (false, $"This key segment is already assigned to location {state.Assignment.Location}.");
            }

            // IFF KEK assignments may intentionally use the same edition at K, K1, K2, K3.
            bool kekPair = location.TagType == "IFF"
                        && EcuCatalog.IsIffKekLocation(location.Location)
                        && EcuCatalog.IsIffKekLocation(state.Assignment.Location);

            if (!kekPair && selection.EditionIds.Any(e => state.Selection.EditionIds.Contains(e))
                && location.Restriction != EcuRestriction.None)
            {
                // Falls back to the short title when the selection has no edition names.
                var edition = selection.EditionNames.FirstOrDefault() ?? selection.ShortTitle;
                return (false, $"A key from '{edition}' is already assigned to location {state.Assignment.Location}.");
            }

            if (!kekPair && selection.ShortTitleId == state.Selection.ShortTitleId
                && location.Restriction != EcuRestriction.None)
            {
                return (false, $"A key from '{selection.ShortTitle}' is already assigned to location {state.Assignment.Location}.");
            }
        }

        // Runs after the loop, so a segment, edition or title conflict is reported before this
        // message.
        if (location.Restriction == EcuRestriction.OneLocationOnly
            && locations.Any(l => l.Assignment.AssignmentId != target?.AssignmentId && !l.Selection.IsEmpty))
        {
            return (false, $"{location.Location} can only be assigned when no other location has keys assigned.");
        }

        return (true, string.Empty);
    }

    /// <summary>
    /// Validates clearing a location's assigned key. ECU restrictions constrain what
    /// may be loaded after a load; there is currently no clear-time restriction.
    /// </summary>
    public static (bool Ok, string Message) ValidateClear(EcuLocationAssignment assignment)
        => (true, string.Empty);
}
