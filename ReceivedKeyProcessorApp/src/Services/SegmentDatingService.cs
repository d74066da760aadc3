using System;
using System.Collections.Generic;
using System.Linq;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Services
{
    /// <summary>
    /// Advanced segment dating service that supports both regular and complex dating methods
    /// </summary>
    public class SegmentDatingService
    {
        /// <summary>
        /// Calculates segment effective and expiration dates based on crypto period and supersession rate
        /// </summary>
        /// <param name="edition">The edition containing segments to calculate dates for</param>
        /// <param name="previousEdition">Previous edition for continuity (optional)</param>
        /// <param name="supersessionStartDate">Custom start date for supersession period</param>
        /// <returns>Updated segments with calculated dates</returns>
        public List<Segment> CalculateSegmentDates(Edition edition, Edition previousEdition = null, DateTime? supersessionStartDate = null)
        {
            // A null edition returns a new empty list, but an edition with an empty segment list
            // returns that same list instance, so callers may get back the collection they passed
            // in.
            if (edition?.Segment == null || !edition.Segment.Any())
                return edition?.Segment ?? new List<Segment>();

            // Segments are dated by their Number value, not by their position in the list. Gaps or
            // duplicate numbers carry straight into the dates, and duplicates get identical dates.
            var segments = edition.Segment.OrderBy(s => s.Number).ToList();
            // An explicit start date wins over the edition's own EffectiveDate.
            var effectiveDate = supersessionStartDate ?? ParseDate(edition.EffectiveDate);
            var supersessionEndDate = ParseDate(edition.SupersessionDate);
            var cryptoPeriodDays = GetCryptoPeriodDays(edition.CryptoDuration, edition.CryptoUnits);

            // Fall back to the current date when no start date is known
            if (!effectiveDate.HasValue)
                effectiveDate = DateTime.Now;

            // Calculate segment dates based on segment number (1, 2, 3, etc.) and effective date
            for (int i = 0; i < segments.Count; i++)
            {
                var segment = segments[i];
                var segmentNumber = segment.Number; // Use actual segment number (1, 2, 3, etc.)
                
                // Calculate segment effective date based on effective date and segment number
                var segmentEffectiveDate = CalculateSegmentEffectiveDateFromSupersession(
                    effectiveDate.Value, 
                    segmentNumber,
                    cryptoPeriodDays);
                
                // Calculate segment expiration date
                var segmentExpirationDate = CalculateSegmentExpirationDate(
                    segmentEffectiveDate, 
                    cryptoPeriodDays);

                // Check for irregular conditions
                if (supersessionEndDate.HasValue && segmentEffectiveDate > supersessionEndDate.Value)
                {
                    segment.SegmentEffectiveDate = "IRREGULAR";
                    segment.SegmentExpirationDate = "IRREGULAR";
                }
                else if (supersessionEndDate.HasValue && segmentExpirationDate > supersessionEndDate.Value)
                {
                    segment.SegmentEffectiveDate = segmentEffectiveDate.ToString("yyyy-MM-dd");
                    segment.SegmentExpirationDate = "IRREGULAR";
                }
                else
                {
                    segment.SegmentEffectiveDate = segmentEffectiveDate.ToString("yyyy-MM-dd");
                    segment.SegmentExpirationDate = segmentExpirationDate.ToString("yyyy-MM-dd");
                }
            }

            return segments;
        }

        /// <summary>
        /// Calculates edition start date based on supersession rate and previous edition
        /// </summary>
        /// <param name="edition">Current edition</param>
        /// <param name="previousEdition">Previous edition for reference</param>
        /// <param name="supersessionStart">Custom supersession start date</param>
        /// <returns>Calculated edition start date</returns>
        private DateTime CalculateEditionStartDate(Edition edition, Edition previousEdition, DateTime? supersessionStart)
        {
            if (previousEdition != null)
            {
                var prevSupersessionEnd = ParseDate(previousEdition.SupersessionDate);
                if (prevSupersessionEnd.HasValue)
                {
                    // Based on the rate criteria, calculate new edition start date
                    return CalculateNextSupersessionStartDate(prevSupersessionEnd.Value, previousEdition.SupersessionDuration, previousEdition.SupersessionUnits);
                }
            }

            return supersessionStart ?? DateTime.Now;
        }

        /// <summary>
        /// Calculates the next supersession start date based on the previous end date and duration
        /// </summary>
        private DateTime CalculateNextSupersessionStartDate(DateTime prevSupersessionEnd, string supersessionDuration, int supersessionUnits)
        {
            // Add the duration to the previous end date to get the next start date
            var supersessionPeriodDays = GetSupersessionPeriodDays(supersessionDuration, supersessionUnits);
            return prevSupersessionEnd.AddDays(supersessionPeriodDays);
        }
        
        /// <summary>
        /// Calculates segment effective date based on supersession start date and segment number
        /// </summary>
        /// <param name="supersessionStartDate">Start date of supersession period</param>
        /// <param name="segmentNumber">Segment number (1, 2, 3, etc.)</param>
        /// <param name="cryptoPeriodDays">Crypto period in days</param>
        /// <returns>Segment effective date based on segment number</returns>
        private DateTime CalculateSegmentEffectiveDateFromSupersession(
            DateTime supersessionStartDate, 
            int segmentNumber, 
            int cryptoPeriodDays)
        {
            // Calculate days offset: (segmentNumber - 1) * cryptoPeriodDays
            // This ensures Segment 1 is on start date, Segment 2 is start date + cryptoPeriodDays, etc.
            int daysOffset = (segmentNumber - 1) * cryptoPeriodDays;
            // Segment 1 falls on the start date. With a 7-day period, segment 3 starts 2 * 7 = 14
            // days later.
            return supersessionStartDate.AddDays(daysOffset);
        }

        /// <summary>
        /// Calculates segment effective date based on edition start and segment number
        /// </summary>
        private DateTime CalculateSegmentEffectiveDate(DateTime editionStartDate, int segmentNumber, int cryptoPeriodDays, string cryptoDuration)
        {
            // Calculate days offset: (segmentNumber - 1) * cryptoPeriodDays
            // This ensures Segment 1 is on edition start date, Segment 2 is edition start date + cryptoPeriodDays, etc.
            int daysOffset = (segmentNumber - 1) * cryptoPeriodDays;
            return editionStartDate.AddDays(daysOffset);
        }

        /// <summary>
        /// Calculates segment expiration date based on effective date and crypto period
        /// </summary>
        private DateTime CalculateSegmentExpirationDate(DateTime effectiveDate, int cryptoPeriodDays)
        {
            // Expiration = Effective Date + Crypto Period (minus 1 day to get the last day of the period)
            return effectiveDate.AddDays(cryptoPeriodDays - 1);
        }

        /// <summary>
        /// Gets the number of days for a given crypto period
        /// </summary>
        public int GetCryptoPeriodDays(string cryptoDuration, int cryptoUnits)
        {
            // Hourly maps to 1 day here, not the enum's 24. Unknown or null durations also fall
            // back to 1 day, so a period is never zero and the divisions further down never divide
            // by zero.
            return cryptoDuration?.ToLowerInvariant() switch
            {
                "daily" => (int)CryptoPeriod.Daily,
                "weekly" => (int)CryptoPeriod.Weekly,
                "monthly" => (int)CryptoPeriod.Monthly,
                "quarterly" => (int)CryptoPeriod.Quarterly,
                "hourly" => 1,
                "custom" => cryptoUnits > 0 ? cryptoUnits : 1,
                _ => 1
            };
        }

        /// <summary>
        /// Gets the number of days for a given supersession period
        /// </summary>
        public int GetSupersessionPeriodDays(string supersessionDuration, int supersessionUnits)
        {
            // Unknown or null rates fall back to 30 days. A custom rate with units of zero or less
            // does the same.
            return supersessionDuration?.ToLowerInvariant() switch
            {
                "daily" => (int)SupersessionPeriod.Daily,
                "weekly" => (int)SupersessionPeriod.Weekly,
                "monthly" => (int)SupersessionPeriod.Monthly,
                "quarterly" => (int)SupersessionPeriod.Quarterly,
                "semi-annual" or "semiannual" => (int)SupersessionPeriod.SemiAnnual,
                "yearly" or "annual" => (int)SupersessionPeriod.Yearly,
                "custom" => supersessionUnits > 0 ? supersessionUnits : 30,
                _ => 30
            };
        }

        /// <summary>
        /// Calculates supersession end date based on start date and rate
        /// </summary>
        private DateTime CalculateSupersessionEndDate(DateTime startDate, string supersessionRate)
        {
            // Null, empty or "indefinite" rates give the largest representable date, so nothing
            // built on it ever counts as past the end.
            if (string.IsNullOrEmpty(supersessionRate) || supersessionRate.Equals("indefinite", StringComparison.OrdinalIgnoreCase))
                return new DateTime(9999, 12, 31); // Far future date for indefinite

            return supersessionRate.ToLowerInvariant() switch
            {
                "daily" => startDate,
                "weekly" => startDate.AddDays(6),
                "monthly" => new DateTime(startDate.Year, startDate.Month, DateTime.DaysInMonth(startDate.Year, startDate.Month)),
                "quarterly" => startDate.AddMonths(3).AddDays(-1),
                "semi-annual" or "semiannual" => startDate.AddMonths(6).AddDays(-1),
                "yearly" or "annual" => startDate.AddYears(1).AddDays(-1),
                _ => new DateTime(startDate.Year, startDate.Month, DateTime.DaysInMonth(startDate.Year, startDate.Month)) // Default to end of month
            };
        }

        private DateTime? ParseDate(string dateString)
        {
            // "IRREGULAR" is the marker written into segment dates, so it is read back as no date
            // rather than as a parse failure.
            if (string.IsNullOrEmpty(dateString) || dateString.Equals("IRREGULAR", StringComparison.OrdinalIgnoreCase))
                return null;

            // The parse uses the current culture, while this class writes dates as yyyy-MM-dd.
            return DateTime.TryParse(dateString, out var date) ? date : null;
        }
        
        /// <summary>
        /// Updates all segment dates for a short title based on the calculated dates from edition
        /// </summary>
        /// <param name="shortTitle">The short title containing edition relationships</param>
        public void UpdateAllSegmentDates(ShortTitle shortTitle)
        {
            if (shortTitle?.Edition == null || !shortTitle.Edition.Any())
                return;

            // Sort editions by edition name
            var editions = SortEditions(shortTitle.Edition)?.ToList() ?? new List<Edition>();
            
            // Start with first edition's supersession start date
            var firstEditionStartDate = ParseDate(editions.First().EffectiveDate);
            
            // Update dates sequentially for each edition using the correct calculation
            foreach (var edition in editions)
            {
                // Each edition starts on its own effective date, so its period follows the earlier
                // ones; one without a date takes the first edition's start date.
                CalculateSegmentDates(edition, null, ParseDate(edition.EffectiveDate) ?? firstEditionStartDate);
            }
        }
        
        /// <summary>
        /// Calculates segment dates using the complex dating method for multi-year schedules
        /// </summary>
        /// <param name="edition">The edition containing segments to calculate dates for</param>
        /// <param name="totalWeeksProvided">Total weeks provided for the supersession period (default 50)</param>
        /// <returns>Updated segments with calculated dates</returns>
        public List<Segment> CalculateComplexSegmentDates(Edition edition, int totalWeeksProvided = 50)
        {
            if (edition?.Segment == null || !edition.Segment.Any())
                return new List<Segment>();

            var segments = edition.Segment.OrderBy(s => s.Number).ToList();
            var effectiveDate = ParseDate(edition.EffectiveDate);
            var supersessionEndDate = ParseDate(edition.SupersessionDate);
            var cryptoPeriodDays = GetCryptoPeriodDays(edition.CryptoDuration, edition.CryptoUnits);

            // Calculate segment dates based on segment number and effective date
            if (edition.SupersessionDuration?.ToLowerInvariant().Contains("week") ?? false)
            {
                // For weekly supersession rates
                var totalWeeks = GetSupersessionPeriodDays(edition.SupersessionDuration, edition.SupersessionUnits) / 7;
                
                for (int i = 0; i < segments.Count; i++)
                {
                    var segment = segments[i];
                    var segmentNumber = segment.Number; // Use actual segment number
                    
                    // Calculate segment effective date: effectiveDate + (segmentNumber - 1) * 7 days
                    var segmentEffectiveDate = (effectiveDate ?? DateTime.Now).AddDays((segmentNumber - 1) * 7);
                    
                    // Calculate segment expiration date: segmentEffectiveDate + 6 days (7-day period)
                    var segmentExpirationDate = segmentEffectiveDate.AddDays(6);
                    
                    // Check for irregular conditions
                    if (segmentNumber > totalWeeksProvided || (supersessionEndDate.HasValue && segmentEffectiveDate > supersessionEndDate.Value))
                    {
                        segment.SegmentEffectiveDate = "IRREGULAR";
                        segment.SegmentExpirationDate = "IRREGULAR";
                    }
                    else
                    {
                        segment.SegmentEffectiveDate = segmentEffectiveDate.ToString("yyyy-MM-dd");
                        segment.SegmentExpirationDate = segmentExpirationDate.ToString("yyyy-MM-dd");
                    }
                }
            }
            else
            {
                // For non-weekly supersession rates, use the regular dating method
                return CalculateSegmentDates(edition);
            }

            return segments;
        }

        /// <summary>
        /// Validates segment dates and corrects irregular conditions
        /// </summary>
        /// <param name="edition">The edition containing segments to validate</param>
        /// <returns>List of segments with corrected dates</returns>
        public List<Segment> ValidateAndCorrectSegmentDates(Edition edition)
        {
            var updatedSegments = CalculateSegmentDates(edition);
            var correctedSegments = new List<Segment>();

            foreach (var segment in updatedSegments)
            {
                // This is not a copy: correcting the segment changes the edition's own segment
                // object.
                var correctedSegment = segment;

                // Check if effective date is not before expiration date
                if (!string.IsNullOrEmpty(segment.SegmentEffectiveDate) && 
                    !string.IsNullOrEmpty(segment.SegmentExpirationDate) &&
                    !segment.SegmentEffectiveDate.Equals("IRREGULAR") && 
                    !segment.SegmentExpirationDate.Equals("IRREGULAR"))
                {
                    if (DateTime.TryParse(segment.SegmentEffectiveDate, out var effectiveDate) && 
                        DateTime.TryParse(segment.SegmentExpirationDate, out var expirationDate))
                    {
                        // If effective date is after expiration date, recalculate expiration
                        if (effectiveDate > expirationDate)
                        {
                            var cryptoPeriodDays = GetCryptoPeriodDays(edition.CryptoDuration, edition.CryptoUnits);
                            correctedSegment.SegmentExpirationDate = effectiveDate.AddDays(cryptoPeriodDays - 1)
                                .ToString("yyyy-MM-dd");
                        }
                    }
                }

                correctedSegments.Add(correctedSegment);
            }

            return correctedSegments;
        }

        /// <summary>
        /// Propagates date changes from a specific segment forward through the lifecycle using new segment dating method
        /// </summary>
        /// <param name="currentEdition">The edition containing the current segment</param>
        /// <param name="currentSegment">The segment where the change originates</param>
        /// <param name="newEffectiveDate">The new effective date for the current segment</param>
        /// <param name="supersessionRate">New supersession rate for future editions</param>
        /// <param name="cryptoPeriod">Crypto period duration</param>
        /// <param name="propagateToFuture">Whether to propagate changes to future segments/editions</param>
        /// <param name="customSupersessionStartDate">Custom start date for supersession period if rate is custom</param>
        /// <param name="customSupersessionEndDate">Custom end date for supersession period if rate is custom</param>
        public void PropagateDateChanges(Edition currentEdition, Segment currentSegment, DateTime newEffectiveDate, 
            string supersessionRate, string cryptoPeriod, bool propagateToFuture, 
            DateTime? customSupersessionStartDate = null, DateTime? customSupersessionEndDate = null)
        {
            if (currentEdition == null || currentSegment == null)
                return;

            var cryptoPeriodDays = GetCryptoPeriodDays(cryptoPeriod, 0);

            // Handle custom supersession rates
            if (customSupersessionStartDate.HasValue && customSupersessionEndDate.HasValue)
            {
                // The span counts whole days and excludes the end day. For example, the 1st to the
                // 31st gives 30. It replaces the crypto period only when positive; for custom
                // rates it also sets the edition step below.
                var periodDays = (customSupersessionEndDate.Value - customSupersessionStartDate.Value).Days;
                if (periodDays > 0)
                {
                    cryptoPeriodDays = periodDays; // Use custom period days for crypto calculations
                }
            }

            DateTime currentExpirationDate;
            
            // Special handling for monthly crypto periods
            if (cryptoPeriod?.ToLowerInvariant() == "monthly")
            {
                var daysInMonth = DateTime.DaysInMonth(newEffectiveDate.Year, newEffectiveDate.Month);
                currentExpirationDate = new DateTime(newEffectiveDate.Year, newEffectiveDate.Month, daysInMonth);
            }
            else
            {
                currentExpirationDate = newEffectiveDate.AddDays(cryptoPeriodDays - 1);
            }

            // Update the current segment dates
            currentSegment.SegmentEffectiveDate = newEffectiveDate.ToString("yyyy-MM-dd");
            currentSegment.SegmentExpirationDate = currentExpirationDate.ToString("yyyy-MM-dd");

            if (!propagateToFuture)
                return;

            // Find current segment position
            var segmentList = currentEdition.Segment?.OrderBy(s => s.Number).ToList() ?? new List<Segment>();
            // Matching is by SegmentId, not by reference, so a detached copy of the segment still
            // finds its place in the ordered list.
            var currentSegmentIndex = segmentList.FindIndex(s => s.SegmentId == currentSegment.SegmentId);
            
            if (currentSegmentIndex == -1) 
                return;

            // Update all subsequent segments within the same edition
            // Each segment starts one crypto period after the previous segment
            DateTime baseDate = newEffectiveDate; // Use the edited segment's effective date as base
            
            for (int i = currentSegmentIndex + 1; i < segmentList.Count; i++)
            {
                var segment = segmentList[i];
                
                // Calculate the segment's effective date based on the base date and crypto period
                // Monthly periods start on the first day of the month after the base date
                var segmentEffectiveDate = cryptoPeriod?.ToLowerInvariant() == "monthly"
                    ? new DateTime(baseDate.Year, baseDate.Month, 1).AddMonths(1)
                    : baseDate.AddDays(cryptoPeriodDays);
                DateTime segmentExpirationDate;
                
                // Special handling for monthly crypto periods
                if (cryptoPeriod?.ToLowerInvariant() == "monthly")
                {
                    var daysInMonth = DateTime.DaysInMonth(segmentEffectiveDate.Year, segmentEffectiveDate.Month);
                    segmentExpirationDate = new DateTime(segmentEffectiveDate.Year, segmentEffectiveDate.Month, daysInMonth);
                }
                else
                {
                    segmentExpirationDate = segmentEffectiveDate.AddDays(cryptoPeriodDays - 1);
                }
                
                segment.SegmentEffectiveDate = segmentEffectiveDate.ToString("yyyy-MM-dd");
                segment.SegmentExpirationDate = segmentExpirationDate.ToString("yyyy-MM-dd");
                
                // Update base date for the next segment
                baseDate = segmentEffectiveDate;
            }

            // Check if we need to create new editions or update existing ones
            if (currentEdition.ShortTitle?.Edition == null || !currentEdition.ShortTitle.Edition.Any())
                return;

            var editionList = SortEditions(currentEdition.ShortTitle.Edition)?.ToList() ?? new List<Edition>();
            var currentEditionIndex = editionList.FindIndex(e => e.EditionId == currentEdition.EditionId);
            
            if (currentEditionIndex == -1) 
                return;

            // Calculate supersession period days
            var supersessionPeriodDays = GetSupersessionPeriodDays(supersessionRate, 0);
            // This comparison is case-sensitive, unlike the rate checks elsewhere in this class.
            bool customPeriod = supersessionRate == "custom" && customSupersessionStartDate.HasValue && customSupersessionEndDate.HasValue;
            if (customPeriod)
            {
                supersessionPeriodDays = (customSupersessionEndDate.Value - customSupersessionStartDate.Value).Days;
            }

            // Propagate changes to all future editions in the supersession period
            var subsequentEditions = editionList.Skip(currentEditionIndex + 1).ToList();
            int currentEditionNumber = currentEditionIndex + 1;
            
            // Each new edition is stepped forward from the edited segment's effective date, not
            // from the current edition's own start.
            var currentBaseDate = newEffectiveDate;
            
            // Find next edition to process (should be "B" for "A")
            string currentEditionName = currentEdition.EditionName?.ToUpperInvariant() ?? "";
            string nextEditionName = GetNextEditionName(currentEditionName);
            
            // Process all available future editions within the supersession period
            foreach (var futureEdition in subsequentEditions)
            {
                // Only editions whose names follow on with no gaps are re-dated. Once a name is
                // missing (A, B, D), the expected name stays at C, so D and every edition after it
                // are skipped.
                if (string.IsNullOrEmpty(futureEdition.EditionName) || 
                    !futureEdition.EditionName.ToUpperInvariant().Equals(nextEditionName))
                    continue;
                
                // Move to the next expected edition name
                nextEditionName = GetNextEditionName(nextEditionName);
                
                // Calculate the future edition effective date
                // For monthly supersession, step whole calendar months
                // For other supersession types, add the supersession period
                DateTime futureEditionEffectiveDate;
                if (supersessionRate?.ToLowerInvariant() == "monthly")
                {
                    // For monthly supersession, count calendar months from the edited segment's
                    // date. For example, a base of March 10 gives April 10, then May 10.
                    var monthsAhead = currentEditionNumber - currentEditionIndex;
                    futureEditionEffectiveDate = newEffectiveDate.AddMonths(monthsAhead);
                }
                else if (supersessionRate?.ToLowerInvariant() == "yearly")
                {
                    // For yearly supersession, add days in the current year (365 or 366 for leap year)
                    var daysInYear = DateTime.IsLeapYear(currentBaseDate.Year) ? 366 : 365;
                    futureEditionEffectiveDate = currentBaseDate.AddDays(daysInYear);
                }
                else if (supersessionRate?.ToLowerInvariant() == "quarterly")
                {
                    // For quarterly supersession, add 91 days
                    futureEditionEffectiveDate = currentBaseDate.AddDays(91);
                }
                else
                {
                    // For other supersession types, add the supersession period
                    futureEditionEffectiveDate = currentBaseDate.AddDays(supersessionPeriodDays);
                }
                
                // Update future edition start date
                futureEdition.EffectiveDate = futureEditionEffectiveDate.ToString("yyyy-MM-dd");
                
                // Calculate future edition end date
                var futureEditionEndDate = customPeriod && supersessionPeriodDays > 0
                    ? futureEditionEffectiveDate.AddDays(supersessionPeriodDays - 1)
                    : CalculateSupersessionEndDate(futureEditionEffectiveDate, supersessionRate ?? "monthly");
                futureEdition.SupersessionDate = futureEditionEndDate.ToString("yyyy-MM-dd");
                
                // Update future edition segments using new dating method
                // Calculate how many segments fit within the future edition
                var daysInMonth = (supersessionRate ?? "monthly").ToLowerInvariant() == "monthly"
                    ? DateTime.DaysInMonth(futureEditionEffectiveDate.Year, futureEditionEffectiveDate.Month)
                    : (futureEditionEndDate - futureEditionEffectiveDate).Days + 1;
                // Segments per edition are counted against the calendar month of the edition
                // start for monthly rates, and against the edition span otherwise. With a 31-day
                // month and a 7-day crypto period this gives 31 / 7 = 4, rounded up to 5.
                var segmentsInMonth = daysInMonth / cryptoPeriodDays;
                if (daysInMonth % cryptoPeriodDays != 0)
                {
                    segmentsInMonth++;
                }
                
                var futureSegments = futureEdition.Segment?.OrderBy(s => s.Number).ToList() ?? new List<Segment>();
                
                // For each future segment, calculate its effective date based on its number position
                foreach (var futureSegment in futureSegments)
                {
                    // Calculate effective date: futureEditionEffectiveDate + (segmentIndex * cryptoPeriodDays)
                    // where segmentIndex = segmentNumber - 1 (0-based)
                    var segmentIndex = futureSegment.Number - 1;
                    // Future segments are placed by Number counted from the new edition start.
                    // Irregular checks use the same segment count from above.
                    var segmentEffectiveDate = futureEditionEffectiveDate.AddDays(segmentIndex * cryptoPeriodDays);
                    
                    // Calculate expiration date
                    DateTime segmentExpirationDate;
                    if (cryptoPeriod?.ToLowerInvariant() == "monthly")
                    {
                        var daysInEffectiveMonth = DateTime.DaysInMonth(segmentEffectiveDate.Year, segmentEffectiveDate.Month);
                        segmentExpirationDate = new DateTime(segmentEffectiveDate.Year, segmentEffectiveDate.Month, daysInEffectiveMonth);
                    }
                    else
                    {
                        segmentExpirationDate = segmentEffectiveDate.AddDays(cryptoPeriodDays - 1);
                    }
                    
                    // Check for irregular conditions
                    bool isIrregular = CheckForIrregularConditions(
                        segmentEffectiveDate, 
                        futureSegment.Number, 
                        supersessionRate, 
                        cryptoPeriodDays,
                        futureEditionEffectiveDate,
                        daysInMonth);
                    
                    if (isIrregular)
                    {
                        futureSegment.SegmentEffectiveDate = "IRREGULAR";
                        futureSegment.SegmentExpirationDate = "IRREGULAR";
                    }
                    else
                    {
                        futureSegment.SegmentEffectiveDate = segmentEffectiveDate.ToString("yyyy-MM-dd");
                        futureSegment.SegmentExpirationDate = segmentExpirationDate.ToString("yyyy-MM-dd");
                    }
                }
                
                // Update base date to the future edition's effective date for next edition
                currentBaseDate = futureEditionEffectiveDate;
                currentEditionNumber++;
            }
        }

        /// <summary>
        /// Checks for irregular conditions based on supersession rate, crypto period, and edition requirements
        /// </summary>
        private bool CheckForIrregularConditions(DateTime segmentEffectiveDate, int segmentNumber, 
            string supersessionRate, int cryptoPeriodDays, DateTime? baseDate = null, int? daysInMonth = null)
        {
            // Check if the segment day exceeds the month's day count for monthly supersession
            if (supersessionRate?.ToLowerInvariant() == "monthly" && baseDate.HasValue)
            {
                var baseMonth = baseDate.Value.Month;
                var baseYear = baseDate.Value.Year;
                
                // Check if segment effective date is outside the current month
                if (segmentEffectiveDate.Month != baseMonth || segmentEffectiveDate.Year != baseYear)
                {
                    return true;
                }
                
                // Check if segment effective date is beyond month's day count
                var monthEndDate = new DateTime(baseYear, baseMonth, 
                    daysInMonth ?? DateTime.DaysInMonth(baseYear, baseDate.Value.Month), 23, 59, 59);
                if (segmentEffectiveDate > monthEndDate)
                {
                    return true;
                }
            }

            // Check for irregular segmentation
            if (daysInMonth.HasValue)
            {
                // A partial crypto period counts as one more segment. For example, 30 days with a
                // 7-day period gives 30 / 7 = 4, plus 1 for the remainder, so 5 segments are
                // expected. A segment numbered above that is irregular for any supersession rate,
                // not only monthly.
                var expectedSegments = daysInMonth.Value / cryptoPeriodDays;
                if (daysInMonth.Value % cryptoPeriodDays != 0) expectedSegments++; // Account for partial periods
                
                if (segmentNumber > expectedSegments)
                {
                    return true; // Irregular segmentation detected
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Checks if editions are in sequential order without gaps (e.g., A-B-C, not A-C)
        /// </summary>
        /// <param name="editions">The editions to check</param>
        /// <returns>True if editions are sequential, false otherwise</returns>
        private bool AreEditionsInSequentialOrder(IEnumerable<Edition> editions)
        {
            var editionList = editions.ToList();
            if (editionList.Count <= 1) return true;
            
            // A null EditionName here throws, unlike in EditionNameToValue.
            string previousEditionName = editionList[0].EditionName.ToUpperInvariant();
            
            for (int i = 1; i < editionList.Count; i++)
            {
                string currentEditionName = editionList[i].EditionName.ToUpperInvariant();
                
                // Check if current edition is the next one in sequence after the previous
                if (!IsNextInSequence(previousEditionName, currentEditionName))
                {
                    return false;
                }
                
                previousEditionName = currentEditionName;
            }
            
            return true;
        }
        
        /// <summary>
        /// Checks if two edition names are in sequential order (e.g., A and B, B and C, etc.)
        /// </summary>
        /// <param name="editionName1">First edition name</param>
        /// <param name="editionName2">Second edition name</param>
        /// <returns>True if they are in sequential order, false otherwise</returns>
        private bool IsNextInSequence(string editionName1, string editionName2)
        {
            // Convert edition names to numeric values for comparison
            int value1 = EditionNameToValue(editionName1);
            int value2 = EditionNameToValue(editionName2);
            
            // Check if edition2 is immediately after edition1 (value2 = value1 + 1)
            return value2 == value1 + 1;
        }
        
        /// <summary>
        /// Converts alphabetic edition name to numeric value (A=1, B=2, ..., Z=26, AA=27, etc.)
        /// </summary>
        /// <param name="editionName">The edition name to convert</param>
        /// <returns>Numeric value of the edition name</returns>
        private int EditionNameToValue(string editionName)
        {
            if (string.IsNullOrEmpty(editionName))
                return 0;
                
            editionName = editionName.ToUpperInvariant();
            
            // Convert to a base-26 number
            int value = 0;
            for (int i = 0; i < editionName.Length; i++)
            {
                char c = editionName[i];
                // Any character outside A to Z gives 0, so invalid names sort first and match each
                // other.
                if (c < 'A' || c > 'Z')
                    return 0; // Invalid character
                    
                // This uses bijective base 26, so Z is 26 and AA is 26 * 1 + 1 = 27.
                value = value * 26 + (c - 'A' + 1);
            }
            
            return value;
        }
        
        /// <summary>
        /// Converts numeric value back to alphabetic edition name (1=A, 2=B, ..., 26=Z, 27=AA, etc.)
        /// </summary>
        /// <param name="value">The numeric value to convert</param>
        /// <returns>Edition name corresponding to the value</returns>
        private string ValueToEditionName(int value)
        {
            // Values below 1 map to "A", so the name that follows an invalid or empty name is "B".
            if (value < 1)
                return "A";
            
            // Convert to base-26
            var result = new System.Text.StringBuilder();
            // The value is shifted to zero-based before each digit is taken. For 27 this gives 26,
            // so the last letter is A and 26 / 26 - 1 = 0 leaves A, producing "AA".
            value--; // Adjust for 0-based indexing
            
            while (value >= 0)
            {
                int remainder = value % 26;
                result.Insert(0, (char)('A' + remainder));
                value = (value / 26) - 1;
                
                if (value < 0)
                    break;
            }
            
            return result.ToString();
        }
        
        /// <summary>
        /// Gets the next edition name in sequence
        /// </summary>
        /// <param name="currentEditionName">Current edition name</param>
        /// <returns>Next edition name in sequence</returns>
        private string GetNextEditionName(string currentEditionName)
        {
            int currentValue = EditionNameToValue(currentEditionName);
            return ValueToEditionName(currentValue + 1);
        }
        
        /// <summary>
        /// Sorts editions by edition name using the numeric value conversion
        /// </summary>
        private IEnumerable<Edition> SortEditions(IEnumerable<Edition> editions)
        {
            if (editions == null)
                return null;
                
            // OrderBy is stable, so names with equal value, including all invalid ones, keep their
            // input order.
            return editions.OrderBy(e => EditionNameToValue(e.EditionName));
        }

        // Enum definitions for crypto periods
        public enum CryptoPeriod
        {
            Daily = 1,
            Weekly = 7,
            /// <summary>
            /// Monthly is treated as a flat 30 days here. The propagation code uses real month
            /// lengths instead.
            /// </summary>
            Monthly = 30,
            Quarterly = 90,
            /// <summary>
            /// Hourly is 24 here, but GetCryptoPeriodDays maps hourly to 1 and never reads this
            /// value.
            /// </summary>
            Hourly = 24,
            Custom = 0
        }

        // Enum definitions for supersession periods
        public enum SupersessionPeriod
        {
            Daily = 1,
            Weekly = 7,
            Monthly = 30,
            Quarterly = 90,
            SemiAnnual = 180,
            Yearly = 365
        }
    }
}
