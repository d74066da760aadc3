/*
 * Builds read-only views of short titles and their editions from the key database. Each query
 * opens a fresh KeyContext and disposes it when the method returns. Summaries are loaded in full,
 * grouped in memory by national short title, and enriched by private helpers that pick dates and a
 * classification from each group's editions. The filter and search methods reuse that summary load
 * and filter the list in memory, so every call reads the whole short title table again. Database
 * failures in the public loaders surface as a generic Exception that wraps the original one.
 */
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Services;

public class ShortTitleDataService
{
    public List<ShortTitleSummaryModel> GetShortTitleSummaries()
    {
        try
        {
            using var context = new KeyContext();

            // ToList before GroupBy pulls every short title, with its included editions, names and
            // keys, into memory, so the grouping and helper calls run on client objects rather
            // than in SQL. Within a group, the ID, the material type and its name come from the
            // first row only. Edition counts sum the editions of all rows, and NumberOfKeys counts
            // rows whose Key is not null: a group of three rows where two carry keys gives 2.
            var summaries = context.ShortTitles
                .Include(st => st.MaterialTypeNavigation)
                .Include(st => st.Edition)
                    .ThenInclude(e => e.ClassificationNavigation)
                .Include(st => st.Edition)
                    .ThenInclude(e => e.KeyUseNavigation)
                .Include(st => st.Key)
                .ToList()
                .GroupBy(st => st.NationalShortTitle)
                .Select(g => new ShortTitleSummaryModel
                {
                    ShortTitleId = g.First().ShortTitleId, // Include the ID
                    ShortTitle = g.Key,
                    MaterialType = g.First().MaterialType,
                    MaterialTypeDisplay = g.First().MaterialTypeNavigation?.Name ?? "Unknown",
                    NumberOfEditions = g.SelectMany(st => st.Edition).Count(),
                    NumberOfKeys = g.Select(st => st.Key).Where(k => k != null).Count(),
                    FirstEffectiveDate = GetFirstEffectiveDate(g.SelectMany(st => st.Edition)),
                    LastSupersessionDate = GetLastSupersessionDate(g.SelectMany(st => st.Edition)),
                    Classification = GetLatestClassificationDisplay(g.SelectMany(st => st.Edition))
                })
                .OrderBy(st => st.ShortTitle)
                .ToList();

            return summaries;
        }
        catch (Exception ex)
        {
            // The original exception is kept as the inner exception so callers can still see the
            // underlying EF Core or database error.
            throw new Exception("Failed to load short title summaries", ex);
        }
    }

    public List<EditionDetailModel> GetEditionsForShortTitle(string nationalShortTitle)
    {
        try
        {
            using var context = new KeyContext();

            // The title filter and the ordering run in the database. EffectiveDate is a string
            // (the helpers test it with IsNullOrEmpty), so this ordering is textual rather than by
            // parsed date. Editions without a short title are excluded by the null check. A
            // missing classification or key-use row gives "Unknown", and Register is always 0.
            var editions = context.Editions
                .Include(e => e.ShortTitle)
                .Include(e => e.ClassificationNavigation)
                .Include(e => e.KeyUseNavigation)
                .Where(e => e.ShortTitle != null && e.ShortTitle.NationalShortTitle == nationalShortTitle)
                .OrderBy(e => e.EffectiveDate)
                .Select(e => new EditionDetailModel
                {
                    EditionId = e.EditionId,
                    EditionName = e.EditionName,
                    ALC = e.ALC,
                    Classification = e.ClassificationNavigation != null ? e.ClassificationNavigation.Name : "Unknown",
                    ClassificationString = e.ClassificationNavigation != null ? e.ClassificationNavigation.Name : "Unknown",
                    EffectiveDate = e.EffectiveDate,
                    SupersessionDate = e.SupersessionDate,
                    NATOOwnership = e.NATOOwnership,
                    KeyUse = e.KeyUse,
                    KeyUseString = e.KeyUseNavigation != null ? e.KeyUseNavigation.Name : "Unknown",
                    SupersessionDuration = e.SupersessionDuration,
                    SupersessionUnits = e.SupersessionUnits,
                    CryptoDuration = e.CryptoDuration,
                    CryptoUnits = e.CryptoUnits,
                    Register = 0,
                    ShortTitleId = e.ShortTitleId
                })
                .ToList();

            return editions;
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to load editions for short title {nationalShortTitle}", ex);
        }
    }
    
