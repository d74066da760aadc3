/*
 * Gives a ListView the same grouping, expand and collapse, and IsExpanded toggling as the grid
 * control, with an empty GridView as its starting View. Grouping names the item property that the
 * shared default collection view groups by, and each change reapplies it; Loaded and
 * OnApplyTemplate repeat that setup. Setting HierarchicalProperty installs a template showing each
 * item's ShortTitle when no ItemTemplate exists, and changing ChildItemsSource rebuilds that
 * template. A double-click toggles IsExpanded on the selected item by reflection and raises a
 * bubbling event when it turns on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ReceivedKeyProcessorApp.Controls
{
    /// <summary>
    /// HierarchicalProperty and ChildItemsSource are only tested for null or empty here; neither
    /// value is used as a binding path.
    /// </summary>
    public class EnhancedDataTable : ListView
    {
        #region Dependency Properties

        /// <summary>
        /// Property name passed to PropertyGroupDescription; the callback runs only when the value
        /// actually changes.
        /// </summary>
        public static readonly DependencyProperty GroupingProperty =
            DependencyProperty.Register("Grouping", typeof(string), typeof(EnhancedDataTable),
                new PropertyMetadata(null, OnGroupingChanged));

        public string Grouping
        {
            get => (string)GetValue(GroupingProperty);
            set => SetValue(GroupingProperty, value);
        }

        /// <summary>
        /// Any non-empty value enables the default ShortTitle item template; the text itself is not
        /// read.
        /// </summary>
        public static readonly DependencyProperty HierarchicalPropertyProperty =
            DependencyProperty.Register("HierarchicalProperty", typeof(string), typeof(EnhancedDataTable),
                new PropertyMetadata(null, OnHierarchicalPropertyChanged));

        public string HierarchicalProperty
        {
            get => (string)GetValue(HierarchicalPropertyProperty);
            set => SetValue(HierarchicalPropertyProperty, value);
        }

        /// <summary>
        /// A non-empty change rebuilds the item template, but only if one already exists.
        /// </summary>
        public static readonly DependencyProperty ChildItemsSourceProperty =
            DependencyProperty.Register("ChildItemsSource", typeof(string), typeof(EnhancedDataTable),
                new PropertyMetadata(null, OnChildItemsSourceChanged));

        public string ChildItemsSource
        {
            get => (string)GetValue(ChildItemsSourceProperty);
            set => SetValue(ChildItemsSourceProperty, value);
        }

        #endregion

        #region RoutedEvents

        /// <summary>
        /// These bubbling events carry only this list as their source, with no group key or item in
        /// the arguments.
        /// </summary>
        public static readonly RoutedEvent GroupExpandedEvent =
            EventManager.RegisterRoutedEvent("GroupExpanded", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(EnhancedDataTable));

        public static readonly RoutedEvent GroupCollapsedEvent =
            EventManager.RegisterRoutedEvent("GroupCollapsed", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(EnhancedDataTable));

        public static readonly RoutedEvent HierarchicalItemExpandedEvent =
            EventManager.RegisterRoutedEvent("HierarchicalItemExpanded", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(EnhancedDataTable));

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

        /// <summary>
        /// The GridView starts with no columns, so callers add GridViewColumn entries to show data.
        /// DefaultStyleKey points theme style lookup at this type instead of at ListView's style.
        /// </summary>
        public EnhancedDataTable()
        {
            DefaultStyleKey = typeof(EnhancedDataTable);
            this.View = CreateDefaultGridView();
            this.Loaded += EnhancedDataTable_Loaded;
            this.SelectionChanged += EnhancedDataTable_SelectionChanged;
            this.MouseDoubleClick += EnhancedDataTable_MouseDoubleClick;
        }

        /// <summary>
        /// d is this list or a derived type, since each property is registered with
        /// EnhancedDataTable as its owner.
        /// </summary>
        private static void OnGroupingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (EnhancedDataTable)d;
            grid.UpdateGrouping();
        }

        private static void OnHierarchicalPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (EnhancedDataTable)d;
            grid.UpdateHierarchicalDisplay();
        }

        private static void OnChildItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (EnhancedDataTable)d;
            grid.UpdateChildItemsBinding();
        }

        /// <summary>
        /// Applies grouping and the default template once the list is loaded, which covers an
        /// ItemsSource set after Grouping; later ItemsSource changes do not regroup by themselves.
        /// </summary>
        private void EnhancedDataTable_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateGrouping();
            UpdateHierarchicalDisplay();
        }

        private void EnhancedDataTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedItem != null && !string.IsNullOrEmpty(HierarchicalProperty))
            {
                UpdateRowDetailsVisibility();
            }
        }

        /// <summary>
        /// Acts on SelectedItem rather than on the item under the pointer, so a double-click
        /// anywhere in the list toggles the current selection.
        /// </summary>
        private void EnhancedDataTable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectedItem != null && !string.IsNullOrEmpty(HierarchicalProperty))
            {
                ToggleHierarchicalItem(SelectedItem);
            }
        }

        /// <summary>
        /// DeferRefresh batches Clear and Add into one regroup when it is disposed, leaving exactly
        /// one group description. The default view is shared with other bindings to the same
        /// collection that lack their own view, so the grouping shows there too. A null or empty
        /// Grouping leaves existing descriptions untouched.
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
        /// Compares Name and key by ToString, so a key of 7 matches a group named 7 or "7", and
        /// null matches a null Name. The search stops at the first top-level match and raises
        /// GroupExpanded only then. Groups is null on an ungrouped view, so grouping must already
        /// be in place.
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
                            RaiseEvent(new RoutedEventArgs(GroupExpandedEvent, this));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as ExpandGroup and raises GroupCollapsed only when a top-level
        /// group's Name string equals the key's.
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
        /// Covers top-level groups only and, unlike ExpandGroup, raises no event; grouping must be
        /// applied so that Groups is not null.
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
        /// Covers top-level groups only and raises no GroupCollapsed event.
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
        /// Reflection looks for IsExpanded on the item's runtime type; items without it, or with it
        /// read-only, are ignored. A null value counts as false. Example: an item at false becomes
        /// true and HierarchicalItemExpanded is raised; an item at true becomes false with no
        /// event.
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
        /// Builds the empty GridView used as the list's initial View.
        /// </summary>
        private GridView CreateDefaultGridView()
        {
            var gridView = new GridView();
            this.View = gridView;
            return gridView;
        }

        /// <summary>
        /// Builds the ShortTitle template only when ItemTemplate is null, so a template from XAML
        /// or a style takes precedence.
        /// </summary>
        private void UpdateHierarchicalDisplay()
        {
            if (!string.IsNullOrEmpty(HierarchicalProperty))
            {
                if (ItemTemplate == null)
                {
                    CreateDefaultHierarchicalTemplate();
                }
            }
        }

        /// <summary>
        /// An empty ChildItemsSource returns early and leaves the current template as it is.
        /// </summary>
        private void UpdateChildItemsBinding()
        {
            if (!string.IsNullOrEmpty(ChildItemsSource))
            {
                UpdateItemTemplate();
            }
        }

        private void UpdateRowDetailsVisibility()
        {
            if (!string.IsNullOrEmpty(HierarchicalProperty))
            {
                // For ListView, we don't have RowDetailsVisibilityMode
            }
        }

        private void ExpandGroupInternal(CollectionViewGroup group)
        {
        }

        private void CollapseGroupInternal(CollectionViewGroup group)
        {
        }

        /// <summary>
        /// Each item renders as a vertical StackPanel holding one TextBlock bound to the item's
        /// ShortTitle. An item without that property shows empty text, since WPF reports binding
        /// failures in trace output instead of throwing. Each call replaces ItemTemplate with a new
        /// DataTemplate.
        /// </summary>
        private void CreateDefaultHierarchicalTemplate()
        {
            var itemTemplate = new FrameworkElementFactory(typeof(StackPanel));
            itemTemplate.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

            var textBlock = new FrameworkElementFactory(typeof(TextBlock));
            var binding = new Binding
            {
                Path = new System.Windows.PropertyPath("ShortTitle")
            };
            textBlock.SetBinding(TextBlock.TextProperty, binding);

            itemTemplate.AppendChild(textBlock);

            var dataTemplate = new DataTemplate();
            dataTemplate.VisualTree = itemTemplate;

            ItemTemplate = dataTemplate;
        }

        /// <summary>
        /// Rebuilds only when ItemTemplate is already set, and then replaces it whatever its
        /// origin. With none set, nothing happens until UpdateHierarchicalDisplay builds one.
        /// </summary>
        private void UpdateItemTemplate()
        {
            if (ItemTemplate != null)
            {
                CreateDefaultHierarchicalTemplate();
            }
        }

        // Override OnApplyTemplate to ensure proper initialization
        public override void OnApplyTemplate()
        {
            // Both calls are repeatable: grouping clears before adding, and the template is built
            // only when missing. This call and the Loaded handler therefore do not stack group
            // descriptions or templates.
            base.OnApplyTemplate();
            UpdateGrouping();
            UpdateHierarchicalDisplay();
        }
    }
}
