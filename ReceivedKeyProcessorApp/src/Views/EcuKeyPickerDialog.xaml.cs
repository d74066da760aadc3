using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.Domain.Entities;
using ReceivedKeyProcessorApp.ViewModels;
using ReceivedKeyProcessorApp.Helpers;

namespace ReceivedKeyProcessorApp.Views;

/// <summary>
/// Pick the scope for one imported key — short title, edition(s), segment(s).
///
/// Each filter (edition, segment) has an "All" option; with exactly one edition
/// selected the segment list narrows to that edition's segments.
/// </summary>
public partial class EcuKeyPickerDialog : Window
{
    public EcuKeySelection Selection { get; private set; } = new();

    private readonly List<EcuKeyChoice> _allKeys;
    private List<string>? _pendingEditionNames;
    private List<int>? _pendingSegmentNumbers;
    private List<CheckItem> _editionItems = new();
    private List<CheckItem> _segmentItems = new();

    // In kek-mode the dialog picks the KEK (not the edition/segment scope): the
    // short title is the combo's value, the KEK list (ShortTitle + edition +
    // segment) is shown in the same place as the editions, and the title/header
    // reads "Associate KEK".
    private readonly bool _kekMode;

    public EcuKeyPickerDialog(List<EcuKeyChoice> allKeys, EcuKeySelection? current, bool kekMode = false)
    {
        InitializeComponent();
        DialogTheming.Apply(this);
        _kekMode = kekMode;
        if (kekMode)
        {
            Title                       = "Associate KEK";
            HeaderText.Text             = "Select the KEK to associate with the location's key (one edition, one segment)";
            EditionsHeader.Visibility   = Visibility.Collapsed;
            AllEditionsBox.Visibility   = Visibility.Collapsed;
            EditionsBorder.Visibility   = Visibility.Collapsed;
            SegmentsHeader.Visibility   = Visibility.Collapsed;
            AllSegmentsBox.Visibility   = Visibility.Collapsed;
            SegmentsBorder.Visibility   = Visibility.Collapsed;
            EditionComboHeader.Visibility = Visibility.Visible;
            EditionCombo.Visibility     = Visibility.Visible;
            SegmentComboHeader.Visibility = Visibility.Visible;
            SegmentCombo.Visibility     = Visibility.Visible;
            // KEK candidate list: segment key type 2 rows, one per edition/segment.
            allKeys = allKeys.Where(k => k.SegmentKeyType == 2).ToList();
        }
        _allKeys = allKeys;

        foreach (var t in allKeys.Select(k => k.ShortTitle).Distinct())
            ShortTitleBox.Items.Add(t);

        // An empty or missing current selection falls back to the first short title; a restored
        // title not present in the list leaves the combo with nothing selected.
        if (current != null && !current.IsEmpty)
        {
            ShortTitleBox.SelectedItem = current.ShortTitle;
            RestoreSelection(current);
        }
        else if (ShortTitleBox.Items.Count > 0)
        {
            ShortTitleBox.SelectedItem = ShortTitleBox.Items[0];
        }

        // The handler is attached only after the initial selection is set, so restoring a title
        // does not clear the pending defaults through OnShortTitleChanged.
        ShortTitleBox.SelectionChanged += (_, _) => OnShortTitleChanged();
        // Runs once explicitly so the lists are built even when no short title exists or
        // SelectionChanged did not fire.
        RefreshEditions();
    }

    /// <summary>Capture the list's checks before populating, so RefreshEditions
    /// can tick the matching defaults and refresh the segments against them.</summary>
    private void RestoreSelection(EcuKeySelection current)
    {
        AllEditionsBox.IsChecked = current.AllEditions;
        AllSegmentsBox.IsChecked = current.AllSegments;
        _pendingEditionNames = current.EditionNames;
        _pendingSegmentNumbers = current.SegmentNumbers;
    }

    private string? SelectedShortTitle => ShortTitleBox.SelectedItem as string;

    private void OnShortTitleChanged()
    {
        // Defaults apply only to the first populate of the list; after that the
        // checks are the user's own, so a short title change starts at
        // "All editions" and refreshes segments.
        _pendingEditionNames = null;
        // Clearing both pending lists means a restored choice is applied only to the first build;
        // later rebuilds use only the current checks.
        _pendingSegmentNumbers = null;
        AllEditionsBox.IsChecked = true;
        RefreshEditions();
    }

