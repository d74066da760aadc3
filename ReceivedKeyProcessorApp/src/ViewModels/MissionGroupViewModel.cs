using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// One mission group of the mission plan: the short titles and editions of the keys it loads
/// (BTEK, WKEK/WBKEK, KS0 and the AN/PRC-161 MKEK, EFEK and GPS), its dates, encryption type and
/// the WIIs and CVLLs its BTEK tags are fanned out to. Each change re-checks the parent's plan.
/// </summary>
public partial class MissionGroupViewModel : ObservableObject, IDisposable
{
    private const string DateFormat = "MM/dd/yyyy";

    public MissionPlanViewModel? ParentViewModel { get; }

    [ObservableProperty] private int _groupNumber;
    [ObservableProperty] private string _headerText = string.Empty;

    [ObservableProperty] private ShortTitle? _bTEKShortTitle;
    [ObservableProperty] private Edition? _bTEKEdition;
    [ObservableProperty] private ObservableCollection<Edition> _bTEKEditions = new();
    [ObservableProperty] private ShortTitle? _wKEKShortTitle;
    [ObservableProperty] private Edition? _wKEKEdition;
    [ObservableProperty] private ObservableCollection<Edition> _wKEKEditions = new();
    [ObservableProperty] private ShortTitle? _kS0ShortTitle;
    [ObservableProperty] private Edition? _kS0Edition;
    [ObservableProperty] private ObservableCollection<Edition> _kS0Editions = new();
    [ObservableProperty] private ShortTitle? _mKEKShortTitle;
    [ObservableProperty] private Edition? _mKEKEdition;
    [ObservableProperty] private ObservableCollection<Edition> _mKEKEditions = new();
    [ObservableProperty] private ShortTitle? _eFEKShortTitle;
    [ObservableProperty] private Edition? _eFEKEdition;
    [ObservableProperty] private ObservableCollection<Edition> _eFEKEditions = new();
    [ObservableProperty] private ShortTitle? _gPSShortTitle;
    [ObservableProperty] private Edition? _gPSEdition;
    [ObservableProperty] private ObservableCollection<Edition> _gPSEditions = new();

    /// <summary>MM/dd/yyyy; the end date is the last day of the start date's month.</summary>
    [ObservableProperty] private string? _startDate = string.Empty;
    [ObservableProperty] private string? _endDate = string.Empty;
    [ObservableProperty] private IEncryption? _encryptionType;

    /// <summary>The WII typed for adding, and the one a tag takes when no WII is given.</summary>
    [ObservableProperty] private string? _wIIValue;
    /// <summary>The CVLL picked for adding, and the one a tag takes when no CVLL is given.</summary>
    [ObservableProperty] private string? _missionCVLL;
    public ObservableCollection<string> WIISelection { get; } = new();
    public ObservableCollection<string> CVLLSelection { get; } = new();

    /// <summary>The BTEK segments written: from the start date's day, one a day to the end date.</summary>
    [ObservableProperty] private int _bTEKSegmentStartDay = 1;
    [ObservableProperty] private int _bTEKSegmentCount;
    [ObservableProperty] private int _wKEKSegmentCount;
    [ObservableProperty] private byte[]? _gPSData;

    [ObservableProperty] private bool _isKS0Visible;
    [ObservableProperty] private bool _isANPRC161SpecificVisible;
    [ObservableProperty] private string _wKEKLabel = "WKEK / WBKEK:";
    [ObservableProperty] private string _mKEKStatusText = string.Empty;
    [ObservableProperty] private bool _hasDuplicateIdentityWarning;
    [ObservableProperty] private string _duplicateIdentityWarning = string.Empty;

    public MissionGroupViewModel(MissionPlanViewModel parent)
    {
        ParentViewModel = parent;
        EncryptionType = parent?.EncryptionType;
        WIISelection.CollectionChanged += Selection_CollectionChanged;
        CVLLSelection.CollectionChanged += Selection_CollectionChanged;
    }