    // Alternative method using short title ID instead of national short title string
    public List<EditionDetailModel> GetEditionsForShortTitleById(int shortTitleId)
    {
        try
        {
            using var context = new KeyContext();

            // This matches on the foreign key alone and maps Classification through the fixed
            // switch in GetClassificationString instead of the classification table, so an ID
            // outside 0 to 5 yields "UNKNOWN". KeyUseString and ClassificationString keep their
            // model defaults.
            var editions = context.Editions
                .Where(e => e.ShortTitleId == shortTitleId)
                .OrderBy(e => e.EffectiveDate)
                .Select(e => new EditionDetailModel
                {
                    EditionId = e.EditionId,
                    EditionName = e.EditionName,
                    ALC = e.ALC,
                    Classification = GetClassificationString(e.Classification),
                    EffectiveDate = e.EffectiveDate,
                    SupersessionDate = e.SupersessionDate,
                    NATOOwnership = e.NATOOwnership,
                    KeyUse = e.KeyUse,
                    SupersessionDuration = e.SupersessionDuration,
                    SupersessionUnits = e.SupersessionUnits,
                    CryptoDuration = e.CryptoDuration,
                    CryptoUnits = e.CryptoUnits,
                    Register = 0,
                    ShortTitleId = e.ShortTitleId
                })
                .ToList();

            return editions;
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to load editions for short title ID {shortTitleId}", ex);
        }
    }

    public List<ShortTitleSummaryModel> GetShortTitleSummariesByMaterialType(int? materialType)
    {
        // A null materialType returns every summary. Otherwise a summary is kept only when its
        // group's first-row material type equals the value.
        var allSummaries = GetShortTitleSummaries();
        
        if (materialType.HasValue)
        {
            allSummaries = allSummaries
                .Where(st => st.MaterialType == materialType.Value)
                .ToList();
        }
        
        return allSummaries;
    }

    public List<ShortTitleSummaryModel> SearchShortTitles(string searchText)
    {
        // Null, empty or whitespace-only text returns the full list, so an empty search shows
        // everything.
        if (string.IsNullOrWhiteSpace(searchText))
            return GetShortTitleSummaries();

        var allSummaries = GetShortTitleSummaries();
        // Both sides are lowered with the current culture, giving a case-insensitive substring
        // match. A summary is kept when any one of title, classification name or material type
        // name contains the text.
        var lowerSearchText = searchText.ToLower();

        return allSummaries
            .Where(st => 
                st.ShortTitle.ToLower().Contains(lowerSearchText) ||
                st.Classification.ToLower().Contains(lowerSearchText) ||
                st.MaterialTypeDisplay.ToLower().Contains(lowerSearchText))
            .ToList();
    }

    // ==================== HELPER METHODS ====================

    private string GetMaterialTypeDisplay(int materialType)
    {
        try
        {
            // Opens its own context per call; a missing row and any exception both give "Unknown".
            using var context = new KeyContext();
            var materialTypeEntity = context.MaterialTypes.FirstOrDefault(mt => mt.MaterialTypeId == materialType);
            return materialTypeEntity?.Name ?? "Unknown";
        }
        catch (Exception)
        {
            return "Unknown";
        }
    }

    private string GetClassificationDisplay(int classification)
    {
        try
        {
            // Used by the classification fallback. It returns "Unknown" both when no row has the
            // ID and when the query throws, so the caller never sees an error.
            using var context = new KeyContext();
            var classificationEntity = context.Classifications.FirstOrDefault(c => c.ClassificationId == classification);
            return classificationEntity?.Name ?? "Unknown";
        }
        catch (Exception)
        {
            return "Unknown";
        }
    }

    // ==================== CLASSIFICATION CONVERSION METHODS ====================

    /// <summary>
    /// Converts classification ID to string representation
    /// </summary>
    private static string GetClassificationString(int classification)
    {
        // NA=0, Unclass=1, Confidential=2, Secret=3, TopSecret=4, Restricted=5
        return classification switch
        {
            0 => "NA",
            1 => "Unclassified",
            2 => "Confidential", 
            3 => "Secret",
            4 => "Top Secret",
            5 => "Restricted",
            _ => "UNKNOWN"
        };
    }

    // ==================== DATE AND CLASSIFICATION HELPERS ====================

