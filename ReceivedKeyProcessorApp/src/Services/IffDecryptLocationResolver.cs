using System;
using System.Collections.Generic;
using System.Linq;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// One KEK's validity window (windows can be unbounded - no dates - or partial).
    /// </summary>
    public sealed record IffKekWindow(DateTime? Effective, DateTime? Expiration, string Label);

    /// <summary>
    /// Result of resolving the decrypt location for an IFF build.
    /// </summary>
    /// <param name="Location">The resolved decrypt location number, or 0 when none resolved.</param>
    /// <param name="Warning">Non-null when there is no assigned KEK (location not chosen) or the chosen KEK does not cover the BTEK date.</param>
    public sealed record IffDecryptLocResult(int Location, string? Warning);

    /// <summary>
    /// Resolves the IFF DECRYPT LOC INDICATOR from the ECU's assigned KEKs and the black TEK's
    /// effective date: a supplied override wins as-is; no KEKs means no resolution and a warning
    /// (location 0); with one KEK decrypt location 1 is used, with a warning added when its window
    /// does not cover the BTEK date; with multiple KEKs the first one whose window covers the BTEK
    /// date wins, else decrypt location 1 plus a warning naming all the KEKs.
    /// A missing BTEK effective date means "skip the coverage test" (treated as covering), not an error.
    /// </summary>
    public static class IffDecryptLocationResolver
    {
        /// <summary>
        /// An override returns first, even when no KEK is assigned, and never carries a warning.
        /// </summary>
        public static IffDecryptLocResult Resolve(DateTime? btekEffective, IReadOnlyList<IffKekSlot> kekSlots, int? overrideLocation)
        {
            if (overrideLocation != null)
            {
                return new IffDecryptLocResult(overrideLocation.Value, null);
            }
            if (kekSlots.Count == 0)
            {
                // This is the only path that returns location 0.
                return new IffDecryptLocResult(0, "No KEK is assigned to the ECU's KEK locations - assign the decrypting KEK(s) to KEK1/KEK2/KEK3 first.");
            }
            // A single KEK always resolves to location 1, whatever its own Slot number is, and a
            // coverage mismatch only adds a warning.
            if (kekSlots.Count == 1)
            {
                IffKekSlot only = kekSlots[0];
                string? warning = CoversAny(only.Windows, btekEffective) ? null : MismatchWarning(only, btekEffective);
                return new IffDecryptLocResult(1, warning);
            }
            // List order breaks ties: the first covering KEK wins and its own Slot number is
            // returned. With a missing BTEK date every KEK counts as covering, so the first one
            // wins.
            foreach (IffKekSlot s in kekSlots)
            {
                if (CoversAny(s.Windows, btekEffective))
                {
                    return new IffDecryptLocResult(s.Slot, null);
                }
            }
            // The fallback is location 1 even if the first KEK's Slot differs, and the appended
            // mismatch text names only that first KEK.
            IffKekSlot first = kekSlots[0];
            return new IffDecryptLocResult(
                1,
                $"None of the assigned KEKs ({string.Join(", ", kekSlots.Select(k => k.Label))}) covers the " +
                $"black TEK's effective date ({FormatDate(btekEffective)}) - using decrypt location 1. " +
                MismatchWarning(first, btekEffective));
        }

        private static bool CoversAny(IReadOnlyList<IffKekWindow> windows, DateTime? btekEffective)
        {
            // A missing BTEK date counts as covering, so the date test is skipped rather than
            // failing.
            if (btekEffective == null)
            {
                return true;
            }
            foreach (IffKekWindow w in windows)
            {
                if (Covers(w, btekEffective.Value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A window covers <paramref name="btekEffective"/> when: both Effective and Expiration are null
        /// (the unbounded case); both set and Effective &lt;= btekEffective &lt;= Expiration; or Effective
        /// is set and falls in the SAME MONTH as btekEffective - otherwise not.
        /// </summary>
        public static bool Covers(IffKekWindow window, DateTime btekEffective)
        {
            if (window.Effective == null && window.Expiration == null)
            {
                return true;
            }
            // Both bounds are inclusive. A window with only an Effective date has no upper bound
            // check and can match only through the same-month rule.
            if (window.Effective != null && window.Expiration != null &&
                btekEffective >= window.Effective.Value && btekEffective <= window.Expiration.Value)
            {
                return true;
            }
            // The same-month rule also covers dates before Effective. For example, Effective on
            // day 20 with a BTEK on day 5 of the same month and year still covers.
            if (window.Effective != null &&
                window.Effective.Value.Year == btekEffective.Year &&
                window.Effective.Value.Month == btekEffective.Month)
            {
                return true;
            }
            // A window with only an Expiration date never covers.
            return false;
        }

        private static string MismatchWarning(IffKekSlot slot, DateTime? btekEffective)
        {
            return $"The KEK '{slot.Label}' (decrypt location {slot.Slot}, effective {FormatDate(slot.FirstEffective)}) " +
                   $"does not cover the black TEK's effective date ({FormatDate(btekEffective)}) - verify the KEK pairing.";
        }

        private static string FormatDate(DateTime? date)
        {
            return date?.ToString("yyyy-MM-dd") ?? "(unknown)";
        }
    }
}
