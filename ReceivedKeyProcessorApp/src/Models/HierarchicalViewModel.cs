using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;

namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// Short title → edition → segment tree for the enhanced hierarchical database controls, loaded
/// through the context the control hands in.
/// </summary>
public partial class HierarchicalViewModel : ObservableObject
{
    /// <summary>
    /// Owned by the control that passed it in. This class never disposes it.
    /// </summary>
    private readonly KeyContext _context;

    public ObservableCollection<ShortTitleHierarchyItem> ShortTitles { get; } = new();

    [ObservableProperty]
    private ShortTitleHierarchyItem? _selectedShortTitle;

    [ObservableProperty]
    private EditionDisplayModel? _selectedEdition;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    public HierarchicalViewModel(KeyContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The Include chain brings in the related rows with the short titles, so the mapping below
    /// reads navigations without further queries. Each call rebuilds the whole tree.
    /// </summary>
    public async Task LoadHierarchicalDataAsync()
    {
        StatusMessage = "Loading...";

        // No tracking, so a refresh through the same context reads the rows as they are now.
        var shortTitles = await _context.ShortTitles
            .AsNoTracking()
            .Include(st => st.MaterialTypeNavigation)
            .Include(st => st.Edition).ThenInclude(e => e.ClassificationNavigation)
            .Include(st => st.Edition).ThenInclude(e => e.KeyUseNavigation)
            .Include(st => st.Edition).ThenInclude(e => e.Segment).ThenInclude(s => s.KeyTypeNavigation)
            .OrderBy(st => st.NationalShortTitle)
            .ToListAsync();

        // The list is cleared only after the query finishes. While loading, the old tree stays in
        // place. If the query throws, the old items remain and the status stays "Loading...".
        ShortTitles.Clear();
        foreach (var st in shortTitles)
        {
            // Editions are ordered by the value EditionSequencing gives their names rather than
            // alphabetically, and segments are ordered by number. A missing lookup shows as
            // "Unknown".
            ShortTitles.Add(new ShortTitleHierarchyItem
            {
                ShortTitleId = st.ShortTitleId,
                NationalShortTitle = st.NationalShortTitle,
                MaterialTypeDisplay = st.MaterialTypeNavigation?.Name ?? "Unknown",
                Editions = new ObservableCollection<EditionDisplayModel>(st.Edition
                    .OrderBy(e => Services.EditionSequencing.NameToValue(e.EditionName))
                    .Select(e => new EditionDisplayModel
                    {
                        EditionId = e.EditionId,
                        ShortTitleId = e.ShortTitleId,
                        EditionName = e.EditionName,
                        ALC = e.ALC,
                        Classification = e.Classification,
                        ClassificationString = e.ClassificationNavigation?.Name ?? "Unknown",
                        NATOOwnership = e.NATOOwnership,
                        KeyUse = e.KeyUse,
                        KeyUseString = e.KeyUseNavigation?.Name ?? "Unknown",
                        EffectiveDate = e.EffectiveDate,
                        SupersessionDate = e.SupersessionDate,
                        SupersessionDuration = e.SupersessionDuration,
                        SupersessionUnits = e.SupersessionUnits,
                        CryptoDuration = e.CryptoDuration,
                        CryptoUnits = e.CryptoUnits,
                        Register = e.Register,
                        Segments = e.Segment.OrderBy(s => s.Number).Select(s => s.ToDisplayModel()).ToList()
                    }))
            });
        }

        // Only short titles are counted, not editions or segments.
        StatusMessage = $"Loaded {ShortTitles.Count} short titles";
    }

    /// <summary>
    /// A refresh is the same full reload.
    /// </summary>
    public Task RefreshDataAsync() => LoadHierarchicalDataAsync();
}

/// <summary>A short title node of the hierarchical tree, with its editions below it.</summary>
public partial class ShortTitleHierarchyItem : ObservableObject
{
    public int ShortTitleId { get; set; }
    public string NationalShortTitle { get; set; } = string.Empty;
    public string MaterialTypeDisplay { get; set; } = string.Empty;
    public ObservableCollection<EditionDisplayModel> Editions { get; set; } = new();

    [ObservableProperty]
    private bool _isExpanded;
}