    /// <summary>A group as it was saved: the ids are looked up in the parent's pick lists.</summary>
    public MissionGroupViewModel(MissionPlanViewModel parent, MissionPlanGroup group) : this(parent)
    {
        BTEKShortTitle = parent.BTEKShortTitles.FirstOrDefault(s => s.ShortTitleId == group.BTEKShortTitleId);
        BTEKEdition = BTEKEditions.FirstOrDefault(e => e.EditionId == group.BTEKEditionId);
        WKEKShortTitle = parent.WKEKShortTitles.FirstOrDefault(s => s.ShortTitleId == group.WKEKShortTitleId);
        WKEKEdition = WKEKEditions.FirstOrDefault(e => e.EditionId == group.WKEKEditionId);
        KS0ShortTitle = parent.KS0ShortTitles.FirstOrDefault(s => s.ShortTitleId == group.KS0ShortTitleId);
        KS0Edition = KS0Editions.FirstOrDefault(e => e.EditionId == group.KS0EditionId);
        MKEKShortTitle = parent.MKEKShortTitles.FirstOrDefault(s => s.ShortTitleId == group.MKEKShortTitleId);
        MKEKEdition = MKEKEditions.FirstOrDefault(e => e.EditionId == group.MKEKEditionId);
        EFEKShortTitle = parent.EFEKShortTitles.FirstOrDefault(s => s.ShortTitleId == group.EFEKShortTitleId);
        EFEKEdition = EFEKEditions.FirstOrDefault(e => e.EditionId == group.EFEKEditionId);
        GPSShortTitle = parent.GPSShortTitles.FirstOrDefault(s => s.ShortTitleId == group.GPSShortTitleId);
        GPSEdition = GPSEditions.FirstOrDefault(e => e.EditionId == group.GPSEditionId);
        GPSData = group.GPSData;
        EncryptionType = parent.Encryption.FirstOrDefault(e => e.Name == group.EncryptionType) ?? EncryptionType;
        StartDate = group.StartDate;
        EndDate = group.EndDate;
        MissionCVLL = group.MissionCVLL;
        foreach (var wii in group.GetWiiValueList())
            WIISelection.Add(wii);
        foreach (var cvll in group.GetCvllValueList())
            CVLLSelection.Add(cvll);
        RecalculateSegmentCounts();
    }

    /// <summary>The row that SerializeService saves for this group.</summary>
    public MissionPlanGroup GetMissionPlanGroup() => new()
    {
        BTEKShortTitleId = BTEKShortTitle?.ShortTitleId ?? 0,
        BTEKEditionId = BTEKEdition?.EditionId ?? 0,
        WKEKShortTitleId = WKEKShortTitle?.ShortTitleId ?? 0,
        WKEKEditionId = WKEKEdition?.EditionId ?? 0,
        KS0ShortTitleId = KS0ShortTitle?.ShortTitleId,
        KS0EditionId = KS0Edition?.EditionId,
        MKEKShortTitleId = MKEKShortTitle?.ShortTitleId,
        MKEKEditionId = MKEKEdition?.EditionId,
        EFEKShortTitleId = EFEKShortTitle?.ShortTitleId,
        EFEKEditionId = EFEKEdition?.EditionId,
        GPSShortTitleId = GPSShortTitle?.ShortTitleId,
        GPSEditionId = GPSEdition?.EditionId,
        GPSData = GPSData,
        WiiValues = string.Join(",", WIISelection),
        CvllValues = string.Join(",", CVLLSelection),
        // The table holds these columns as NOT NULL.
        MissionCVLL = MissionCVLL ?? CVLLSelection.FirstOrDefault() ?? string.Empty,
        EncryptionType = EncryptionType?.Name ?? string.Empty,
        StartDate = StartDate ?? string.Empty,
        EndDate = EndDate ?? string.Empty,
    };

    /// <summary>
    /// A start date that is missing or outside the BTEK edition's month becomes the edition's
    /// effective date; the end date then follows the start date.
    /// </summary>
    public void CalculateDatesFromEditions()
    {
        var effective = FDUExportService.ParseSegmentDate(BTEKEdition?.EffectiveDate);
        if (effective != null && (!DateTime.TryParse(StartDate, out var start)
                                  || start.Year != effective.Value.Year || start.Month != effective.Value.Month))
            StartDate = effective.Value.ToString(DateFormat);
        EndDate = EndOfMonth(StartDate);
    }

    /// <summary>The BTEK segments from the start day to the end date, and the WKEK edition's segments.</summary>
    public void RecalculateSegmentCounts()
    {
        var btekSegments = BTEKEdition?.Segment?.Count ?? 0;
        BTEKSegmentStartDay = DateTime.TryParse(StartDate, out var start) ? start.Day : 1;
        BTEKSegmentCount = DateTime.TryParse(EndDate, out var end) && end >= start
            ? (end - start).Days + 1
            : Math.Max(0, btekSegments - BTEKSegmentStartDay + 1);
        WKEKSegmentCount = WKEKEdition?.Segment?.Count ?? 0;
    }

