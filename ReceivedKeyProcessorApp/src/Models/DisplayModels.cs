using CommunityToolkit.Mvvm.ComponentModel;

namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// A short title as the key browser controls show it: display text for its lookups, counts, and
/// its editions as display models.
/// </summary>
public partial class ShortTitleDisplayModel : ObservableObject
{
    public int ShortTitleId { get; set; }
    public string ShortTitle { get; set; } = string.Empty;
    public string NationalShortTitle { get; set; } = string.Empty;
    public int MaterialType { get; set; }
    public string MaterialTypeDisplay { get; set; } = string.Empty;
    public string Classification { get; set; } = string.Empty;
    public string ClassificationString { get; set; } = string.Empty;
    public int NumberOfEditions { get; set; }
    public int EditionCount { get; set; }
    public int NumberOfKeys { get; set; }
    public int KeyId { get; set; }
    public string EffectiveDate { get; set; } = string.Empty;
    public string LastSupersessionDate { get; set; } = string.Empty;
    public List<EditionDisplayModel> Editions { get; set; } = new();

    /// <summary>
    /// The generated IsExpanded property raises change notifications, so expansion can be bound two
    /// ways. The other properties here do not notify.
    /// </summary>
    [ObservableProperty]
    private bool _isExpanded;
}

/// <summary>
/// An edition with the names of its classification and key use, and its segments as display
/// models.
/// </summary>
public partial class EditionDisplayModel : ObservableObject
{
    public int EditionId { get; set; }
    public int ShortTitleId { get; set; }
    public string EditionName { get; set; } = string.Empty;
    public int ALC { get; set; }
    public int Classification { get; set; }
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
    public string PublicationDate { get; set; } = string.Empty;
    public string Publisher { get; set; } = string.Empty;
    public string ISBN { get; set; } = string.Empty;
    public List<SegmentDisplayModel> Segments { get; set; } = new();

    /// <summary>
    /// As on the short title model, only IsExpanded notifies. Changing any other property after
    /// binding leaves the view as it was.
    /// </summary>
    [ObservableProperty]
    private bool _isExpanded;
}

/// <summary>A segment with the name of its key type, for grids and trees.</summary>
public class SegmentDisplayModel
{
    /// <summary>
    /// A plain class without change notification, so values are read when the row is bound.
    /// </summary>
    public int SegmentId { get; set; }
    public int EditionId { get; set; }
    public int UID { get; set; }
    public string? SegmentName { get; set; }
    public string? SegmentType { get; set; }
    public int KeySource { get; set; }
    public int KeyStatus { get; set; }
    public int KeyType { get; set; }
    public string? KeyTypeString { get; set; }
    public int Number { get; set; }
    public string? SegmentEffectiveDate { get; set; }
    public string? SegmentExpirationDate { get; set; }
    public string? TextID { get; set; }
    public int EncryptorSegment { get; set; }
    public int EncryptedKeySize { get; set; }
    public string? EncryptedKey { get; set; }
    public string? ContentEncoding { get; set; }
    public int EncryptionType { get; set; }
    public byte[]? SegmentHash { get; set; }
    public int StartPage { get; set; }
    public int EndPage { get; set; }
}

/// <summary>
/// SegmentName comes from the number, so Number 3 gives "Segment 3". SegmentType and KeyTypeString
/// both carry the key type name. StartPage and EndPage are not set here and stay 0.
/// </summary>
public static class SegmentDisplayModelExtensions
{
    /// <summary>
    /// The key type name comes from the loaded KeyTypeNavigation, "Unknown" when it is not loaded.
    /// </summary>
    public static SegmentDisplayModel ToDisplayModel(this Domain.Models.Segment segment) => new()
    {
        SegmentId = segment.SegmentId,
        EditionId = segment.EditionId,
        UID = segment.UID,
        SegmentName = $"Segment {segment.Number}",
        SegmentType = segment.KeyTypeNavigation?.Name ?? "Unknown",
        KeySource = segment.KeySource,
        KeyStatus = segment.KeyStatus,
        KeyType = segment.KeyType,
        KeyTypeString = segment.KeyTypeNavigation?.Name ?? "Unknown",
        Number = segment.Number,
        SegmentEffectiveDate = segment.SegmentEffectiveDate,
        SegmentExpirationDate = segment.SegmentExpirationDate,
        TextID = segment.TextID,
        EncryptorSegment = segment.EncryptorSegment,
        EncryptedKeySize = segment.EncryptedKeySize,
        EncryptedKey = segment.EncryptedKey,
        ContentEncoding = segment.ContentEncoding,
        EncryptionType = segment.EncryptionType,
        SegmentHash = segment.SegmentHash
    };
}