    /// <summary>
    /// Gets the earliest effective date from a collection of editions
    /// </summary>
    private string GetFirstEffectiveDate(IEnumerable<Edition> editions)
    {
        if (!editions.Any())
            return "N/A";

        var dates = editions
            .Where(e => !string.IsNullOrEmpty(e.EffectiveDate))
            .Select(e => e.EffectiveDate)
            .ToList();

        if (!dates.Any())
            return "N/A";

        // Convert to DateTime for proper comparison
        var parsedDates = dates
            .Where(date => DateTime.TryParse(date, out _))
            .Select(date => DateTime.Parse(date))
            .ToList();

        // Results fall into three cases. No editions, or no non-empty dates, give "N/A". Dates
        // that are present but unparseable give the first raw string unchanged. For example, with
        // three editions where one date is empty and one is unparseable, only the remaining date
        // is parsed and returned as yyyy-MM-dd.
        if (!parsedDates.Any())
            return dates.First(); // If parsing fails, return first string

        // DateTime.TryParse and Parse use the current culture, so which strings parse, and how day
        // and month are read, depend on the machine's culture settings.
        return parsedDates.Min().ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Gets the latest supersession date from a collection of editions
    /// </summary>
    private string GetLastSupersessionDate(IEnumerable<Edition> editions)
    {
        if (!editions.Any())
            return "N/A";

        var dates = editions
            .Where(e => !string.IsNullOrEmpty(e.SupersessionDate))
            .Select(e => e.SupersessionDate)
            .ToList();

        if (!dates.Any())
            return "N/A";

        // Convert to DateTime for proper comparison
        var parsedDates = dates
            .Where(date => DateTime.TryParse(date, out _))
            .Select(date => DateTime.Parse(date))
            .ToList();

        // This mirrors GetFirstEffectiveDate but takes the maximum. When no string parses, it
        // returns the last non-empty raw string in edition order.
        if (!parsedDates.Any())
            return dates.Last(); // If parsing fails, return last string

        return parsedDates.Max().ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Gets the latest classification display name from editions
    /// Returns classification name (e.g., "Top Secret") instead of numeric ID
    /// </summary>
    private string GetLatestClassificationDisplay(IEnumerable<Edition> editions)
    {
        if (!editions.Any())
            return "N/A";

        // Get the edition with the latest effective date
        var latestEdition = editions
            .Where(e => !string.IsNullOrEmpty(e.EffectiveDate))
            .OrderByDescending(e => 
                DateTime.TryParse(e.EffectiveDate, out var date) 
                    ? date 
                    : DateTime.MinValue)
            .FirstOrDefault();

        // Unparseable non-empty dates sort as DateTime.MinValue, so such an edition is picked only
        // when no date parses. The fallback below is reached only when every edition has an empty
        // or null EffectiveDate.
        if (latestEdition != null)
        {
            // The name comes from the included navigation, so a missing classification row gives
            // "Unknown" without another query.
            return latestEdition.ClassificationNavigation?.Name ?? "Unknown";
        }

        // Fallback: return the highest classification value found
        var classifications = editions.Select(e => e.Classification).ToList();
        // The fallback orders IDs by ClassificationRank and resolves the winner with a database
        // lookup. For IDs 2 and 5, ranks 3 and 2 make 2 the result.
        if (classifications.Any())
        {
            // The most restrictive level is taken by rank, not by numeric ID, since 5 is Restricted.
            return GetClassificationDisplay(classifications.OrderByDescending(ClassificationRank).First());
        }

        return "N/A";
    }

    /// <summary>
    /// Ranks a classification ID from least to most restrictive
    /// </summary>
    private static int ClassificationRank(int classification)
    {
        // Unrecognised IDs rank -1, below NA, so they win only when no known ID is present.
        return classification switch
        {
            0 => 0,
            1 => 1,
            5 => 2,
            2 => 3,
            3 => 4,
            4 => 5,
            _ => -1
        };
    }

    /// <summary>
    /// Gets the latest classification as a string representation
    /// </summary>
    private string GetLatestClassification(IEnumerable<Edition> editions)
    {
        if (!editions.Any())
            return "N/A";

        // Get the edition with the latest effective date
        var latestEdition = editions
            .Where(e => !string.IsNullOrEmpty(e.EffectiveDate))
            .OrderByDescending(e => 
                DateTime.TryParse(e.EffectiveDate, out var date) 
                    ? date 
                    : DateTime.MinValue)
            .FirstOrDefault();

        if (latestEdition != null)
        {
            // The edition is chosen the same way as in GetLatestClassificationDisplay, but it is
            // converted through the fixed switch rather than the table name.
            return GetClassificationString(latestEdition.Classification);
        }

        // Fallback: return the highest classification value found
        var classifications = editions.Select(e => e.Classification).ToList();
        if (classifications.Any())
        {
            // This fallback takes the largest numeric ID directly, so for IDs 2 and 5 it returns
            // "Restricted".
            return GetClassificationString(classifications.Max());
        }

        return "N/A";
    }
}
