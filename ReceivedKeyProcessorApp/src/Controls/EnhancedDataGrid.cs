/*
 * Extends the WPF DataGrid with three features: grouping by a named property, expand and collapse
 * calls that find groups in the default collection view, and a row-details area that shows each
 * row's child collection in a TreeView. Three string dependency properties drive it. Changing
 * Grouping regroups the view, setting HierarchicalProperty installs the TreeView details template
 * when none exists, and changing ChildItemsSource rebuilds that template with the new path. Loaded
 * and OnApplyTemplate repeat the grouping and template setup, so values set before the items
 * arrive still take effect. A double-click flips an IsExpanded property on the selected item
 * through reflection and raises a bubbling event when it turns on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ReceivedKeyProcessorApp.Controls
{
    /// <summary>
    /// Grouping and ChildItemsSource are used as property paths, while HierarchicalProperty is only
    /// tested for null or empty and so acts as an on/off switch.
    /// </summary>
    public class EnhancedDataGrid : DataGrid
    {
        #region Dependency Properties

        /// <summary>
        /// Names the item property whose value groups the rows. The callback runs only when the
        /// value actually changes, so assigning the same name again does not regroup.
        /// </summary>
        public static readonly DependencyProperty GroupingProperty =
            DependencyProperty.Register("Grouping", typeof(string), typeof(EnhancedDataGrid),
                new PropertyMetadata(null, OnGroupingChanged));

        public string Grouping
        {
            get => (string)GetValue(GroupingProperty);
            set => SetValue(GroupingProperty, value);
        }

        public static readonly DependencyProperty HierarchicalPropertyProperty =
            DependencyProperty.Register("HierarchicalProperty", typeof(string), typeof(EnhancedDataGrid),
                new PropertyMetadata(null, OnHierarchicalPropertyChanged));

        public string HierarchicalProperty
        {
            get => (string)GetValue(HierarchicalPropertyProperty);
            set => SetValue(HierarchicalPropertyProperty, value);
        }

        /// <summary>
        /// Property path, relative to each row item, that feeds the TreeView in row details; a null
        /// value falls back to Children when the template is built.
        /// </summary>
        public static readonly DependencyProperty ChildItemsSourceProperty =
            DependencyProperty.Register("ChildItemsSource", typeof(string), typeof(EnhancedDataGrid),
                new PropertyMetadata(null, OnChildItemsSourceChanged));

        public string ChildItemsSource
        {
            get => (string)GetValue(ChildItemsSourceProperty);
            set => SetValue(ChildItemsSourceProperty, value);
        }

        #endregion

        #region RoutedEvents

        /// <summary>
        /// All three events bubble and carry only this grid as their source, so handlers cannot
        /// tell from the arguments which group or item changed.
        /// </summary>
        public static readonly RoutedEvent GroupExpandedEvent =
            EventManager.RegisterRoutedEvent("GroupExpanded", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(EnhancedDataGrid));

        public static readonly RoutedEvent GroupCollapsedEvent =
            EventManager.RegisterRoutedEvent("GroupCollapsed", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(EnhancedDataGrid));

        public static readonly RoutedEvent HierarchicalItemExpandedEvent =
            EventManager.RegisterRoutedEvent("HierarchicalItemExpanded", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(EnhancedDataGrid));

        public event RoutedEventHandler GroupExpanded
        {
            add => AddHandler(GroupExpandedEvent, value);
            remove => RemoveHandler(GroupExpandedEvent, value);
        }

        public event RoutedEventHandler GroupCollapsed
        {
            add => AddHandler(GroupCollapsedEvent, value);
            remove => RemoveHandler(GroupCollapsedEvent, value);
        }

        public event RoutedEventHandler HierarchicalItemExpanded
        {
            add => AddHandler(HierarchicalItemExpandedEvent, value);
            remove => RemoveHandler(HierarchicalItemExpandedEvent, value);
        }

        #endregion

        public EnhancedDataGrid()
        {
            // Points theme style lookup at this type instead of at DataGrid's style.
            DefaultStyleKey = typeof(EnhancedDataGrid);
            this.Loaded += EnhancedDataGrid_Loaded;
            this.SelectionChanged += EnhancedDataGrid_SelectionChanged;
            this.MouseDoubleClick += EnhancedDataGrid_MouseDoubleClick;
        }

        /// <summary>
        /// d is this grid or a derived type, since each property is registered with
        /// EnhancedDataGrid as its owner.
        /// </summary>
        private static void OnGroupingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (EnhancedDataGrid)d;
            grid.UpdateGrouping();
        }

        private static void OnHierarchicalPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (EnhancedDataGrid)d;
            grid.UpdateHierarchicalDisplay();
        }

        private static void OnChildItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (EnhancedDataGrid)d;
            grid.UpdateChildItemsBinding();
        }

        /// <summary>
        /// Reapplies grouping once the grid is loaded, which covers an ItemsSource assigned after
        /// Grouping; later ItemsSource changes do not regroup by themselves.
        /// </summary>
        private void EnhancedDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateGrouping();
            UpdateHierarchicalDisplay();
        }

        /// <summary>
        /// Shows row details for the selected row. After the first selection made while
        /// HierarchicalProperty is set, the mode stays VisibleWhenSelected.
        /// </summary>
        private void EnhancedDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedItem != null && !string.IsNullOrEmpty(HierarchicalProperty))
            {
                UpdateRowDetailsVisibility();
            }
        }

        /// <summary>
        /// Acts on SelectedItem rather than hit-testing the row under the pointer, so a
        /// double-click on a header or an empty area still toggles the current selection.
        /// </summary>
        private void EnhancedDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectedItem != null && !string.IsNullOrEmpty(HierarchicalProperty))
            {
                ToggleHierarchicalItem(SelectedItem);
            }
        }

        /// <summary>
        /// DeferRefresh holds regrouping until it is disposed, so Clear plus Add cost one refresh
        /// and leave exactly one group description. The default view is shared with other bindings
        /// to the same collection that lack their own view, so they show the grouping too. A null
        /// or empty Grouping returns early and leaves any existing group descriptions in place.
        /// </summary>
        public void UpdateGrouping()
        {
            if (!string.IsNullOrEmpty(Grouping) && ItemsSource != null)
            {
                var view = CollectionViewSource.GetDefaultView(ItemsSource);
                if (view != null)
                {
                    using (view.DeferRefresh())
                    {
                        view.GroupDescriptions.Clear();
                        view.GroupDescriptions.Add(new PropertyGroupDescription(Grouping));
                    }
                }
            }
        }

        /// <summary>
        /// Matches groups by their string form, so ExpandGroup(3) finds a group whose Name is the
        /// int 3 or the string "3", and a null key matches a group with a null Name. Only the first
        /// top-level match is handled, and subgroups are not searched. Groups is null on an
        /// ungrouped view, so grouping must already be applied.
        /// </summary>
        public void ExpandGroup(object groupKey)
        {
            if (ItemsSource == null) return;
            
            var view = CollectionViewSource.GetDefaultView(ItemsSource);
            if (view != null)
            {
                foreach (var group in view.Groups)
                {
                    if (group is CollectionViewGroup collectionGroup)
                    {
                        if (collectionGroup.Name?.ToString() == groupKey?.ToString())
                        {
                            ExpandGroupInternal(collectionGroup);
                            // GroupExpanded is raised only on a match; an unknown key returns
                            // silently.
                            RaiseEvent(new RoutedEventArgs(GroupExpandedEvent, this));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as ExpandGroup: the first top-level group whose Name string equals
        /// the key's, with GroupCollapsed raised only on a match.
        /// </summary>
        public void CollapseGroup(object groupKey)
        {
            if (ItemsSource == null) return;
            
            var view = CollectionViewSource.GetDefaultView(ItemsSource);
            if (view != null)
            {
                foreach (var group in view.Groups)
                {
                    if (group is CollectionViewGroup collectionGroup)
                    {
                        if (collectionGroup.Name?.ToString() == groupKey?.ToString())
                        {
                            CollapseGroupInternal(collectionGroup);
                            RaiseEvent(new RoutedEventArgs(GroupCollapsedEvent, this));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visits only top-level groups and raises no GroupExpanded event; grouping must be applied
        /// first so that Groups is not null.
        /// </summary>
        public void ExpandAllGroups()
        {
            if (ItemsSource == null) return;
            
            var view = CollectionViewSource.GetDefaultView(ItemsSource);
            if (view != null)
            {
                foreach (var group in view.Groups)
                {
                    if (group is CollectionViewGroup collectionGroup)
                    {
                        ExpandGroupInternal(collectionGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ExpandAllGroups: it covers top-level groups only and raises no GroupCollapsed
        /// event.
        /// </summary>
        public void CollapseAllGroups()
        {
            if (ItemsSource == null) return;
            
            var view = CollectionViewSource.GetDefaultView(ItemsSource);
            if (view != null)
            {
                foreach (var group in view.Groups)
                {
                    if (group is CollectionViewGroup collectionGroup)
                    {
                        CollapseGroupInternal(collectionGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Works on any item type that exposes a writable IsExpanded property, found by reflection
        /// on the runtime type; items without one are left alone. A null value reads as false.
        /// Example: false becomes true and HierarchicalItemExpanded is raised; true becomes false
        /// with no event.
        /// </summary>
        public void ToggleHierarchicalItem(object item)
        {
            if (item == null) return;

            var property = item.GetType().GetProperty("IsExpanded");
            if (property != null && property.CanWrite)
            {
                var isExpanded = (property.GetValue(item) as bool?).GetValueOrDefault();
                property.SetValue(item, !isExpanded);

                if (!isExpanded)
                {
                    RaiseEvent(new RoutedEventArgs(HierarchicalItemExpandedEvent, this));
                }
            }
        }

        /// <summary>
        /// Builds the TreeView details template only when RowDetailsTemplate is null, so a template
        /// supplied in XAML or by a style is kept.
        /// </summary>
        private void UpdateHierarchicalDisplay()
        {
            if (!string.IsNullOrEmpty(HierarchicalProperty))
            {
                if (RowDetailsTemplate == null)
                {
                    CreateDefaultHierarchicalTemplate();
                }
            }
        }

        /// <summary>
        /// An empty ChildItemsSource returns early, so the previously built template and its old
        /// path stay in use.
        /// </summary>
        private void UpdateChildItemsBinding()
        {
            if (!string.IsNullOrEmpty(ChildItemsSource))
            {
                UpdateRowDetailsTemplate();
            }
        }

        private void UpdateRowDetailsVisibility()
        {
            if (!string.IsNullOrEmpty(HierarchicalProperty))
            {
                this.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
            }
        }

        private void ExpandGroupInternal(CollectionViewGroup group)
        {
        }

        private void CollapseGroupInternal(CollectionViewGroup group)
        {
        }

        /// <summary>
        /// The TreeView's ItemsSource binds to the ChildItemsSource path on the row's data context,
        /// or to Children when that path is null. Each call creates a new DataTemplate and replaces
        /// RowDetailsTemplate.
        /// </summary>
        private void CreateDefaultHierarchicalTemplate()
        {
            var treeViewFactory = new FrameworkElementFactory(typeof(TreeView));
            var itemsSourceBinding = new Binding(ChildItemsSource ?? "Children");
            treeViewFactory.SetBinding(ItemsControl.ItemsSourceProperty, itemsSourceBinding);

            var rowDetailsTemplate = new DataTemplate();
            rowDetailsTemplate.VisualTree = treeViewFactory;

            RowDetailsTemplate = rowDetailsTemplate;
        }

        /// <summary>
        /// Rebuilds only when a template already exists, and then replaces it whatever its origin,
        /// including one from XAML. With no template yet, the new path is picked up when
        /// UpdateHierarchicalDisplay builds one.
        /// </summary>
        private void UpdateRowDetailsTemplate()
        {
            if (RowDetailsTemplate != null)
            {
                CreateDefaultHierarchicalTemplate();
            }
        }

        // Override OnApplyTemplate to ensure proper initialization
        public override void OnApplyTemplate()
        {
            // Both updates are repeatable: grouping clears before adding, and the template is
            // built only when missing. Running them here and again on Loaded therefore leaves one
            // group description and one template.
            base.OnApplyTemplate();
            UpdateGrouping();
            UpdateHierarchicalDisplay();
        }
    }
}
