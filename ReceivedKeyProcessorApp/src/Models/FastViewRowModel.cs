using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// One row of the flattened key tree in FastHierarchicalDatabaseControl: a short title, an
/// edition, a segment, or the column header above a group of children.
/// </summary>
public partial class FastViewRowModel : ObservableObject
{
    public ItemType Type { get; set; }

    /// <summary>0 for short titles, 1 for editions and their header, 2 for segments and theirs.</summary>
    public int Level { get; set; }

    /// <summary>The id of the row's entity; -1 for header rows.</summary>
    public int Id { get; set; }

    public DomainRefs? Refs { get; set; }
    public List<FastViewRowModel> Children { get; } = new();
    public bool HasLoadedChildren { get; set; }

    [ObservableProperty]
    private bool _isExpanded;

    // Short title row
    public string ShortTitleName { get; set; } = string.Empty;
    public string MaterialTypeName { get; set; } = string.Empty;
    public string? UniformKeyTypeName { get; set; }
    public int EditionCount { get; set; }
    public int SegmentCount { get; set; }

    // Edition row
    public string EditionName { get; set; } = string.Empty;
    public int ALC { get; set; }
    public int Classification { get; set; }
    public string ClassificationString { get; set; } = string.Empty;
    public string OwnershipString { get; set; } = string.Empty;
    public string KeyUseString { get; set; } = string.Empty;
    public int Register { get; set; }

    [ObservableProperty]
    private string _effectiveDate = string.Empty;

    [ObservableProperty]
    private string _supersessionDate = string.Empty;

    // Segment row
    public int Number { get; set; }
    public int UID { get; set; }
    public string KeyTypeString { get; set; } = string.Empty;
    public string KeyStatusString { get; set; } = string.Empty;
    public string TextID { get; set; } = string.Empty;
    public int EncryptedKeySize { get; set; }

    [ObservableProperty]
    private string _segmentEffectiveDate = string.Empty;

    [ObservableProperty]
    private string _segmentExpirationDate = string.Empty;
}

/// <summary>The entities a row stands for; the entities above it are filled in too.</summary>
public class DomainRefs
{
    public ShortTitle? ShortTitle { get; set; }
    public Edition? Edition { get; set; }
    public Segment? Segment { get; set; }
}
