using System;

namespace ReceivedKeyProcessorApp.Services.Soi
{
    /// <summary>Effective Date / Duration math.</summary>
    public static class CryptoPeriodMath
    {
        public const string Indefinite = "Indefinite";
        public static DateTime IndefiniteExpirationDate => new DateTime(9999, 12, 31);

        /// <summary>Duration period options.</summary>
        public static readonly string[] PeriodOptions =
        {
            Indefinite, "1 Day", "1 Week", "1 Month", "3 Months", "6 Months", "1 Year",
        };

        /// <summary>
        /// Period option → Duration text and Units code. Anything else (and
        /// Indefinite) encodes as an empty Duration / Units 4.
        /// </summary>
        public static (string duration, int units) GetEncoding(string period)
        {
            switch (period)
            {
                case "1 Day": return ("1", 0);
                case "1 Week": return ("1", 1);
                case "1 Month": return ("1", 2);
                case "3 Months": return ("3", 2);
                case "6 Months": return ("6", 2);
                case "1 Year": return ("1", 3);
                // Both Indefinite and any unknown label map to an empty duration with units 4, so
                // decoding that pair always gives back Indefinite.
                default: return ("", 4); // Indefinite / unsupported
            }
        }

        /// <summary>Inverse of GetEncoding — decodes a duration text + units.</summary>
        public static string PeriodFromEncoding(string duration, int units) => (duration, units) switch
        {
            ("1", 0) => "1 Day",
            ("1", 1) => "1 Week",
            ("1", 2) => "1 Month",
            ("3", 2) => "3 Months",
            ("6", 2) => "6 Months",
            ("1", 3) => "1 Year",
            _ => Indefinite,
        };

        /// <summary>
        /// Default Effective Date: the 1st of the current month, or of the following month if
        /// at most 7 days remain in the current month.
        /// </summary>
        public static DateTime ComputeDefaultEffectiveDate(DateTime today)
        {
            // Example: on 24 June, 30 - 24 = 6 days remain, so the result is 1 July; on 23 June 7
            // remain, still 1 July; on 22 June it is 1 June.
            int daysRemaining = DateTime.DaysInMonth(today.Year, today.Month) - today.Day;
            if (daysRemaining <= 7)
                return new DateTime(today.Year, today.Month, 1).AddMonths(1);
            return new DateTime(today.Year, today.Month, 1);
        }

        /// <summary>
        /// Expiration date for an Effective Date + period, or null for Indefinite.
        /// </summary>
        public static DateTime? ComputeExpiration(DateTime effective, string period) => period switch
        {
            "1 Day" => effective,
            "1 Week" => effective.AddDays(6),
            "1 Month" => effective.AddMonths(1).AddDays(-1),
            "3 Months" => effective.AddMonths(3).AddDays(-1),
            "6 Months" => effective.AddMonths(6).AddDays(-1),
            "1 Year" => effective.AddYears(1).AddDays(-1),
            _ => null, // Indefinite
        };
    }
}