    /// <summary>One line for each selected edition whose effective date is missing or unreadable.</summary>
    public List<string> GetMissingEffectiveDates()
    {
        var selected = new (string KeyType, ShortTitle? ShortTitle, Edition? Edition)[]
        {
            ("BTEK", BTEKShortTitle, BTEKEdition), ("WKEK", WKEKShortTitle, WKEKEdition), ("KS0", KS0ShortTitle, KS0Edition),
            ("MKEK", MKEKShortTitle, MKEKEdition), ("EFEK", EFEKShortTitle, EFEKEdition), ("GPS", GPSShortTitle, GPSEdition),
        };
        return selected
            .Where(s => s.Edition != null && FDUExportService.ParseSegmentDate(s.Edition.EffectiveDate) == null)
            .Select(s => $"{s.KeyType} {s.ShortTitle?.NationalShortTitle} edition {s.Edition!.EditionName}")
            .ToList();
    }

    public void Dispose()
    {
        WIISelection.CollectionChanged -= Selection_CollectionChanged;
        CVLLSelection.CollectionChanged -= Selection_CollectionChanged;
    }

    [RelayCommand]
    private void AddWii()
    {
        var wii = WIIValue?.Trim().ToUpperInvariant();
        if (!string.IsNullOrEmpty(wii) && !WIISelection.Contains(wii))
            WIISelection.Add(wii);
    }

    [RelayCommand]
    private void RemoveWii(string? wii) => WIISelection.Remove(wii ?? string.Empty);

    [RelayCommand]
    private void AddCvll()
    {
        if (!string.IsNullOrEmpty(MissionCVLL) && !CVLLSelection.Contains(MissionCVLL))
            CVLLSelection.Add(MissionCVLL);
    }

    [RelayCommand]
    private void RemoveCvll(string? cvll) => CVLLSelection.Remove(cvll ?? string.Empty);

    /// <summary>The operator's Continue once the radio has taken the MKEK: the send goes on.</summary>
    [RelayCommand]
    private void ContinueAfterMKEK()
    {
        MKEKStatusText = "Loaded";
        ParentViewModel?.OnMKEKLoaded(this);
    }

    partial void OnBTEKShortTitleChanged(ShortTitle? value) => BTEKEditions = EditionsOf(ParentViewModel?.BTEKStartEditions, value, BTEKEdition, e => BTEKEdition = e);
    partial void OnWKEKShortTitleChanged(ShortTitle? value) => WKEKEditions = EditionsOf(ParentViewModel?.WKEKEditions, value, WKEKEdition, e => WKEKEdition = e);
    partial void OnKS0ShortTitleChanged(ShortTitle? value) => KS0Editions = EditionsOf(ParentViewModel?.KS0Editions, value, KS0Edition, e => KS0Edition = e);
    partial void OnMKEKShortTitleChanged(ShortTitle? value) => MKEKEditions = EditionsOf(ParentViewModel?.MKEKEditions, value, MKEKEdition, e => MKEKEdition = e);
    partial void OnEFEKShortTitleChanged(ShortTitle? value) => EFEKEditions = EditionsOf(ParentViewModel?.EFEKEditions, value, EFEKEdition, e => EFEKEdition = e);
    partial void OnGPSShortTitleChanged(ShortTitle? value) => GPSEditions = EditionsOf(ParentViewModel?.GPSEditions, value, GPSEdition, e => GPSEdition = e);

    /// <summary>A newly picked BTEK edition starts the group on its effective date.</summary>
    partial void OnBTEKEditionChanged(Edition? value)
    {
        if (FDUExportService.ParseSegmentDate(value?.EffectiveDate) is DateTime effective)
            StartDate = effective.ToString(DateFormat);
        RecalculateSegmentCounts();
    }

    partial void OnStartDateChanged(string? value)
    {
        EndDate = EndOfMonth(value);
        RecalculateSegmentCounts();
    }

    /// <summary>Every change to what the plan checks re-runs the parent's checks.</summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName is not (nameof(HasDuplicateIdentityWarning) or nameof(DuplicateIdentityWarning)
            or nameof(MKEKStatusText) or nameof(HeaderText) or nameof(WIIValue)))
            ParentViewModel?.RevalidateExecuteEnabled();
    }

    private void Selection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => ParentViewModel?.RevalidateExecuteEnabled();

    /// <summary>The editions of the short title among the parent's list for the key type; a picked
    /// edition of another short title is cleared.</summary>
    private static ObservableCollection<Edition> EditionsOf(IEnumerable<Edition>? editions, ShortTitle? shortTitle, Edition? picked, Action<Edition?> setPicked)
    {
        var list = new ObservableCollection<Edition>((editions ?? Enumerable.Empty<Edition>())
            .Where(e => shortTitle != null && e.ShortTitleId == shortTitle.ShortTitleId));
        if (picked != null && !list.Contains(picked))
            setPicked(null);
        return list;
    }

    private static string EndOfMonth(string? date) => DateTime.TryParse(date, out var d)
        ? new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)).ToString(DateFormat)
        : string.Empty;
}
