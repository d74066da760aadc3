using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// One short title name with its counts and date range, as ShortTitleDataService summarises it
/// and ExportService writes it.
/// </summary>
public class ShortTitleSummaryModel
{
    public int ShortTitleId { get; set; }
    public string ShortTitle { get; set; } = string.Empty;
    public int MaterialType { get; set; }
    public string MaterialTypeDisplay { get; set; } = string.Empty;
    public string Classification { get; set; } = string.Empty;
    public int NumberOfEditions { get; set; }
    public int NumberOfKeys { get; set; }
    public string FirstEffectiveDate { get; set; } = string.Empty;
    public string LastSupersessionDate { get; set; } = string.Empty;
    public List<EditionDetailModel>? Editions { get; set; }
}

/// <summary>An edition with its classification and key use as text.</summary>
public class EditionDetailModel
{
    public int EditionId { get; set; }
    public int ShortTitleId { get; set; }
    public string EditionName { get; set; } = string.Empty;
    public int ALC { get; set; }
    public string Classification { get; set; } = string.Empty;
    public string ClassificationString { get; set; } = string.Empty;
    public int NATOOwnership { get; set; }
    public int KeyUse { get; set; }
    public string KeyUseString { get; set; } = string.Empty;
    public string EffectiveDate { get; set; } = string.Empty;
    public string SupersessionDate { get; set; } = string.Empty;
    public string SupersessionDuration { get; set; } = string.Empty;
    public int SupersessionUnits { get; set; }
    public string CryptoDuration { get; set; } = string.Empty;
    public int CryptoUnits { get; set; }
    public int Register { get; set; }

    /// <summary>The ownership name of the Ownerships seed rows, e.g. "NATO_REL".</summary>
    public string NATOOwnershipDisplay => ((OwnershipType)NATOOwnership).ToString();

    public string KeyUseDisplay => KeyUseString;
}