    /// <summary>Rebuild the editions list (or KEK combo) for the selected short
    /// title, ticking the pending edition names, then refresh the segments.</summary>
    private void RefreshEditions()
    {
        // InitializeComponent raises Checked on AllEditionsBox while the XAML loads, before later
        // named elements are assigned, so this handler can run with fields still null; the guard
        // drops that call and the constructor's own RefreshEditions does the real first build.
        if (AllEditionsBox == null) return;   // early callback before InitializeComponent binds the list
        var allEditions = !_kekMode && AllEditionsBox.IsChecked == true;
        var editions = _allKeys.Where(k => k.ShortTitle == SelectedShortTitle)
                               .Select(k => k.Edition).Distinct().ToList();

        if (_kekMode)
        {
            EditionCombo.Items.Clear();
            foreach (var e in editions) EditionCombo.Items.Add(e);
            // KEK mode keeps only one edition, so only the first pending name counts; a name no
            // longer offered falls back to the first edition, or to no selection when the title
            // has none.
            var want = _pendingEditionNames?.FirstOrDefault();
            EditionCombo.SelectedItem = editions.Contains(want)
                ? want
                : (editions.Count > 0 ? editions[0] : null);
            return;
        }

        // A fresh list of rows is built each time, so any ticks made on the previous title's
        // editions are discarded.
        _editionItems = editions.Select(e => new CheckItem
        {
            Name      = e,
            IsChecked = allEditions || (_pendingEditionNames?.Contains(e) ?? false),
            IsEnabled = !allEditions   // ticked and locked while "All" governs
        }).ToList();
        // Without "All", keep at least one edition ticked.
        if (!allEditions && _editionItems.Count > 0 && !_editionItems.Any(i => i.IsChecked))
            _editionItems[0].IsChecked = true;
        EditionsList.ItemsSource = _editionItems;

        if (allEditions)
        {
            // Setting IsChecked here raises AllSegments_Changed, which already calls
            // RefreshSegments before the explicit call below.
            AllSegmentsBox.IsChecked = true;
            AllSegmentsBox.IsEnabled = false;   // "all" for all editions = no segment clause
        }
        else
        {
            AllSegmentsBox.IsEnabled = true;
        }

        RefreshSegments();
    }

    /// <summary>Rebuild the segments list for the selected short title: the
    /// ticked edition's segments when exactly one edition is ticked, otherwise
    /// an empty, disabled list with "All segments" forced on.</summary>
    private void RefreshSegments()
    {
        // Checked and Unchecked handlers fire while the XAML is still loading, so SegmentsList may
        // not be assigned yet; returning keeps that early call from throwing.
        if (AllSegmentsBox == null || SegmentsList == null) return;
        var allSegments = AllSegmentsBox.IsChecked == true;
        var checkedEditions = _editionItems.Where(e => e.IsChecked).Select(e => e.Name).ToList();
        var singleEdition   = checkedEditions.Count == 1 ? checkedEditions[0] : null;

        var segmentChoices = singleEdition == null ? new List<EcuKeyChoice>()
            : _allKeys.Where(k => k.ShortTitle == SelectedShortTitle && k.Edition == singleEdition)
                      .OrderBy(k => k.SegmentNumber).ToList();
        _segmentItems = segmentChoices.Select(s => new CheckItem
        {
            Name      = s.SegmentNumber.ToString(),
            IsChecked = allSegments || (_pendingSegmentNumbers?.Contains(s.SegmentNumber) ?? false),
            IsEnabled = !allSegments
        }).ToList();
        SegmentsList.ItemsSource = _segmentItems;
        // With zero or several editions ticked there are no segment rows; the list is disabled and
        // "All segments" is forced on and locked.
        SegmentsList.IsEnabled   = singleEdition != null;

        if (singleEdition == null)
        {
            AllSegmentsBox.IsChecked = true;    // not exactly one edition — no per-segment choice
            AllSegmentsBox.IsEnabled = false;
        }
        else
        {
            AllSegmentsBox.IsEnabled = AllEditionsBox.IsChecked != true;
        }
    }

    private void AllEditions_Changed(object sender, RoutedEventArgs e)
        => RefreshEditions();

    private void EditionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        => RefreshSegmentCombo();

    /// <summary>KEK-mode segment combo: the selected edition's KEK segments,
    /// keeping the selection that still exists.</summary>
    private void RefreshSegmentCombo()
    {
        if (SegmentCombo == null || EditionCombo == null) return;
        SegmentCombo.Items.Clear();
        var segments = _allKeys.Where(k => k.ShortTitle == SelectedShortTitle
                                        && k.Edition == EditionCombo.SelectedItem as string)
                               .OrderBy(k => k.SegmentNumber).ToList();
        foreach (var s in segments) SegmentCombo.Items.Add(s.SegmentNumber);
        // Only a restored selection with exactly one segment number names a combo default; with
        // none or several, a single candidate is still preselected, otherwise the combo stays
        // empty and Assign asks for a segment.
        var wanted = _pendingSegmentNumbers is { Count: 1 } ? (int?)_pendingSegmentNumbers[0] : null;
        if (wanted.HasValue && segments.Any(s => s.SegmentNumber == wanted))
            SegmentCombo.SelectedItem = wanted;
        else if (segments.Count == 1)
            SegmentCombo.SelectedItem = segments[0].SegmentNumber;
    }

