/*
 * Shows the key database as one flat list of short titles, editions and segments, where expanding
 * a row inserts a header row and its children right below it and collapsing removes the run of
 * deeper rows that follows it. LoadDataAsync fetches only short titles and grouped counts, on a
 * worker thread. Editions and segments are queried when a row is expanded, or all at once by
 * Expand All, and those queries fill the name dictionaries that the row builders read.
 * Right-clicking selects a row with its visible descendants. Every context-menu action then reads
 * that selection through CaptureSelection.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Application;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;
using ReceivedKeyProcessorApp.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    /// <summary>
    /// Fast hierarchical database control with explicit expand/collapse
    /// Mimics Windows Explorer-style navigation: Short Title -> Edition -> Segment
    /// Badge columns show Edition count and Segment count instead of arrows/folders
    /// </summary>
    public partial class FastHierarchicalDatabaseControl : UserControl
    {
        // Lookup caches (populated during async load)
        private static Dictionary<int, List<int>> _pendingUniformKeyTypes = new();
        /// <summary>
        /// Replaced wholesale by LoadShortTitlesWithCounts on a worker thread and read by
        /// BuildShortTitleRow on the UI thread. Because these dictionaries are static, every
        /// instance of the control sees whichever load finished last.
        /// </summary>
        private static Dictionary<int, string> _pendingKeyTypeNames = new();
        /// <summary>
        /// Edition totals per ShortTitleId for the top-level badge column. BuildShortTitleRow shows
        /// 0 for a short title with no entry, which is the case for one without editions, since
        /// grouped counts only produce keys that have rows.
        /// </summary>
        private static Dictionary<int, int> _pendingEditionCounts = new();
        /// <summary>
        /// Segment totals per ShortTitleId, counted through the segment-to-edition join. A short
        /// title whose editions hold no segments has no entry and shows 0.
        /// </summary>
        private static Dictionary<int, int> _pendingSegmentCounts = new();
        /// <summary>
        /// Segment totals per EditionId, written entry by entry in LoadEditions and read by
        /// BuildEditionRow; it is never cleared, only overwritten for editions that have segments.
        /// </summary>
        private static Dictionary<int, int> _pendingSegmentCountsByEdition = new();

        // Enhanced filtering
        private static readonly FilterEngine _filterEngine = new FilterEngine();
        // Null while no filter is applied; a filter that matches nothing leaves it empty.
        private List<ReceivedKeyProcessorApp.Domain.Models.ShortTitle>? _filteredShortTitles;

        /// <summary>
        /// Loaded can be raised again whenever the control re-enters the visual tree; this flag
        /// limits FastView_Loaded to one load, while OnPageNavigation reloads every time it is
        /// called.
        /// </summary>
        private bool _loadedOnce;
        /// <summary>
        /// False keeps the ShortTitleId order of the query; true makes RebuildRows sort by
        /// NationalShortTitle ignoring case.
        /// </summary>
        private bool _sortShortTitlesAscending = false;

        // Separate data storage
        private List<ReceivedKeyProcessorApp.Domain.Models.ShortTitle> _shortTitles = new List<ReceivedKeyProcessorApp.Domain.Models.ShortTitle>();
        /// <summary>
        /// The single collection bound to RowsList. Short titles sit at Level 0, edition rows and
        /// their header at Level 1, and segment rows and their header at Level 2. CollapseRow and
        /// SelectRowsContaining find a row's descendants as the unbroken run after it with a
        /// greater Level, so every insertion must keep children directly below their parent.
        /// </summary>
        private readonly ObservableCollection<FastViewRowModel> _rows = new ObservableCollection<FastViewRowModel>();
        /// <summary>
        /// The last lasting status message. Transient texts such as "Loading..." go only to
        /// StatusText, while loads, filters, sorting, collapsing, deleting, date edits and exports
        /// also store their result here.
        /// </summary>
        private string _lastStatusMessage = "Ready";

        // Lookup caches
        private Dictionary<int, string> _materialTypeNames = new Dictionary<int, string>();
        /// <summary>
        /// Name caches map ids to display names and are replaced as whole dictionaries.
        /// LoadEditions fills classification, key use and ownership, LoadSegments fills key status
        /// and key type, and LoadLookupNames fills all five together. The row builders fall back to
        /// a placeholder or an empty string for an id that is not in a cache.
        /// </summary>
        private Dictionary<int, string> _classificationNames = new Dictionary<int, string>();
        private Dictionary<int, string> _keyUseNames = new Dictionary<int, string>();
        private Dictionary<int, string> _ownershipNames = new Dictionary<int, string>();
        private Dictionary<int, string> _keyStatusNames = new Dictionary<int, string>();
        private Dictionary<int, string> _keyTypeNames = new Dictionary<int, string>();

        // Services for file generation and communication
        private readonly FDUExportService _fduExportService = new FDUExportService();
        /// <summary>
        /// Used only by SendSelectedToSklAsync: the export service turns segments into the 8727
        /// byte content, and LoadExeService runs the transfer of the written temp file.
        /// </summary>
        private readonly LoadExeService _loadExeService = new LoadExeService();

        public FastHierarchicalDatabaseControl()
        {
            // Must run first so that RowsList exists before the menu and key handlers below are
            // attached to it.
            InitializeComponent();
            // Both get-only command properties are assigned here, once, before anything bound to
            // them can read them.
            ToggleRowCommand = new RelayCommand<FastViewRowModel>(ToggleRow);
            EditDatesCommand = new RelayCommand<FastViewRowModel>(EditDates);
            // Seed the context menu in case the event below never fires.
            RowsList.ContextMenu = BuildContextMenu(null);
            // The menu is rebuilt on every opening because BuildContextMenu first changes the
            // selection to the clicked row's subtree and then sets each item's IsEnabled from that
            // new selection.
            RowsList.ContextMenuOpening += (s, e) =>
            {
                var row = ResolveContextMenuRow();
                var menu = BuildContextMenu(row);
                RowsList.ContextMenu = menu;
            };

            // F2 opens Edit Dates for the first selected (non-header) row.
            RowsList.PreviewKeyDown += (s, e) =>
            {
                // F2 is caught in PreviewKeyDown, so the list sees it before any child element
                // handles it.
                if (e.Key == System.Windows.Input.Key.F2)
                {
                    // Ordering by position in _rows picks the topmost selected data row, whatever
                    // order the items were selected in.
                    var row = RowsList.SelectedItems.OfType<FastViewRowModel>()
                        .Where(r => r.Type != ItemType.Header).OrderBy(r => _rows.IndexOf(r)).FirstOrDefault();
                    if (row != null)
                    {
                        EditDates(row);
                        // Marked handled only when a row was found, so F2 with only header rows
                        // selected still goes on to other handlers.
                        e.Handled = true;
                    }
                }
            };
        }

        public IRelayCommand<FastViewRowModel> EditDatesCommand { get; }

        /// <summary>
        /// Resolves the row the user right-clicked: first checks for a data row under the
        /// mouse (reliable even before the selection has been updated), then falls back
        /// to the current selection.
        /// </summary>
        private FastViewRowModel? ResolveContextMenuRow()
        {
            // The element under the pointer when the menu opens is checked before the selection,
            // because a right-click may not yet have moved the selection to the clicked row.
            if (System.Windows.Input.Mouse.DirectlyOver is FrameworkElement fe)
            {
                // Climbs from the clicked element toward RowsList and stops at the list itself, so
                // a click on empty list space falls back to the selection. Header rows are passed
                // over and the climb goes on.
                while (fe != null && fe != RowsList)
                {
                    if (fe.DataContext is FastViewRowModel r && r.Type != ItemType.Header)
                        return r;

                    // TemplatedParent is tried before the logical Parent so that elements created
                    // by a template still reach the row container; an element with neither ends
                    // the loop with fe null.
                    fe = fe.TemplatedParent as FrameworkElement ?? fe.Parent as FrameworkElement;
                }
            }

            // Same topmost-data-row rule as the F2 handler; null when only headers or nothing is
            // selected.
            return RowsList.SelectedItems.OfType<FastViewRowModel>()
                .Where(r => r.Type != ItemType.Header).OrderBy(r => _rows.IndexOf(r)).FirstOrDefault();
        }

        /// <summary>
        /// Builds the right-click menu.  Each action applies to the
        /// cumulative selection, which by default is the clicked row plus
        /// everything under it; deselect children to exclude them (except
        /// Edit Dates, which always acts on the clicked row).
        /// </summary>
        private ContextMenu BuildContextMenu(FastViewRowModel? row)
        {
            // A new menu per call, so no handler or IsEnabled value carries over from an earlier
            // right-click.
            var menu = new ContextMenu();

            // Replace the selection with the right-clicked row and everything
            // under it so the actions apply to it.
            if (row != null)
            {
                // This replaces any earlier multi-selection with the clicked row and its visible
                // descendants. When no data row was resolved, the current selection is kept as it
                // is.
                SelectRowsContaining(row);
            }

            // Only the counts are used here; each action calls CaptureSelection again when it is
            // clicked, so it sees the selection as it is at that moment.
            var (shortTitles, editions, segments) = CaptureSelection();
            var hasSelection = shortTitles.Count + editions.Count + segments.Count > 0;

            // Edit Dates is handled by EditDates(row) directly (F2 and the click
            // subscriber both call it), so no Command binding is needed here.
            var editDatesItem = new MenuItem { Header = "Edit Dates...", InputGestureText = "F2" };
            // The lambda captures the row resolved for this menu; EditDates returns at once on
            // null, so the click does nothing when the menu was built without a resolved row.
            editDatesItem.Click += (s, e) => EditDates(row!);
            menu.Items.Add(editDatesItem);
            menu.Items.Add(new Separator());

            // Export actions
            var issueItem = new MenuItem { Header = "Issue XML" };
            // The export type string goes into the file name and on to GenerateSegmentXml, where
            // "Fill" changes the KeyStatus that is written for some segments.
            issueItem.Click += (s, e) => QuickExportXml("Issue");
            var fillItem = new MenuItem { Header = "Fill XML" };
            fillItem.Click += (s, e) => QuickExportXml("Fill");
            menu.Items.Add(issueItem);
            menu.Items.Add(fillItem);
            menu.Items.Add(new Separator());

            // Communication
            var sklItem = new MenuItem { Header = "Send to SKL" };
            // Awaited in an async lambda so that the UI thread stays free while LoadExeService
            // runs; the progress window stays usable during the send.
            sklItem.Click += async (s, e) => await SendSelectedToSklAsync();
            menu.Items.Add(sklItem);

            // Load utilities
            var fillEcuItem = new MenuItem { Header = "Fill Key to ECU" };
            // Opens a modal dialog for the first selected segment only.
            fillEcuItem.Click += (s, e) => FillKeyToEcu();
            menu.Items.Add(fillEcuItem);

            var propertiesItem = new MenuItem { Header = "Properties" };
            // Properties works on the first selected item, and for edition or short-title rows it
            // falls back to a segment under that row.
            propertiesItem.Click += (s, e) => ShowProperties();
            menu.Items.Add(propertiesItem);

            menu.Items.Add(new Separator());

            // Delete
            var deleteItem = new MenuItem { Header = "Delete" };
            // Delete runs the same path as the Delete Selected button, on the selection this menu
            // set up.
            deleteItem.Click += DeleteRow_Click;
            menu.Items.Add(deleteItem);

            // Enable/disable based on context (read-only influence)
            var primaryRow = RowsList.SelectedItems.OfType<FastViewRowModel>().FirstOrDefault();
            // Unlike hasSelection, primaryRow is the first entry of SelectedItems in selection
            // order and can be a header row.
            var primaryType = primaryRow?.Type;

            // Example: with only header rows selected, hasSelection is false and every action
            // except Properties is disabled; Properties stays enabled because a header still
            // counts as a row.
            editDatesItem.IsEnabled = hasSelection && primaryRow != null;
            issueItem.IsEnabled = hasSelection;
            fillItem.IsEnabled = hasSelection;
            sklItem.IsEnabled = hasSelection;
            fillEcuItem.IsEnabled = hasSelection;
            propertiesItem.IsEnabled = primaryRow != null;
            deleteItem.IsEnabled = hasSelection;

            return menu;
        }

        #region Edit Dates

        /// <summary>
        /// Opens the Edit Dates dialog for the right-clicked row and saves the
        /// new Effective/Expiration (or Supersession) dates.  Dates are stored
        /// as entered and updated into the visible row.
        /// </summary>
        private void EditDates(FastViewRowModel? row)
        {
            // Reached with null from the menu when no data row was resolved.
            if (row == null)
            {
                return;
            }

            try
            {
                // Header rows fall into the default branch together with short titles, so they get
                // the same "no dates" message.
                bool isEdition = row.Type == ItemType.Edition;
                string what = row.Type switch
                {
                    ItemType.Edition => "Edition",
                    ItemType.Segment => "Segment",
                    _ => "ShortTitle"
                };

                if (what == "ShortTitle")
                {
                    System.Windows.MessageBox.Show(
                        "Short titles have no dates to edit. Select an edition or segment.",
                        "Edit Dates", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                string target;
                string effective;
                string expiration;
                string expirationLabel;

                if (isEdition)
                {
                    // BuildEditionRow always sets Refs.Edition and BuildSegmentRow always sets
                    // Refs.Segment, so these dereferences hold for every row built by this
                    // control.
                    var editionItem = row.Refs!.Edition!;
                    target = $"{row.Refs.ShortTitle?.NationalShortTitle} {editionItem.EditionName}";
                    effective = editionItem.EffectiveDate ?? "";
                    // For editions the second date is SupersessionDate, and the dialog label is
                    // set to match; segments use their expiration date.
                    expiration = editionItem.SupersessionDate ?? "";
                    expirationLabel = "Supersession Date";
                }
                else
                {
                    var segment = row.Refs!.Segment!;
                    target = $"Seg #{segment.Number} (UID {segment.UID})";
                    effective = segment.SegmentEffectiveDate ?? "";
                    expiration = segment.SegmentExpirationDate ?? "";
                    expirationLabel = "Expiration Date";
                }

                var dialog = new ReceivedKeyProcessorApp.Dialogs.EditDatesDialog(
                    target, effective, expiration, expirationLabel)
                { Owner = Window.GetWindow(this) };

                // Cancelling or closing the dialog returns before any database context is opened,
                // so nothing is written.
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                // A tracking context (no AsNoTracking) so that the property changes below are
                // picked up by SaveChanges.
                using var db = new Infrastructure.Data.KeyContext();

                if (isEdition)
                {
                    // First throws if the record was deleted since the tree was built; the catch
                    // below shows that as an error message.
                    var editionEntity = db.Editions.First(e => e.EditionId == row.Id);
                    // A null dialog value leaves the stored date unchanged; any non-null value,
                    // including an empty string, is written exactly as entered.
                    if (dialog.EffectiveDate != null) editionEntity.EffectiveDate = dialog.EffectiveDate;
                    if (dialog.ExpirationDate != null) editionEntity.SupersessionDate = dialog.ExpirationDate;
                }
                else
                {
                    var segmentEntity = db.Segments.First(s => s.SegmentId == row.Id);
                    if (dialog.EffectiveDate != null) segmentEntity.SegmentEffectiveDate = dialog.EffectiveDate;
                    if (dialog.ExpirationDate != null) segmentEntity.SegmentExpirationDate = dialog.ExpirationDate;
                }

                db.SaveChanges();
                StatusText.Text = _lastStatusMessage = $"Dates updated for {target}";
                // Re-reads from the database rather than copying the dialog values, so the row
                // shows what was actually stored.
                RefreshDescendantRow(row);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error saving dates: " + ex.Message,
                    "Edit Dates", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Refreshes an edition or segment row from the database so the new dates
        /// appear without a full reload.
        /// </summary>
        private void RefreshDescendantRow(FastViewRowModel row)
        {
            // Opens its own context after EditDates has saved, so the values read are the
            // committed ones.
            using var db = new Infrastructure.Data.KeyContext();
            if (row.Type == ItemType.Edition)
            {
                // The untracked entity replaces Refs.Edition, so later actions that read this
                // row's Refs see the new dates.
                var entity = db.Editions.AsNoTracking().First(e => e.EditionId == row.Id);
                row.EffectiveDate = entity.EffectiveDate ?? "";
                row.SupersessionDate = entity.SupersessionDate ?? "";
                row.Refs!.Edition = entity;
            }
            else if (row.Type == ItemType.Segment)
            {
                // A short-title or header row matches neither branch and is left unchanged.
                var entity = db.Segments.AsNoTracking().First(s => s.SegmentId == row.Id);
                row.SegmentEffectiveDate = entity.SegmentEffectiveDate ?? "";
                row.SegmentExpirationDate = entity.SegmentExpirationDate ?? "";
                row.Refs!.Segment = entity;
            }
        }

        #endregion

        // Command property for ICommand binding
        public IRelayCommand<FastViewRowModel> ToggleRowCommand { get; }

        private async void FastView_Loaded(object sender, RoutedEventArgs e)
        {
            // Later Loaded events are ignored; a reload needs Refresh or OnPageNavigation.
            if (_loadedOnce)
                return;

            _loadedOnce = true;
            await LoadDataAsync();
        }

        public async void OnPageNavigation()
        {
            // async void: LoadDataAsync catches its own exceptions into StatusText, so none reach
            // the caller.
            await LoadDataAsync();
        }

        private async Task LoadDataAsync()
        {
            // Set before the await so that it shows while the worker thread queries.
            StatusText.Text = "Loading...";

            try
            {
                // Phase 1: Load short titles only
                var (shortTitles, materialTypes) = await Task.Run(() =>
                    LoadShortTitlesWithCounts());

                // After the await, execution is back on the UI thread through WPF's
                // synchronization context, which is why the fields and RowsList are updated here
                // and not inside Task.Run.
                _shortTitles = shortTitles;
                _materialTypeNames = materialTypes;
                // A reload drops any applied filter, because the filtered list held objects from
                // the previous load.
                _filteredShortTitles = null;

                // Rebuilding from fresh objects collapses every row; expansion state is not kept
                // across loads.
                RebuildRows();

                _lastStatusMessage = $"Loaded {_shortTitles.Count} short titles";
                StatusText.Text = _lastStatusMessage;
            }
            catch (Exception ex)
            {
                // The earlier rows and caches stay in place when the load fails.
                StatusText.Text = "Load error: " + ex.Message;
            }
        }

        /// <summary>
        /// Lightweight load: fetches short titles with pre-computed edition/segment counts
        /// via grouped queries. No segments or crypto data loaded.
        /// </summary>
        private static (List<ReceivedKeyProcessorApp.Domain.Models.ShortTitle> ShortTitles, Dictionary<int, string> MaterialTypeNames) LoadShortTitlesWithCounts()
        {
            // Runs on a thread-pool thread and uses its own context, which it disposes before
            // returning.
            using var db = new Infrastructure.Data.KeyContext();

            // The projection keeps only the three columns that top-level rows need; navigation
            // collections are not loaded.
            var shortTitles = db.ShortTitles
                .AsNoTracking()
                .OrderBy(st => st.ShortTitleId)
                .Select(st => new ReceivedKeyProcessorApp.Domain.Models.ShortTitle
                {
                    ShortTitleId = st.ShortTitleId,
                    NationalShortTitle = st.NationalShortTitle,
                    MaterialType = st.MaterialType
                })
                .ToList();

            // Example: a short title with editions A and B holding 3 and 2 segments gets 2 here
            // and 5 in segmentCounts below.
            var editionCounts = db.Editions
                .GroupBy(e => e.ShortTitleId)
                .Select(g => new { ShortTitleId = g.Key, Count = g.Count() })
                .ToDictionary(x => x.ShortTitleId, x => x.Count);

            // Segment count per short title via the segment -> edition join
            var segmentCounts = db.Segments.Join(db.Editions, s => s.EditionId, e => e.EditionId, (s, e) => new { e.ShortTitleId })
                                           .GroupBy(x => x.ShortTitleId)
                                           .Select(g => new { ShortTitleId = g.Key, Count = g.Count() })
                                           .ToDictionary(x => x.ShortTitleId, x => x.Count);

            // Returned through the tuple and assigned on the UI thread by LoadDataAsync, unlike
            // the static caches that are assigned directly below.
            var materialTypes = db.MaterialTypes
                .AsNoTracking()
                .ToDictionary(mt => mt.MaterialTypeId, mt => mt.Name);

            // Used only for the uniform key-type label on short-title rows; segment rows read
            // _keyTypeNames instead.
            _pendingKeyTypeNames = db.KeyTypes
                .AsNoTracking()
                .ToDictionary(kt => kt.KeyTypeId, kt => kt.Name);

            // Each unique (ShortTitleId, KeyType) pair, grouped per short title
            _pendingUniformKeyTypes = db.Segments.Join(db.Editions, s => s.EditionId, e => e.EditionId, (s, e) => new { e.ShortTitleId, s.KeyType })
                                                 .Distinct()
                                                 .GroupBy(x => x.ShortTitleId)
                                                 .ToDictionary(g => g.Key, g => g.Select(x => x.KeyType).ToList());

            // Both dictionaries are swapped in whole, so a reader sees either the old counts or
            // the new ones, never a mix.
            _pendingEditionCounts = editionCounts;
            _pendingSegmentCounts = segmentCounts;

            return (shortTitles, materialTypes);
        }

        private void RebuildRows()
        {
            // An applied filter shows its matches only, none when nothing matched.
            var sourceList = _filteredShortTitles ?? _shortTitles;

            // Apply case-insensitive alphabetical sort when toggle is on, otherwise preserve DB order
            var displayList = _sortShortTitlesAscending
                ? sourceList.OrderBy(st => st.NationalShortTitle, StringComparer.OrdinalIgnoreCase).ToList()
                : sourceList.ToList();

            // Clearing drops every expanded child and header. Each short title comes back as a new
            // collapsed row with no loaded children.
            _rows.Clear();
            foreach (var st in displayList)
            {
                // Built from the current caches, so counts and names reflect the last
                // LoadShortTitlesWithCounts.
                _rows.Add(BuildShortTitleRow(st));
            }

            // The collection instance never changes; it is assigned on every rebuild all the same.
            RowsList.ItemsSource = _rows;
        }

        private FastViewRowModel BuildShortTitleRow(ReceivedKeyProcessorApp.Domain.Models.ShortTitle st)
        {
            // Set UniformKeyTypeName from the uniform key types cache
            string? uniformType = null;
            // Only a single distinct key type gives a label. Example: key types [5] gives "- "
            // plus the name for 5, or "- Type:5" if that name is missing; [5, 7] or no segments at
            // all leaves UniformKeyTypeName null.
            if (_pendingUniformKeyTypes.TryGetValue(st.ShortTitleId, out var types) && types.Count == 1)
            {
                uniformType = "- " + (_pendingKeyTypeNames.TryGetValue(types[0], out var name) ? name : $"Type:{types[0]}");
            }

            // Level 0 marks a top-level row; CollapseRow and SelectRowsContaining compare against
            // it to find its descendants.
            return new FastViewRowModel
            {
                Type = ItemType.ShortTitle,
                Level = 0,
                Id = st.ShortTitleId,
                ShortTitleName = st.NationalShortTitle ?? "",
                MaterialTypeName = _materialTypeNames.TryGetValue(st.MaterialType, out var matName) ? matName : $"ID:{st.MaterialType}",
                UniformKeyTypeName = uniformType,
                EditionCount = _pendingEditionCounts.TryGetValue(st.ShortTitleId, out var edCount) ? edCount : 0,
                SegmentCount = _pendingSegmentCounts.TryGetValue(st.ShortTitleId, out var segCount) ? segCount : 0,
                Refs = new DomainRefs { ShortTitle = st }
            };
        }

        private List<ReceivedKeyProcessorApp.Domain.Models.Edition> LoadEditions(int shortTitleId)
        {
            // Called on the UI thread from ExpandRow; opens and disposes its own context.
            using var db = new Infrastructure.Data.KeyContext();

            // Sorted by EditionId here, but ExpandRow reorders the editions by name sequence
            // before inserting them.
            var editions = db.Editions
                .AsNoTracking()
                .Where(e => e.ShortTitleId == shortTitleId)
                .OrderBy(e => e.EditionId)
                .Select(e => new Edition
                {
                    EditionId = e.EditionId,
                    EditionName = e.EditionName,
                    ALC = e.ALC,
                    Classification = e.Classification,
                    NATOOwnership = e.NATOOwnership,
                    KeyUse = e.KeyUse,
                    EffectiveDate = e.EffectiveDate,
                    SupersessionDate = e.SupersessionDate,
                    ShortTitleId = e.ShortTitleId,
                    Register = e.Register
                })
                .ToList();

            // Contains on this local list becomes an IN filter in SQL, so a single grouped query
            // counts the segments of every edition of the short title.
            var editionIds = editions.Select(e => e.EditionId).ToList();

            // Populate segment count cache for these editions
            var segmentCounts = db.Segments
                .Where(s => editionIds.Contains(s.EditionId))
                .GroupBy(s => s.EditionId)
                .Select(g => new { EditionId = g.Key, Count = g.Count() })
                .ToDictionary(x => x.EditionId, x => x.Count);

            // Populate lookup name caches for headers
            _classificationNames = db.Classifications.AsNoTracking().ToDictionary(c => c.ClassificationId, c => c.Name);
            // The three edition-level name caches are reloaded on every expansion, so
            // BuildEditionRow uses names current at that moment.
            _keyUseNames = db.KeyUses.AsNoTracking().ToDictionary(k => k.KeyUseId, k => k.Name);
            _ownershipNames = db.Ownerships.AsNoTracking().ToDictionary(o => o.OwnershipId, o => o.Name);

            // Store segment counts for the edition rows
            foreach (var edition in editions)
            {
                // Editions without segments get no entry, and BuildEditionRow falls back to a
                // count of 0 when none exists.
                if (segmentCounts.TryGetValue(edition.EditionId, out var cnt))
                {
                    _pendingSegmentCountsByEdition[edition.EditionId] = cnt;
                }
            }

            return editions;
        }

        private List<ReceivedKeyProcessorApp.Domain.Models.Segment> LoadSegments(int editionId)
        {
            using var db = new Infrastructure.Data.KeyContext();

            // Ordered by Number, and ExpandRow inserts the segments in the order returned.
            var segments = db.Segments
                .AsNoTracking()
                .Where(s => s.EditionId == editionId)
                .OrderBy(s => s.Number)
                .Select(s => new ReceivedKeyProcessorApp.Domain.Models.Segment
                {
                    SegmentId = s.SegmentId,
                    UID = s.UID,
                    Number = s.Number,
                    TextID = s.TextID,
                    SegmentEffectiveDate = s.SegmentEffectiveDate,
                    SegmentExpirationDate = s.SegmentExpirationDate,
                    EncryptedKeySize = s.EncryptedKeySize,
                    EncryptedKey = "", // Optimization: NEVER load key blob for tree
                    KeyType = s.KeyType,
                    KeyStatus = s.KeyStatus,
                    EditionId = s.EditionId
                })
                .ToList();

            // Replaces the key status and key type caches read by BuildSegmentRow just after this
            // returns.
            _keyStatusNames = db.KeyStatuses.AsNoTracking().ToDictionary(ks => ks.KeyStatusId, ks => ks.Name);
            _keyTypeNames = db.KeyTypes.AsNoTracking().ToDictionary(kt => kt.KeyTypeId, kt => kt.Name);

            return segments;
        }

        // ========== Hierarchical Expansion / Collapse ==========

        private void ToggleRow(FastViewRowModel? row)
        {
            // Reached through ToggleRowCommand; a null parameter is ignored.
            if (row == null) return;

            // IsExpanded alone picks the branch, so it must match what _rows shows: true only
            // while the children are actually present.
            if (row.IsExpanded)
                CollapseRow(row);
            else
                ExpandRow(row);
        }

        private void ExpandRow(FastViewRowModel row)
        {
            // Guards against inserting a second copy of the children.
            if (row.IsExpanded) return; // already expanded
            // Segments are leaves, and header rows also reach the code below only to find no
            // children.
            if (row.Type == ItemType.Segment) return; // leaf, no children

            int insertIndex;

            // Children are queried once per row object. RebuildRows creates new row objects, so
            // after Collapse All, a sort, a filter or a reload the next expand queries again.
            if (!row.HasLoadedChildren)
            {
                // Lazy-load children from DB — do NOT set IsExpanded here
                if (row.Type == ItemType.ShortTitle)
                {
                    // Header rows have Type Header and match neither branch; they only get
                    // HasLoadedChildren set.
                    var editions = LoadEditions(row.Id);
                    // Editions are placed by EditionSequencing.NameToValue of their names, not by
                    // the EditionId order LoadEditions returned.
                    foreach (var edition in editions.OrderBy(e => ReceivedKeyProcessorApp.Services.EditionSequencing.NameToValue(e.EditionName)))
                    {
                        var editionRow = BuildEditionRow(edition, row);
                        row.Children.Add(editionRow);
                    }
                }
                else if (row.Type == ItemType.Edition)
                {
                    var segments = LoadSegments(row.Id);
                    foreach (var segment in segments)
                        row.Children.Add(BuildSegmentRow(segment, row));
                }

                // Set even when no children were found, so an empty short title or edition is not
                // queried again.
                row.HasLoadedChildren = true;
            }

            // IndexOf is a linear search through the flat list; the position found is where the
            // children are inserted.
            var parentIndex = _rows.IndexOf(row);
            // A row no longer in _rows keeps its loaded children but is neither shown expanded nor
            // marked expanded.
            if (parentIndex < 0) return;

            insertIndex = parentIndex + 1;
            // Example: expanding a short title gives a Level 1 header, while expanding an edition
            // gives a Level 2 header; the child rows themselves carry the Level their builders
            // set.
            var childLevel = row.Type == ItemType.ShortTitle ? 1 : 2;

            // Insert a column-header row, then all children.
            _rows.Insert(insertIndex++, BuildHeaderRow(row.Type, childLevel));
            // Example: a short title at index 4 with two editions puts the header at 5 and the
            // editions at 6 and 7. Only direct children are inserted, so segments of those
            // editions are not shown again.
            foreach (var child in row.Children)
                _rows.Insert(insertIndex++, child);

            row.IsExpanded = true; // set last — after children are in the tree
        }

        private static FastViewRowModel BuildHeaderRow(ItemType parentType, int level)
        {
            // Type Header with Id -1 means CaptureSelection, SelectRowsContaining and the F2
            // handler all skip this row, and it never matches a database id.
            return new FastViewRowModel
            {
                Type = ItemType.Header,
                Level = level,
                Id = -1,
                Refs = new DomainRefs()
            };
        }

        private void CollapseRow(FastViewRowModel row)
        {
            // Collapsing a row that is not expanded would remove nothing useful, so it returns
            // early.
            if (!row.IsExpanded) return;

            // Remove all descendant children AND all header rows from flattened list
            int index = _rows.IndexOf(row);
            // A row not in the list cannot have visible descendants.
            if (index < 0) return;

            // Count the descendants, then remove them
            int totalChildren = 0;
            // Descendants are the unbroken run after the row with a greater Level, which covers
            // headers and any expanded grandchildren. Example: a short title at index 4 whose rows
            // 5 to 12 are at Level 1 or 2 and row 13 at Level 0 gives 8.
            for (int i = index + 1; i < _rows.Count; i++)
            {
                if (_rows[i].Level > row.Level)
                    totalChildren++;
                else
                    break;
            }

            for (int j = 0; j < totalChildren; j++)
                _rows.RemoveAt(index + 1);

            row.IsExpanded = false;
            // Keep HasLoadedChildren = true so re-expanding doesn't reload
        }

        // Build row from cached lookup name dictionaries instead of KeyContext
        private FastViewRowModel BuildEditionRow(Edition edition, FastViewRowModel parent)
        {
            // Use segment count from pending storage (set during LoadEditions)
            var pendingCount = _pendingSegmentCountsByEdition.TryGetValue(edition.EditionId, out var c) ? c : 0;

            // Level 1 puts the edition under its short title, alongside the Level 1 header
            // ExpandRow inserts.
            return new FastViewRowModel
            {
                Type = ItemType.Edition,
                Level = 1,
                Id = edition.EditionId,
                EditionName = edition.EditionName ?? "",
                ALC = edition.ALC,
                Classification = edition.Classification,
                ClassificationString = _classificationNames.TryGetValue(edition.Classification, out var cn) ? cn : $"Class:{edition.Classification}",
                OwnershipString = _ownershipNames.TryGetValue(edition.NATOOwnership, out var on) ? on : "",
                KeyUseString = _keyUseNames.TryGetValue(edition.KeyUse, out var kn) ? kn : "",
                EffectiveDate = edition.EffectiveDate ?? "",
                SupersessionDate = edition.SupersessionDate ?? "",
                Register = edition.Register,
                SegmentCount = pendingCount,
                Refs = new DomainRefs
                {
                    ShortTitle = parent.Refs!.ShortTitle,
                    Edition = edition,
                }
            };
        }

        // Build row from already-fetched segment (no DB access by default)
        private FastViewRowModel BuildSegmentRow(ReceivedKeyProcessorApp.Domain.Models.Segment segment, FastViewRowModel parent)
        {
            // No database access: the segment was already fetched and the name caches were filled
            // by the caller.
            return new FastViewRowModel
            {
                Type = ItemType.Segment,
                Level = 2,
                Id = segment.SegmentId,
                Number = segment.Number,
                UID = segment.UID,
                KeyStatusString = _keyStatusNames.TryGetValue(segment.KeyStatus, out var ksn) ? ksn : $"Status:{segment.KeyStatus}",
                KeyTypeString = _keyTypeNames.TryGetValue(segment.KeyType, out var ktn) ? ktn : "",
                TextID = segment.TextID ?? "",
                SegmentEffectiveDate = segment.SegmentEffectiveDate ?? "",
                SegmentExpirationDate = segment.SegmentExpirationDate ?? "",
                EncryptedKeySize = segment.EncryptedKeySize,
                Refs = new DomainRefs
                {
                    Edition = parent.Refs!.Edition,
                    Segment = segment,
                    ShortTitle = parent.Refs!.ShortTitle
                }
            };
        }

        // ========== Collapse / Expand All ==========

        /// <summary>
        /// Expands every short title and loads all editions and segments recursively.
        /// Uses grouped queries for performance. Then populates the flattened tree.
        /// </summary>
        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            // Any failure in the queries or row building is reported in StatusText, and _rows may
            // then be partly rebuilt.
            try
            {
                // Expands the filtered list when a filter is applied, in that list's order; the
                // rows are built straight from this list without the sort step of RebuildRows.
                var shortTitles = _filteredShortTitles ?? _shortTitles;
                // With nothing listed there is nothing to expand, and the current rows stay as
                // they are.
                if (shortTitles.Count == 0)
                    return;

                using var db = new KeyContext();
                // These ids drive an IN filter, so a single query fetches every edition of the
                // listed short titles.
                var shortTitleIds = shortTitles.Select(st => st.ShortTitleId).ToList();

                var allEditions = db.Editions.AsNoTracking()
                    .Where(e => shortTitleIds.Contains(e.ShortTitleId))
                    .Select(e => new Edition
                    {
                        EditionId = e.EditionId,
                        EditionName = e.EditionName,
                        ALC = e.ALC,
                        Classification = e.Classification,
                        NATOOwnership = e.NATOOwnership,
                        KeyUse = e.KeyUse,
                        EffectiveDate = e.EffectiveDate,
                        SupersessionDate = e.SupersessionDate,
                        ShortTitleId = e.ShortTitleId,
                        Register = e.Register
                    })
                    .ToList();

                // A second IN query over the edition ids fetches all segments; the key blob is not
                // part of the projection.
                var editionIds = allEditions.Select(i => i.EditionId).ToList();

                var allSegments = db.Segments.AsNoTracking()
                    .Where(s => editionIds.Contains(s.EditionId))
                    .Select(s => new ReceivedKeyProcessorApp.Domain.Models.Segment
                    {
                        SegmentId = s.SegmentId,
                        UID = s.UID,
                        Number = s.Number,
                        TextID = s.TextID,
                        SegmentEffectiveDate = s.SegmentEffectiveDate,
                        SegmentExpirationDate = s.SegmentExpirationDate,
                        EncryptedKeySize = s.EncryptedKeySize,
                        KeyType = s.KeyType,
                        KeyStatus = s.KeyStatus,
                        EditionId = s.EditionId
                    })
                    .ToList();

                // Populate name caches for segment rows
                LoadLookupNames(db);

                // Rebuilt from scratch in the same shape ExpandRow produces: each parent, then its
                // header, then its children.
                _rows.Clear();
                // BuildShortTitleRow creates new row objects, so any earlier row state is
                // discarded here.
                foreach (var st in shortTitles)
                {
                    var stRow = BuildShortTitleRow(st);
                    _rows.Add(stRow);

                    // The same name-sequence order ExpandRow uses, so both paths list editions
                    // alike.
                    var stEditions = allEditions.Where(ed => ed.ShortTitleId == st.ShortTitleId)
                        .OrderBy(ed => ReceivedKeyProcessorApp.Services.EditionSequencing.NameToValue(ed.EditionName));

                    // Added even for a short title with no editions, so that title shows just a
                    // header under it.
                    _rows.Add(BuildHeaderRow(ItemType.ShortTitle, 1));

                    foreach (var ed in stEditions)
                    {
                        var edRow = BuildEditionRow(ed, stRow);
                        stRow.Children.Add(edRow);
                        _rows.Add(edRow);

                        _rows.Add(BuildHeaderRow(ItemType.Edition, 2));

                        // Filtering the in-memory lists per edition avoids more database round
                        // trips; segments are ordered by Number, as in LoadSegments.
                        var segs = allSegments.Where(s => s.EditionId == ed.EditionId)
                            .OrderBy(s => s.Number);

                        foreach (var seg in segs)
                        {
                            var sgRow = BuildSegmentRow(seg, edRow);
                            edRow.Children.Add(sgRow);
                            _rows.Add(sgRow);
                        }
                    }

                    // The flags are set after building so a later toggle collapses the row instead
                    // of querying again.
                    stRow.HasLoadedChildren = true;
                    stRow.IsExpanded = true;

                    foreach (var edChild in stRow.Children)
                    {
                        // Edition rows are marked expanded even when they have no segments,
                        // matching the header row written under each of them.
                        edChild.IsExpanded = true;
                        edChild.HasLoadedChildren = true;
                    }
                }

                // The count includes header rows.
                StatusText.Text = $"Expanded all: {_rows.Count} rows shown";
            }
            catch (Exception ex)
            {
                StatusText.Text = "Expand all error: " + ex.Message;
            }
        }

        private void LoadLookupNames(KeyContext db)
        {
            // Fills all five caches through the caller's context in one pass, the same caches
            // LoadEditions and LoadSegments fill piecemeal.
            _classificationNames = db.Classifications.AsNoTracking().ToDictionary(c => c.ClassificationId, c => c.Name);
            _keyUseNames = db.KeyUses.AsNoTracking().ToDictionary(k => k.KeyUseId, k => k.Name);
            _ownershipNames = db.Ownerships.AsNoTracking().ToDictionary(o => o.OwnershipId, o => o.Name);
            _keyStatusNames = db.KeyStatuses.AsNoTracking().ToDictionary(k => k.KeyStatusId, k => k.Name);
            _keyTypeNames = db.KeyTypes.AsNoTracking().ToDictionary(k => k.KeyTypeId, k => k.Name);
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            // RebuildRows keeps the current filter and sort order and drops every expansion.
            RebuildRows();
            StatusText.Text = _lastStatusMessage = $"Collapsed - {_rows.Count} short titles";
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is discarded; LoadDataAsync reports its own errors in StatusText.
            _ = LoadDataAsync();
        }

        private void Sort_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips between database order and A to Z order.
            _sortShortTitlesAscending = !_sortShortTitlesAscending;
            // The icon and label show what the next click will do: while sorted, the descending
            // icon and "Sort DB order" are shown.
            SortIcon.Kind = _sortShortTitlesAscending
                ? MahApps.Metro.IconPacks.PackIconMaterialKind.SortAlphabeticalDescending
                : MahApps.Metro.IconPacks.PackIconMaterialKind.SortAlphabeticalAscending;
            SortLabel.Text = _sortShortTitlesAscending ? "Sort DB order" : "Sort A→Z";
            RebuildRows();
            StatusText.Text = _lastStatusMessage = _sortShortTitlesAscending
                ? "Sorted by short title (A→Z)"
                : "Sorted by database order";
        }

        private void SelectAllVisible_Click(object sender, RoutedEventArgs e)
        {
            // Selects header rows too; CaptureSelection ignores them later.
            RowsList.SelectAll();
        }

        private void DeselectAll_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection leaves nothing for CaptureSelection, so the context-menu
            // actions become disabled.
            RowsList.SelectedItems.Clear();
        }

        /// <summary>
        /// Deletes whatever the user right-clicked. Right-clicking selects that
        /// row plus everything under it (click a short title for the whole tree;
        /// click an edition for its segments; click a segment just that one),
        /// then deletes the cumulative selection - so you can also deselect
        /// anything you want to keep.
        /// </summary>
        private void DeleteRow_Click(object sender, RoutedEventArgs e)
        {
            // BuildContextMenu has already selected the clicked row and everything under it, so
            // the selection is deleted as the Delete Selected button does.
            DeleteSelected_Click(sender, e);
        }

        /// <summary>
        /// Replaces the selection with the clicked row and everything under it
        /// (for a short title: its editions and segments; for an edition: its
        /// segments; for a segment: just that one).  Header rows are ignored.
        /// </summary>
        private void SelectRowsContaining(FastViewRowModel row)
        {
            // Collected first and applied below in one pass, after the old selection is cleared.
            var rows = new List<object>();

            if (row.Type != ItemType.Header)
            {
                // Only rows in _rows can be collected, so a collapsed short title selects itself
                // alone; DeleteSelected_Click still removes its editions and segments in the
                // database.
                rows.Add(row);

                if (row.Type != ItemType.Segment)
                {
                    // IndexOf returns -1 for a row not in the list, which makes the scan start at
                    // the top; that run stops at once, because the first row is always Level 0.
                    var i = _rows.IndexOf(row) + 1;
                    // Stops at the first row at the same or a shallower Level, which is the next
                    // sibling or a row of another parent.
                    while (i < _rows.Count && _rows[i].Level > row.Level)
                    {
                        rows.Add(_rows[i]);
                        i++;
                    }
                }
            }

            // Header rows inside the subtree were also collected, so they become selected as well.
            RowsList.SelectedItems.Clear();
            foreach (var r in rows)
            {
                RowsList.SelectedItems.Add(r);
            }
        }

        private void DeleteSelected_Click(object sender, RoutedEventArgs e)
        {
            // Built from the current selection, so anything the user deselected after the
            // right-click is left out.
            var (stIds, edIds, segIds) = CaptureSelection();
            var count = stIds.Count + edIds.Count + segIds.Count;

            // An empty selection shows a message instead of a confirmation.
            if (count == 0)
            {
                System.Windows.MessageBox.Show("Nothing is selected.", "Delete Selected",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The counts are of selected rows; editions and segments under a selected short title
            // are deleted too but are only counted when their rows were selected.
            var confirm = System.Windows.MessageBox.Show(
                $"Delete the selected items?\n\n" +
                $"Short titles: {stIds.Count} (their editions and segments are deleted too)\n" +
                $"Editions: {edIds.Count} (their segments are deleted too)\n" +
                $"Segments: {segIds.Count}",
                "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Anything other than Yes leaves the database untouched.
            if (confirm != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                // ExecuteDelete sends a DELETE statement straight to the database and bypasses the
                // change tracker, so each statement takes effect at once and no SaveChanges is
                // needed.
                using var db = new KeyContext();

                // Segments first so the cascade finds nothing left to delete.
                if (segIds.Count > 0)
                {
                    db.Segments.Where(s => segIds.Contains(s.SegmentId)).ExecuteDelete();
                }

                // Segments of the selected editions are removed before the editions themselves, so
                // no segment is left pointing at a removed edition.
                if (edIds.Count > 0)
                {
                    db.Segments.Where(s => edIds.Contains(s.EditionId)).ExecuteDelete();
                    db.Editions.Where(ed => edIds.Contains(ed.EditionId)).ExecuteDelete();
                }

                if (stIds.Count > 0)
                {
                    // The edition ids are read before the editions are deleted, because the
                    // segment delete needs them and the next statement removes the editions.
                    var editionIds = db.Editions.Where(ed => stIds.Contains(ed.ShortTitleId)).Select(ed => ed.EditionId).ToList();
                    db.Segments.Where(s => editionIds.Contains(s.EditionId)).ExecuteDelete();
                    db.Editions.Where(ed => stIds.Contains(ed.ShortTitleId)).ExecuteDelete();
                    // Short titles go last, after everything that pointed at them.
                    db.ShortTitles.Where(st => stIds.Contains(st.ShortTitleId)).ExecuteDelete();
                }

                StatusText.Text = _lastStatusMessage = $"Deleted {count} item(s)";
                // Reloads the whole list, which collapses all rows and drops any applied filter.
                _ = LoadDataAsync();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Delete failed: " + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private (HashSet<int> STIds, HashSet<int> EdIds, HashSet<int> SegIds) CaptureSelection()
        {
            var stIds = new HashSet<int>();
            var edIds = new HashSet<int>();
            var segIds = new HashSet<int>();

            // HashSets drop duplicates, and header rows match no case and are skipped. Example:
            // one short title with its 2 editions and 5 segments selected gives counts 1, 2 and 5.
            foreach (var item in RowsList.SelectedItems)
            {
                if (item is not FastViewRowModel r) continue;
                switch (r.Type)
                {
                    case ItemType.ShortTitle: stIds.Add(r.Id); break;
                    case ItemType.Edition: edIds.Add(r.Id); break;
                    case ItemType.Segment: segIds.Add(r.Id); break;
                }
            }

            return (stIds, edIds, segIds);
        }

        /// <summary>
        /// Loads the full entities for the current selection. Each id set is queried independently,
        /// so a segment whose edition is also selected shows up in that edition's Segment
        /// collection and in the segment list.
        /// </summary>
        private (List<ReceivedKeyProcessorApp.Domain.Models.ShortTitle> ShortTitles,
                 List<ReceivedKeyProcessorApp.Domain.Models.Edition> Editions,
                 List<ReceivedKeyProcessorApp.Domain.Models.Segment> Segments,
                 string ExportName) LoadSelectionEntities()
        {
            var (stIds, edIds, segIds) = CaptureSelection();
            using var db = new Infrastructure.Data.KeyContext();

            // Include loads the whole subtree of each selected short title, which the XML writers
            // use when no narrower list is given.
            var shortTitles = db.ShortTitles.Include(st => st.Edition).ThenInclude(e => e.Segment)
                                            .Where(st => stIds.Contains(st.ShortTitleId))
                                            .AsNoTracking().ToList();

            var editions = db.Editions.Include(e => e.Segment)
                                      .Where(e => edIds.Contains(e.EditionId))
                                      .AsNoTracking().ToList();

            // Queried without Include, so these segments arrive with Edition unset;
            // SendSelectedToSklAsync fills it in itself.
            var segments = db.Segments.Where(s => segIds.Contains(s.SegmentId))
                                      .AsNoTracking().ToList();

            // The most specific level in the selection names the export: any segment gives
            // "Segment", otherwise any edition gives "Edition", otherwise "ShortTitle".
            var exportName = segIds.Count > 0 ? "Segment" : edIds.Count > 0 ? "Edition" : "ShortTitle";

            return (shortTitles, editions, segments, exportName);
        }

        private void QuickExportXml(string exportType)
        {
            try
            {
                var (shortTitles, editions, segments, exportName) = LoadSelectionEntities();

                // Ids of rows deleted since the tree was built load nothing, and that also ends
                // here with the message.
                if (!shortTitles.Any() && !editions.Any() && !segments.Any())
                {
                    System.Windows.MessageBox.Show("Nothing is selected.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                // The default file name follows {exportName}_{exportType}_{yyyyMMdd_HHmmss}.xml;
                // the user can change it in the dialog.
                string fileName = $"{exportName}_{exportType}_{timestamp}.xml";

                var saveDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*",
                    DefaultExt = "xml",
                    FileName = fileName
                };

                // Nothing is generated or written unless the user confirms a path.
                if (saveDialog.ShowDialog() != true)
                    return;

                var xmlContent = GenerateXmlContent(shortTitles, editions, segments, exportType);
                // WriteAllText creates or overwrites the file at the chosen path.
                File.WriteAllText(saveDialog.FileName, xmlContent);

                StatusText.Text = _lastStatusMessage = "Exported " + exportName + " to " + saveDialog.FileName;
                System.Windows.MessageBox.Show("Data exported successfully to " + saveDialog.FileName,
                    "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error exporting data: " + ex.Message,
                    "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Generates the Tier3 XML for a right-click export.  Only the selected
        /// short titles / editions / segments are written, grouped into their
        /// full Short Title > Edition > Segment hierarchy.
        /// </summary>
        private string GenerateXmlContent(List<ReceivedKeyProcessorApp.Domain.Models.ShortTitle> shortTitles,
            List<ReceivedKeyProcessorApp.Domain.Models.Edition> editions,
            List<ReceivedKeyProcessorApp.Domain.Models.Segment> segments,
            string exportType)
        {
            // The zzz specifier adds the local UTC offset to the payload timestamp.
            var timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            var issueDate = DateTime.Now.ToString("yyyy-MM-dd");

            var builder = new StringBuilder();
            builder.Append("<?xml version=\"1.0\" standalone=\"yes\"?>\n");
            builder.Append($"<Tier3Payload version=\"1.00\" timestamp=\"{timestamp}\" origin=\"DMDPS\" destination=\"SKL\">\n");
            builder.Append($"  <Key IssueDate=\"{issueDate}\">\n");

            // processedShortTitleIds decides whether an edition opens a new ShortTitle element or
            // joins the one just written.
            var processedShortTitleIds = new HashSet<int>();
            var processedEditionIds = new HashSet<int>();

            // Segments grouped under their edition.
            var segmentsByEdition = segments.GroupBy(s => s.EditionId)
                .ToDictionary(g => g.Key, g => g.ToList());

            // The edition ids to write are those of the selected editions plus the parents of any
            // selected segments, each listed once.
            var editionIds = editions.Select(e => e.EditionId)
                .Concat(segmentsByEdition.Keys).Distinct().ToList();

            // Selected segments may belong to editions that were not selected
            // themselves; load those editions so the segments can be written
            // under them.
            var editionsFromDb = editions.ToList();
            // Editions needed only because one of their segments was selected are loaded here,
            // with their segments included.
            var extraEditionIds = editionIds.Where(id => editionsFromDb.All(e => e.EditionId != id)).ToList();
            if (extraEditionIds.Count > 0)
            {
                using var db = new Infrastructure.Data.KeyContext();
                editionsFromDb.AddRange(db.Editions.Include(e => e.Segment)
                    .Where(e => extraEditionIds.Contains(e.EditionId))
                    .AsNoTracking().ToList());
            }

            // Editions of one short title are taken together, in the order their short titles first
            // appear.
            foreach (var edition in editionsFromDb.GroupBy(e => e.ShortTitleId).SelectMany(g => g))
            {
                // The parent is looked up among the selected short titles first and loaded from
                // the database only when it is absent.
                var shortTitle = shortTitles.FirstOrDefault(st => st.ShortTitleId == edition.ShortTitleId);
                if (shortTitle == null)
                {
                    // The edition was picked (or loaded from the database)
                    // but its parent short title was not - load it.
                    using var db = new Infrastructure.Data.KeyContext();
                    // A loaded parent is not added to shortTitles, so later editions of the same
                    // short title load it again; processedShortTitleIds still keeps their elements
                    // together.
                    shortTitle = db.ShortTitles
                        .Include(st => st.Edition)
                        .ThenInclude(e => e.Segment)
                        .AsNoTracking()
                        .FirstOrDefault(st => st.ShortTitleId == edition.ShortTitleId);
                    if (shortTitle == null)
                    {
                        // An edition whose short title no longer exists is left out of the output.
                        continue;
                    }
                }

                // A null list means none of this edition's segments were selected, and the writers
                // then emit every segment in the edition's Segment collection. A non-null list
                // writes only the selected segments, sorted by Number.
                var editionSegments = segmentsByEdition.TryGetValue(edition.EditionId, out var segs)
                    ? segs.OrderBy(s => s.Number).ToList()
                    : null;

                // The first edition seen for a short title opens a ShortTitle element. Later editions
                // of the same short title come straight after it and are written inside that
                // element, before its closing tag.
                if (processedShortTitleIds.Add(shortTitle.ShortTitleId))
                {
                    // First edition of this short title: wrap it in the
                    // short title, together with its matching segments.
                    builder.Append(GenerateShortTitleXml(shortTitle, "    ", exportType,
                        new List<ReceivedKeyProcessorApp.Domain.Models.Edition> { edition }, editionSegments));
                }
                else
                {
                    // A further edition of the short title just written:
                    // write it inside that short title's element.
                    builder.Length -= "    </ShortTitle>\n".Length;
                    // The subtraction just before this removes the 18 characters of the previous
                    // closing tag, which holds because the previous append for this short title
                    // ended with exactly that tag at this indent. The edition is then written at
                    // the deeper indent and the tag is put back.
                    builder.Append(GenerateEditionXml(edition, "      ", exportType, editionSegments));
                    builder.Append("    </ShortTitle>\n");
                }

                // Recorded for each edition written.
                processedEditionIds.Add(edition.EditionId);
            }

            // Short titles selected on their own have no selected edition to
            // hang off, so they go out with their editions and segments.
            foreach (var shortTitle in shortTitles.Where(s => !processedShortTitleIds.Contains(s.ShortTitleId)))
            {
                // With no specific lists, the short title is written with every edition and
                // segment loaded through Include.
                builder.Append(GenerateShortTitleXml(shortTitle, "    ", exportType));
            }

            // Closing tags are written even when no element was added.
            builder.Append("  </Key>\n");
            builder.Append("</Tier3Payload>");

            return builder.ToString();
        }

        private string GenerateEditionXml(Edition edition, string indent, string exportType,
            List<ReceivedKeyProcessorApp.Domain.Models.Segment>? specificSegments)
        {
            // SupersessionUnits and CryptoUnits are always written as "0"; dates pass through
            // FormatDate, so null becomes an empty attribute.
            var xml = $"{indent}<Edition Edition=\"{EscapeXml(edition.EditionName)}\" ALC=\"{edition.ALC}\" Classification=\"{edition.Classification}\" NATOOwnership=\"{edition.NATOOwnership}\" KeyUse=\"{edition.KeyUse}\" EffectiveDate=\"{FormatDate(edition.EffectiveDate)}\" SupersessionDate=\"{FormatDate(edition.SupersessionDate)}\" SupersessionDuration=\"{edition.SupersessionDuration}\" SupersessionUnits=\"0\" CryptoDuration=\"{edition.CryptoDuration}\" CryptoUnits=\"0\" Register=\"{edition.Register}\">\n";

            // An explicit segment list wins; otherwise every segment loaded on the edition is
            // used, sorted by Number; with neither, the edition element is written empty.
            var segmentsToExport = specificSegments
                ?? edition.Segment?.OrderBy(s => s.Number).ToList()
                ?? new List<ReceivedKeyProcessorApp.Domain.Models.Segment>();

            foreach (var segment in segmentsToExport)
            {
                xml += GenerateSegmentXml(segment, indent + "  ", exportType, edition.KeyUse);
            }

            xml += $"{indent}</Edition>\n";

            return xml;
        }

        private string GenerateShortTitleXml(ReceivedKeyProcessorApp.Domain.Models.ShortTitle shortTitle, string indent, string exportType = "Issue",
            List<ReceivedKeyProcessorApp.Domain.Models.Edition>? specificEditions = null,
            List<ReceivedKeyProcessorApp.Domain.Models.Segment>? specificSegments = null)
        {
            // Attribute values that come from text are escaped; numeric ids are written as they
            // are.
            var xml = $"{indent}<ShortTitle NationalShortTitle=\"{EscapeXml(shortTitle.NationalShortTitle)}\" MaterialType=\"{shortTitle.MaterialType}\">\n";

            // Without an explicit list, the editions are ordered by name sequence, the same order
            // the tree uses.
            var editionsToExport = specificEditions
                ?? shortTitle.Edition?.OrderBy(e => ReceivedKeyProcessorApp.Services.EditionSequencing.NameToValue(e.EditionName)).ToList()
                ?? new List<ReceivedKeyProcessorApp.Domain.Models.Edition>();

            foreach (var edition in editionsToExport)
            {
                xml += $"{indent}  <Edition Edition=\"{EscapeXml(edition.EditionName)}\" ALC=\"{edition.ALC}\" Classification=\"{edition.Classification}\" NATOOwnership=\"{edition.NATOOwnership}\" KeyUse=\"{edition.KeyUse}\" EffectiveDate=\"{FormatDate(edition.EffectiveDate)}\" SupersessionDate=\"{FormatDate(edition.SupersessionDate)}\" SupersessionDuration=\"{edition.SupersessionDuration}\" SupersessionUnits=\"0\" CryptoDuration=\"{edition.CryptoDuration}\" CryptoUnits=\"0\" Register=\"{edition.Register}\">\n";

                // Segments for this edition
                var segmentsToExport = specificSegments
                    ?? edition.Segment?.OrderBy(s => s.Number).ToList()
                    ?? new List<ReceivedKeyProcessorApp.Domain.Models.Segment>();

                foreach (var segment in segmentsToExport)
                {
                    xml += GenerateSegmentXml(segment, indent + "    ", exportType, edition.KeyUse);
                }

                xml += $"{indent}  </Edition>\n";
            }

            xml += $"{indent}</ShortTitle>\n";

            return xml;
        }

        private string GenerateSegmentXml(ReceivedKeyProcessorApp.Domain.Models.Segment segment, string indent, string exportType, int editionKeyUse)
        {
            // Either the edition's KeyUse or the segment's KeyType being 8 switches on the
            // override for this segment.
            var isCryptoVariable = editionKeyUse == 8 || segment.KeyType == 8;
            // With the override, KeySource is written as 72 whatever the segment holds.
            var keySource = isCryptoVariable ? 72 : segment.KeySource;
            // With the override, KeyStatus is 1 for a "Fill" export and 0 for any other export
            // type; without it, both values come from the segment.
            var keyStatus = isCryptoVariable
                ? (exportType == "Fill" ? 1 : 0)
                : segment.KeyStatus;
            // EncryptedKey is written escaped and as stored; entities from LoadSelectionEntities
            // carry the full column, unlike the tree rows built from LoadSegments.
            return $"{indent}<Segment UID=\"{segment.UID}\" KeySource=\"{keySource}\" KeyStatus=\"{keyStatus}\" KeyType=\"{segment.KeyType}\" Number=\"{segment.Number}\" SegmentEffectiveDate=\"{FormatDateTime(segment.SegmentEffectiveDate)}\" SegmentExpirationDate=\"{FormatDateTime(segment.SegmentExpirationDate)}\" TextID=\"{EscapeXml(segment.TextID)}\" EncryptorRegister=\"0000000000\" EncryptorSegment=\"{segment.EncryptorSegment}\" EncryptedKeySize=\"{segment.EncryptedKeySize}\" EncryptedKey=\"{EscapeXml(segment.EncryptedKey)}\" Content-Encoding=\"Base64\" EncryptionType=\"{segment.EncryptionType}\"/>\n";
        }

        private static string EscapeXml(string? value)
        {
            // Null and empty both become an empty attribute value. Example: Tom & "Jo" becomes Tom
            // &amp; &quot;Jo&quot;.
            if (string.IsNullOrEmpty(value))
                return "";

            // The ampersand is replaced first. Otherwise the ampersands introduced by the later
            // entity replacements would be escaped a second time, turning "<" into "&amp;lt;".
            return value
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        private static string FormatDate(string? date)
        {
            // Only null is changed, to empty; any other string is returned unchanged.
            if (string.IsNullOrEmpty(date))
                return "";

            // Dates are used as-is
            return date;
        }

        private static string FormatDateTime(string? date)
        {
            // Same pass-through as FormatDate, used for segment dates.
            if (string.IsNullOrEmpty(date))
                return "";

            // Dates are used as-is
            return date;
        }

        // Send to SKL - generates an 8727 file and sends it via LoadExeService
        private async Task SendSelectedToSklAsync()
        {
            // Only the segment list is used, so short titles or editions selected without any of
            // their segment rows lead to the message below.
            var (_, _, segments, _) = LoadSelectionEntities();

            if (!segments.Any())
            {
                System.Windows.MessageBox.Show("Select one or more segments to send to the SKL.",
                    "Send to SKL", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Shared with the Cancel button in the progress window and disposed in the finally
            // block below.
            var cancellationTokenSource = new CancellationTokenSource();
            var viewModel = new OutputViewModel();
            string? tempFilePath = null;

            // Non-modal output window
            var outputWindow = new Window
            {
                Title = "Send to SKL - Progress",
                Width = 700,
                Height = 500,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = System.Windows.Application.Current.MainWindow
            };

            // The window is built and shown before any work starts, so every progress line has
            // somewhere to appear.
            outputWindow.Content = CreateOutputContent(outputWindow, viewModel, cancellationTokenSource);
            // Show, not ShowDialog, so this method goes on while the window stays open.
            outputWindow.Show(); // Show non-modal so user can continue working

            try
            {
                // Load edition/short title relationships that might not be loaded
                foreach (var segment in segments)
                {
                    // Each segment without an edition gets it from its own context, together with
                    // the edition's short title, so the export service and the file name below can
                    // reach both.
                    if (segment.Edition == null)
                    {
                        using var context = new KeyContext();
                        var edition = await context.Editions
                            .Include(e => e.ShortTitle)
                            .FirstOrDefaultAsync(e => e.EditionId == segment.EditionId);
                        if (edition != null)
                        {
                            segment.Edition = edition;
                        }
                    }
                }

                // Generate 8727 content using the FDUExportService
                var fileContent = _fduExportService.Generate8727Content(segments, true);

                // Returning here still runs the finally block; tempFilePath is still null, so no
                // file is touched.
                if (fileContent == null || fileContent.Length == 0)
                {
                    viewModel.AddLine("ERROR: Failed to generate 8727 content.");
                    return;
                }

                // The file name comes from the first segment's short title, with spaces replaced
                // by underscores, or "SKL" when none was found.
                var shortTitle = segments[0].Edition?.ShortTitle;
                var tempDir = Path.GetTempPath();
                tempFilePath = Path.Combine(tempDir, $"{shortTitle?.NationalShortTitle?.Replace(" ", "_") ?? "SKL"}_{DateTime.Now:yyyyMMdd_HHmmss}.8727.bin");
                // The content sits on disk only for the run of LoadExeService and is removed by
                // the finally block.
                File.WriteAllBytes(tempFilePath, fileContent);

                viewModel.AddLine("=== Send to SKL ===");
                viewModel.AddLine($"Segments: {segments.Count}");
                viewModel.AddLine($"Temp file: {tempFilePath}");
                viewModel.AddLine($"File size: {new FileInfo(tempFilePath).Length} bytes");
                viewModel.AddLine("");

                var parameters = new ReceivedKeyProcessorApp.Services.LoadExeParameters
                {
                    FilePath = tempFilePath,
                    PrependFdu = false,
                    DiscreteFdu = true,
                    ActivityDescription = "Send to SKL"
                };

                // A Progress created on the UI thread posts each report back to that thread, so
                // AddLine updates the bound Output from there.
                var progressReporter = new System.Progress<string>(line =>
                {
                    viewModel.AddLine(line);
                });

                // Cancelling the token through the window's Cancel button can end this await with
                // OperationCanceledException, which is caught below.
                var result = await _loadExeService.ExecuteAsync(parameters, progressReporter, cancellationTokenSource.Token);

                viewModel.AddLine("");
                viewModel.AddLine($"=== Send completed ===");
                viewModel.AddLine($"Exit code: {result.ExitCode}");
                viewModel.AddLine(result.Success ? "Status: SUCCESS" : "Status: FAILED");

                System.Windows.MessageBox.Show(
                    result.Success
                        ? $"Successfully sent {segments.Count} segment(s) to SKL."
                        : $"Failed to send to SKL.\n\nExit Code: {result.ExitCode}",
                    result.Success ? "Send Successful" : "Send Failed",
                    MessageBoxButton.OK,
                    result.Success ? MessageBoxImage.Information : MessageBoxImage.Error);
            }
            catch (OperationCanceledException)
            {
                viewModel.AddLine("");
                viewModel.AddLine("=== Operation canceled by user ===");
            }
            catch (Exception ex)
            {
                viewModel.AddLine("ERROR: " + ex.Message);
            }
            finally
            {
                // Cleanup temp file
                if (!string.IsNullOrEmpty(tempFilePath) && File.Exists(tempFilePath))
                {
                    // Runs after success, failure or cancellation alike, whenever the temp file
                    // was written; a failure of the zeroize step is reported in the window rather
                    // than thrown.
                    try
                    {
                        var shredder = new ReceivedKeyProcessorApp.Models.Zeroize();
                        shredder.ZeroizeFile(tempFilePath);
                        viewModel.AddLine($"Temp file securely deleted: {tempFilePath}");
                    }
                    catch (Exception cleanEx)
                    {
                        viewModel.AddLine($"Warning: Could not securely delete temp file: {cleanEx.Message}");
                    }
                }

                // After this the Cancel button's call to Cancel throws ObjectDisposedException,
                // which its handler catches.
                cancellationTokenSource.Dispose();
            }
        }

        // Helper method to create output window content
        private Grid CreateOutputContent(Window outputWindow, OutputViewModel viewModel, CancellationTokenSource cancellationTokenSource)
        {
            // Two rows: the output box takes the remaining height, and the buttons take what they
            // need.
            var grid = new Grid { Margin = new Thickness(10) };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Output TextBox
            var outputTextBox = new TextBox
            {
                IsReadOnly = true,
                FontFamily = new System.Windows.Media.FontFamily("Consolas"),
                FontSize = 11,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                TextWrapping = TextWrapping.NoWrap,
                Margin = new Thickness(0, 0, 0, 10),
                DataContext = viewModel
            };
            Grid.SetRow(outputTextBox, 0);
            // Bound to Output through the DataContext set above; every AddLine raises
            // PropertyChanged, so the box refreshes with each line.
            outputTextBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, new System.Windows.Data.Binding("Output"));

            // Buttons panel
            var buttonPanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };

            var copyButton = new System.Windows.Controls.Button
            {
                Content = "Copy",
                Width = 100,
                Margin = new Thickness(0, 0, 10, 0)
            };
            // Clipboard errors are swallowed so that the Copy button never breaks the window.
            copyButton.Click += (s, e) => { try { System.Windows.Clipboard.SetText(viewModel.Output); } catch { } };
            buttonPanel.Children.Add(copyButton);

            var cancelButton = new System.Windows.Controls.Button
            {
                Content = "Cancel",
                Width = 100,
                Margin = new Thickness(0, 0, 10, 0)
            };
            cancelButton.Click += (s, e) =>
            {
                try
                {
                    // Cancel only signals the token; LoadExeService decides when to stop, and the
                    // button is disabled so a second click does nothing.
                    cancellationTokenSource.Cancel();
                    cancelButton.IsEnabled = false;
                }
                catch (ObjectDisposedException)
                {
                    // Already cancelled/completed - just disable the button
                    cancelButton.IsEnabled = false;
                }
            };
            buttonPanel.Children.Add(cancelButton);

            var closeButton = new System.Windows.Controls.Button
            {
                Content = "Close",
                Width = 100,
                IsCancel = true
            };
            closeButton.Click += (s, e) => outputWindow.Close();
            buttonPanel.Children.Add(closeButton);

            Grid.SetRow(buttonPanel, 1);

            grid.Children.Add(outputTextBox);
            grid.Children.Add(buttonPanel);

            return grid;
        }

        private void FillKeyToEcu()
        {
            try
            {
                // The view model comes from the application's service provider; a null result gets
                // a message instead of a dialog.
                var viewModel = ((ReceivedKeyProcessorApp.App)System.Windows.Application.Current).GetService<FillKeyToEcuViewModel>();
                if (viewModel == null)
                {
                    System.Windows.MessageBox.Show("Unable to initialize Fill Key to ECU dialog.",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                var (_, _, segments, _) = LoadSelectionEntities();
                // Only the first selected segment is used; any further ones are ignored.
                var segment = segments.FirstOrDefault();

                if (segment == null)
                {
                    System.Windows.MessageBox.Show("Select a segment to fill to the ECU.",
                        "Fill Key to ECU", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                Edition actualEdition;
                ReceivedKeyProcessorApp.Domain.Models.Segment actualSegment;
                ReceivedKeyProcessorApp.Domain.Models.ShortTitle actualShortTitle;

                // The records are loaded again with their related collections, through a
                // short-lived context, for the dialog; the context is disposed before the dialog
                // opens.
                using (var db = new KeyContext())
                {
                    actualSegment = db.Segments.FirstOrDefault(s => s.SegmentId == segment.SegmentId);
                    actualEdition = db.Editions.Include(e => e.Segment)
                        .FirstOrDefault(e => e.EditionId == actualSegment.EditionId);
                    actualShortTitle = db.ShortTitles.Include(st => st.Edition).ThenInclude(e => e.Segment)
                        .FirstOrDefault(st => st.ShortTitleId == actualEdition.ShortTitleId);
                }

                var dialog = new ReceivedKeyProcessorApp.Views.FillKeyToEcuDialog(viewModel, actualShortTitle, actualEdition, actualSegment);
                dialog.Owner = Window.GetWindow(this);
                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error opening Fill Key to ECU dialog: " + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowProperties()
        {
            // Takes the first item in selection order, which may be a header; a header's Id is -1
            // and matches no edition, so it ends at the message below.
            var firstDataRow = RowsList.SelectedItems.OfType<FastViewRowModel>().FirstOrDefault();
            if (firstDataRow == null) return;

            try
            {
                ReceivedKeyProcessorApp.Domain.Models.Segment segment;
                Edition edition;
                ReceivedKeyProcessorApp.Domain.Models.ShortTitle shortTitle;
                using (var db = new KeyContext())
                {
                    // For a segment row the segment itself is shown. For an edition or short title
                    // row, the lowest-numbered segment under it is taken.
                    segment = firstDataRow.Type == ItemType.Segment
                        ? db.Segments.AsNoTracking().FirstOrDefault(s => s.SegmentId == firstDataRow.Id)
                        : db.Segments.AsNoTracking()
                            .Where(s => firstDataRow.Type == ItemType.ShortTitle ? s.Edition.ShortTitleId == firstDataRow.Id : s.EditionId == firstDataRow.Id)
                            .OrderBy(s => s.Number).FirstOrDefault();
                    // An edition or short title without segments also shows this message.
                    if (segment == null)
                    {
                        System.Windows.MessageBox.Show("Select a segment to view its properties.",
                            "Properties", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // Looked up from the segment's own EditionId, so the dialog always shows the
                    // chain the segment belongs to.
                    edition = db.Editions.AsNoTracking().FirstOrDefault(e => e.EditionId == segment.EditionId);
                    shortTitle = edition != null ? db.ShortTitles.AsNoTracking().FirstOrDefault(st => st.ShortTitleId == edition.ShortTitleId) : null;
                }
                // No dialog opens if the edition or short title could not be found.
                if (shortTitle != null && edition != null)
                {
                    new ReceivedKeyProcessorApp.Dialogs.SegmentPropertiesDialog(
                        shortTitle, edition, segment) { Owner = Window.GetWindow(this) }.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Error opening Properties dialog: " + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #region Enhanced Filter Event Handlers

        private async void DatabaseFilter_FilterApplied(object? sender, ReceivedKeyProcessorApp.Controls.FilterAppliedEventArgs e)
        {
            try
            {
                // A result with no tokens clears the filter.
                if (e.FilterResult.Tokens.Any())
                {
                    // Filter to be applied on _shortTitles + additional properties from Editions and Segments.
                    StatusText.Text = "Applying filter...";

                    // Apply the enhanced filter
                    var sourceTitles = _filteredShortTitles ?? _shortTitles;
                    // A new filter is applied to the current filtered list when one exists, so
                    // successive filters narrow the results rather than replacing them. The
                    // browser loads short titles alone, so their editions and segments are loaded
                    // here for the filter to match.
                    var loadedTitles = await Task.Run(() => FilterHelper.LoadEditionsAndSegments(sourceTitles));
                    // Flattens the loaded short titles, editions and segments into the record
                    // shape that FilterEngine matches against.
                    var hierarchicalRecords = FilterHelper.BuildHierarchicalRecords(loadedTitles);

                    // The engine returns the matching records; FilterHelper.ToShortTitles then
                    // maps them back to the short titles just loaded.
                    var filteredRecords = await _filterEngine.ApplyFilterAsync(hierarchicalRecords, e.FilterResult);

                    // Convert back to short titles for display
                    _filteredShortTitles = FilterHelper.ToShortTitles(filteredRecords, loadedTitles);

                    // The message compares against the list the filter was applied to, which may
                    // already be a filtered one.
                    _lastStatusMessage = $"Filter applied: {_filteredShortTitles.Count} of {sourceTitles.Count} records match. The Filter was {e.FilterText}";
                }
                else
                {
                    // Clear filter - show all records
                    _filteredShortTitles = null;
                    // Clearing a filter returns to the full list from the last load.
                    _lastStatusMessage = $"All {_shortTitles.Count} records displayed";
                }

                StatusText.Text = _lastStatusMessage;
                // Rebuilding collapses all rows and shows either the matches or the full list, in
                // the current sort order.
                RebuildRows();
            }
            catch (Exception ex)
            {
                // On failure the previous filter state and rows stay as they were.
                StatusText.Text = "Filter error: " + ex.Message;
            }
        }

        #endregion

        // ========== Event Handlers ==========

        // Copies the status message to the clipboard
        private void CopyStatusMessage_Click(object sender, RoutedEventArgs e)
        {
            // Clipboard failures are ignored, so the copy button never raises an error.
            try { Clipboard.SetText(StatusText.Text ?? string.Empty); } catch { }
        }

        // View model for the Send to SKL output window
        private class OutputViewModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Accumulated text of the progress window; it only grows.
            /// </summary>
            private string _output = string.Empty;

            public event PropertyChangedEventHandler? PropertyChanged;

            public string Output
            {
                get => _output;
                set
                {
                    _output = value;
                    // Raised on every assignment so the bound TextBox always shows the latest
                    // text.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Output)));
                }
            }

            public void AddLine(string line)
            {
                // Each call rebuilds the whole string and raises PropertyChanged once; an empty
                // line adds just a newline.
                Output = Output + line + Environment.NewLine;
            }
        }
    }
}
