/*
 * Shows a three-level tree of short titles, their editions and those editions' segments, using the
 * ShortTitle, Edition and Segment display models. The collection arrives through
 * ShortTitleItemsSource, and its change callback copies it into the inherited ItemsSource. Each
 * change of tree selection writes the chosen model and its owners to the three Selected
 * properties. Expansion works through each model's IsExpanded flag, set both by the public expand
 * and collapse helpers and by double-clicks, which hit-test to an item's data and raise a bubbling
 * routed event when a node opens.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Controls;

/// <summary>
/// Hierarchical data grid control for displaying ShortTitle -> Edition -> Segment hierarchy
/// </summary>
public class HierarchicalDataGrid : TreeView
{
    #region Dependency Properties

    /// <summary>
    /// Parent lookup on selection, FindShortTitle and the expand and collapse helpers all read this
    /// property, so assigning the inherited ItemsSource directly fills the tree but leaves those
    /// features nothing to search.
    /// </summary>
    public static readonly DependencyProperty ShortTitleItemsSourceProperty =
        DependencyProperty.Register(
            nameof(ShortTitleItemsSource),
            typeof(ObservableCollection<ShortTitleDisplayModel>),
            typeof(HierarchicalDataGrid),
            new PropertyMetadata(null, OnShortTitleItemsSourceChanged));

    public ObservableCollection<ShortTitleDisplayModel>? ShortTitleItemsSource
    {
        get => (ObservableCollection<ShortTitleDisplayModel>?)GetValue(ShortTitleItemsSourceProperty);
        set => SetValue(ShortTitleItemsSourceProperty, value);
    }

    /// <summary>
    /// The selection properties have no change callback, so setting one from outside selects no
    /// tree item. They are registered with plain PropertyMetadata and bind one-way by default, so a
    /// view model needs an explicit two-way binding to receive the selection.
    /// </summary>
    public static readonly DependencyProperty SelectedShortTitleProperty =
        DependencyProperty.Register(
            nameof(SelectedShortTitle),
            typeof(ShortTitleDisplayModel),
            typeof(HierarchicalDataGrid),
            new PropertyMetadata(null));

    public ShortTitleDisplayModel? SelectedShortTitle
    {
        get => (ShortTitleDisplayModel?)GetValue(SelectedShortTitleProperty);
        set => SetValue(SelectedShortTitleProperty, value);
    }

    public static readonly DependencyProperty SelectedEditionProperty =
        DependencyProperty.Register(
            nameof(SelectedEdition),
            typeof(EditionDisplayModel),
            typeof(HierarchicalDataGrid),
            new PropertyMetadata(null));

    public EditionDisplayModel? SelectedEdition
    {
        get => (EditionDisplayModel?)GetValue(SelectedEditionProperty);
        set => SetValue(SelectedEditionProperty, value);
    }

    public static readonly DependencyProperty SelectedSegmentProperty =
        DependencyProperty.Register(
            nameof(SelectedSegment),
            typeof(SegmentDisplayModel),
            typeof(HierarchicalDataGrid),
            new PropertyMetadata(null));

    public SegmentDisplayModel? SelectedSegment
    {
        get => (SegmentDisplayModel?)GetValue(SelectedSegmentProperty);
        set => SetValue(SelectedSegmentProperty, value);
    }

    #endregion

    /// <summary>
    /// Event raised when a ShortTitle node is expanded
    /// </summary>
    public static readonly RoutedEvent ShortTitleExpandedEvent = EventManager.RegisterRoutedEvent(
        nameof(ShortTitleExpanded),
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(HierarchicalDataGrid));

    /// <summary>
    /// The arguments carry the grid as source, not the node that opened, so handlers cannot tell
    /// from them which branch expanded.
    /// </summary>
    public event RoutedEventHandler ShortTitleExpanded
    {
        add { AddHandler(ShortTitleExpandedEvent, value); }
        remove { RemoveHandler(ShortTitleExpandedEvent, value); }
    }

    /// <summary>
    /// Event raised when an Edition node is expanded
    /// </summary>
    public static readonly RoutedEvent EditionExpandedEvent = EventManager.RegisterRoutedEvent(
        nameof(EditionExpanded),
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(HierarchicalDataGrid));

    public event RoutedEventHandler EditionExpanded
    {
        add { AddHandler(EditionExpandedEvent, value); }
        remove { RemoveHandler(EditionExpandedEvent, value); }
    }

    /// <summary>
    /// Setting DefaultStyleKey makes WPF look up the default style under this type instead of
    /// TreeView's.
    /// </summary>
    public HierarchicalDataGrid()
    {
        DefaultStyleKey = typeof(HierarchicalDataGrid);
        
        // Handle selection changes
        this.SelectedItemChanged += HierarchicalDataGrid_SelectedItemChanged;
        this.MouseDoubleClick += HierarchicalDataGrid_MouseDoubleClick;
    }

    /// <summary>
    /// Runs whenever the collection instance is replaced, including with null, which empties the
    /// tree. Additions to and removals from the same ObservableCollection are tracked by
    /// ItemsSource without this callback running.
    /// </summary>
    private static void OnShortTitleItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (HierarchicalDataGrid)d;
        control.ItemsSource = e.NewValue as ObservableCollection<ShortTitleDisplayModel>;
    }

    /// <summary>
    /// A change to null, or to an item of any other type, matches no branch, and all three
    /// properties keep their previous values.
    /// </summary>
    private void HierarchicalDataGrid_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // Update selected item properties
        if (e.NewValue is ShortTitleDisplayModel shortTitle)
        {
            SelectedShortTitle = shortTitle;
            SelectedEdition = null;
            SelectedSegment = null;
        }
        else if (e.NewValue is EditionDisplayModel edition)
        {
            // SelectedShortTitle follows the short title that owns this edition.
            SelectedShortTitle = ShortTitleItemsSource?.FirstOrDefault(st => st.Editions.Contains(edition));
            // If no short title contains this edition, or the source is null, the lookup above
            // yields null, so SelectedShortTitle is cleared while SelectedEdition is still set.
            SelectedEdition = edition;
            SelectedSegment = null;
        }
        else if (e.NewValue is SegmentDisplayModel segment)
        {
            // SelectedShortTitle and SelectedEdition follow the branch that owns this segment.
            SelectedSegment = segment;
            // SelectedSegment is assigned first. If the parent search finds no owner,
            // SelectedShortTitle and SelectedEdition keep what they held before, possibly from
            // another branch.
            SelectParentsOfSegment(segment);
        }
    }

    /// <summary>
    /// Scans short titles and their editions in order and stops at the first edition whose Segments
    /// contains the segment, so if one segment object is shared, the earliest branch wins. For
    /// example, with three short titles of four editions each and the segment in the last edition,
    /// all twelve editions are checked.
    /// </summary>
    private void SelectParentsOfSegment(SegmentDisplayModel segment)
    {
        if (ShortTitleItemsSource == null)
        {
            return;
        }

        foreach (var shortTitle in ShortTitleItemsSource)
        {
            foreach (var edition in shortTitle.Editions)
            {
                if (edition.Segments.Contains(segment))
                {
                    SelectedShortTitle = shortTitle;
                    SelectedEdition = edition;
                    return;
                }
            }
        }
    }

    private void HierarchicalDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Toggle expansion on double-click
        var item = GetItemAtPosition(e.GetPosition(this));
        if (item != null)
        {
            ToggleItemExpansion(item);
        }
    }

    /// <summary>
    /// Expands all ShortTitle groups
    /// </summary>
    public void ExpandAllShortTitles()
    {
        // Sets IsExpanded on every short title and on each of its editions, but unlike
        // ExpandShortTitle it raises no routed event, and segments are untouched.
        if (ShortTitleItemsSource != null)
        {
            foreach (var shortTitle in ShortTitleItemsSource)
            {
                shortTitle.IsExpanded = true;
                if (shortTitle.Editions != null)
                {
                    foreach (var edition in shortTitle.Editions)
                    {
                        edition.IsExpanded = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collapses all ShortTitle groups
    /// </summary>
    public void CollapseAllShortTitles()
    {
        if (ShortTitleItemsSource != null)
        {
            foreach (var shortTitle in ShortTitleItemsSource)
            {
                shortTitle.IsExpanded = false;
                if (shortTitle.Editions != null)
                {
                    foreach (var edition in shortTitle.Editions)
                    {
                        edition.IsExpanded = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expands a specific ShortTitle group
    /// </summary>
    public void ExpandShortTitle(string shortTitleName)
    {
        // Only the named short title opens, and its editions keep their own IsExpanded values.
        // ShortTitleExpanded is raised even when the node was already open, because the prior
        // state is never checked.
        if (ShortTitleItemsSource != null)
        {
            var shortTitle = FindShortTitle(shortTitleName);
            if (shortTitle != null)
            {
                shortTitle.IsExpanded = true;
                RaiseEvent(new RoutedEventArgs(ShortTitleExpandedEvent, this));
            }
        }
    }

    /// <summary>
    /// Collapses a specific ShortTitle group
    /// </summary>
    public void CollapseShortTitle(string shortTitleName)
    {
        if (ShortTitleItemsSource != null)
        {
            var shortTitle = FindShortTitle(shortTitleName);
            if (shortTitle != null)
            {
                shortTitle.IsExpanded = false;
            }
        }
    }

    private object? GetItemAtPosition(Point position)
    {
        var hitTest = InputHitTest(position) as FrameworkElement;
        // Climbs the visual tree to the nearest TreeViewItem. Nested items sit inside their
        // parents, so a click on a segment row stops at the segment's item rather than its
        // edition's. A hit that is not a FrameworkElement ends the walk with null.
        while (hitTest != null && !(hitTest is TreeViewItem))
        {
            hitTest = System.Windows.Media.VisualTreeHelper.GetParent(hitTest) as FrameworkElement;
        }

        if (hitTest is TreeViewItem treeViewItem)
        {
            return treeViewItem.DataContext;
        }

        return null;
    }

    /// <summary>
    /// Only short titles and editions toggle; segments and other objects are ignored. Each opening
    /// raises that level's routed event and each closing raises none, so opening and closing a node
    /// twice raises two events.
    /// </summary>
    private void ToggleItemExpansion(object item)
    {
        if (item is ShortTitleDisplayModel shortTitle)
        {
            shortTitle.IsExpanded = !shortTitle.IsExpanded;
            if (shortTitle.IsExpanded)
            {
                RaiseEvent(new RoutedEventArgs(ShortTitleExpandedEvent, this));
            }
        }
        else if (item is EditionDisplayModel edition)
        {
            edition.IsExpanded = !edition.IsExpanded;
            if (edition.IsExpanded)
            {
                RaiseEvent(new RoutedEventArgs(EditionExpandedEvent, this));
            }
        }
    }

    /// <summary>
    /// Uses string equality, which is ordinal and case-sensitive, and returns the first match when
    /// names repeat. No match gives null, and the callers then do nothing.
    /// </summary>
    private ShortTitleDisplayModel? FindShortTitle(string shortTitleName)
    {
        if (ShortTitleItemsSource != null)
        {
            return ShortTitleItemsSource.FirstOrDefault(st => st.ShortTitle == shortTitleName);
        }
        return null;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
    }
}