    private void Item_Changed(object sender, RoutedEventArgs e)
        => RefreshSegments();

    private void AllSegments_Changed(object sender, RoutedEventArgs e)
        => RefreshSegments();

    private void Assign_Click(object sender, RoutedEventArgs e)
    {
        var shortTitle = SelectedShortTitle;
        if (string.IsNullOrEmpty(shortTitle))
        {
            MessageBox.Show("Select a short title.", "Missing Short Title", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (_kekMode)
        {
            // Exactly one edition and one segment: the selected KEK.
            if (EditionCombo.SelectedItem is not string edition || string.IsNullOrEmpty(edition))
            {
                MessageBox.Show("Select an edition.", "Missing Edition", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (SegmentCombo.SelectedItem is not int segNum)
            {
                MessageBox.Show("Select a segment.", "Missing Segment", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var segments     = _allKeys.Where(k => k.ShortTitle == shortTitle && k.Edition == edition).ToList();
            // First throws if the segment number is not among this edition's keys; the combo is
            // filled from the same filter, so a selected number is expected to be present.
            var pickedChoice = segments.First(k => k.SegmentNumber == segNum);
            Selection = new EcuKeySelection
            {
                ShortTitle     = shortTitle,
                ShortTitleId   = segments.FirstOrDefault()?.ShortTitleId ?? 0,
                AllEditions    = false,
                EditionNames   = new List<string> { edition },
                EditionIds     = new List<int> { segments[0].EditionId },
                AllSegments    = false,
                SingleEditionId = segments[0].EditionId,
                SegmentIds     = new List<int> { pickedChoice.SegmentId },
                SegmentNumbers = new List<int> { segNum }
            };
            DialogResult = true;
            return;
        }

        var allEditions   = AllEditionsBox.IsChecked == true;
        var editionNames  = _editionItems.Where(i => i.IsChecked).Select(i => i.Name).ToList();
        if (!allEditions && editionNames.Count == 0)
        {
            MessageBox.Show("Select at least one edition (or 'All editions').",
                "Missing Edition", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var allSegments     = AllSegmentsBox.IsChecked == true;
        // Segment ticks are compared as their text form, matching the Name strings built from
        // SegmentNumber.ToString().
        var checkedNumbers  = _segmentItems.Where(i => i.IsChecked).Select(i => i.Name).ToList();
        // All editions = no segment clause. With one edition ticked the
        // segments apply: "All" for that edition's segment set, or exactly the
        // ticked ones. Several editions = all their segments.
        if (!allSegments && !allEditions && editionNames.Count == 1 && checkedNumbers.Count == 0)
        {
            MessageBox.Show("Select at least one segment (or 'All segments').",
                "Missing Segment", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var selection = new EcuKeySelection
        {
            ShortTitle   = shortTitle,
            ShortTitleId = _allKeys.FirstOrDefault(k => k.ShortTitle == shortTitle)?.ShortTitleId ?? 0,
            AllEditions  = allEditions,
            EditionNames = editionNames,
            AllSegments  = allSegments || allEditions || editionNames.Count != 1
        };

        if (!selection.AllEditions)
        {
            selection.EditionIds = selection.EditionNames
                .Select(name => _allKeys.FirstOrDefault(k => k.ShortTitle == shortTitle && k.Edition == name)?.EditionId ?? 0)
                .Where(id => id != 0)
                .ToList();

            if (!selection.AllSegments && selection.EditionIds.Count == 1)
            {
                selection.SingleEditionId = selection.EditionIds[0];
                // Filtering by EditionId alone is enough here because an edition id already fixes
                // the short title.
                selection.SegmentIds      = _allKeys.Where(k => k.EditionId == selection.SingleEditionId.Value
                                                             && checkedNumbers.Contains(k.SegmentNumber.ToString()))
                                                    .Select(k => k.SegmentId).ToList();
                // Segment numbers are rebuilt from the ids actually found, so a ticked number with
                // no matching key row is dropped rather than returned without an id.
                selection.SegmentNumbers  = checkedNumbers.Where(t => selection.SegmentIds
                        .Any(id => _allKeys.First(k => k.SegmentId == id).SegmentNumber.ToString() == t))
                    .Select(int.Parse)
                    .ToList();
            }
        }

        Selection = selection;
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
        => DialogResult = false;

    // Checked-list row with its own tick state (the check box is bound here,
    // not to the underlying key choice).
    private class CheckItem
    {
        public string Name { get; init; } = string.Empty;
        public bool IsChecked { get; set; }
        public bool IsEnabled { get; set; } = true;
    }
}
