/*
 * Shows the short titles loaded by a HierarchicalViewModel in a tree that can be narrowed by a
 * text search and a material-type filter. The view model keeps the full ShortTitles list.
 * FilterData builds a new collection of matches and assigns it straight to the tree's ItemsSource,
 * so the tree shows that copy rather than the view model's list. For that reason, initial loading
 * and refresh both end by calling FilterData, and so do the search and filter handlers. Handler
 * failures go through HandleError, which puts the message in StatusMessage and in a message box.
 */
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Queryable = System.Linq.Queryable;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class EnhancedHierarchicalShortTitlesControl : UserControl
    {
        /// <summary>
        /// Also serves as the DataContext; it owns the loaded ShortTitles that every filter pass
        /// reads from.
        /// </summary>
        private HierarchicalViewModel _viewModel;
        /// <summary>
        /// Fixed choices for the material filter; "All" comes first, so selecting index 0 lets
        /// every title pass the type test.
        /// </summary>
        private ObservableCollection<string> _materialTypeOptions;

        public EnhancedHierarchicalShortTitlesControl()
        {
            InitializeComponent();
            _viewModel = new HierarchicalViewModel(new KeyContext());
            DataContext = _viewModel;
            
            // Initialize filter options
            _materialTypeOptions = new ObservableCollection<string>
            {
                "All", "Book", "Journal", "Magazine", "Other"
            };
            MaterialTypeFilter.ItemsSource = _materialTypeOptions;
            MaterialTypeFilter.SelectedIndex = 0;
            
            // Load initial data
            _ = LoadInitialDataAsync();
        }

        /// <summary>
        /// The constructor discards this task, so this catch is the only place a load failure is
        /// seen; FilterData runs only after the load succeeds.
        /// </summary>
        private async Task LoadInitialDataAsync()
        {
            try
            {
                await _viewModel.LoadHierarchicalDataAsync();
                FilterData();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading initial data: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Event Handlers

        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExpandAllItems(HierarchicalShortTitlesTreeView);
                _viewModel.StatusMessage = "All items expanded";
            }
            catch (Exception ex)
            {
                HandleError(ex, "expanding all items");
            }
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CollapseAllItems(HierarchicalShortTitlesTreeView);
                _viewModel.StatusMessage = "All items collapsed";
            }
            catch (Exception ex)
            {
                HandleError(ex, "collapsing all items");
            }
        }

        /// <summary>
        /// Data items are reached through their generated TreeViewItem containers; an item with no
        /// container yet is skipped together with its children. CollapseAllItems follows the same rule.
        /// </summary>
        private void ExpandAllItems(ItemsControl parent)
        {
            foreach (var item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeViewItem)
                {
                    treeViewItem.IsExpanded = true;
                    // UpdateLayout makes the freshly expanded item generate containers for its
                    // children, so ContainerFromItem at the next level can find them; without it
                    // the walk would stop below the first level.
                    treeViewItem.UpdateLayout();
                    ExpandAllItems(treeViewItem);
                }
            }
        }

        /// <summary>
        /// Collapsing needs no UpdateLayout: it only visits containers that already exist, and
        /// children whose containers were never generated are skipped.
        /// </summary>
        private void CollapseAllItems(ItemsControl parent)
        {
            foreach (var item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem treeViewItem)
                {
                    treeViewItem.IsExpanded = false;
                    CollapseAllItems(treeViewItem);
                }
            }
        }

        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await _viewModel.RefreshDataAsync();
                // After a refresh the tree still holds the previous filtered copy, so FilterData
                // reapplies the current search text and type to the new data.
                FilterData();
            }
            catch (Exception ex)
            {
                HandleError(ex, "refreshing data");
            }
        }

        /// <summary>
        /// Returns after a notice when nothing is selected; otherwise the message names the
        /// selected item's runtime type.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = HierarchicalShortTitlesTreeView.SelectedItem;
                if (selectedItem == null)
                {
                    MessageBox.Show("Please select an item to export.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                MessageBox.Show($"Export functionality for {selectedItem.GetType().Name} will be implemented.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                HandleError(ex, "exporting data");
            }
        }

        private void HierarchicalShortTitlesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    // Only the runtime type name is shown, e.g. "Selected:
                    // ShortTitleHierarchyItem"; clearing the selection leaves the status as it
                    // was.
                    var itemType = e.NewValue.GetType().Name;
                    _viewModel.StatusMessage = $"Selected: {itemType}";
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "handling selection change");
            }
        }

        /// <summary>
        /// Runs on every text change, so each keystroke rebuilds the filtered list from the full
        /// ShortTitles collection.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                FilterData();
            }
            catch (Exception ex)
            {
                HandleError(ex, "searching");
            }
        }

        private void MaterialTypeFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                FilterData();
            }
            catch (Exception ex)
            {
                HandleError(ex, "filtering by material type");
            }
        }

        private void FilterData()
        {
            try
            {
                // Both the search text and each title are lowercased, giving a case-insensitive
                // substring match: "ab" matches "KAB-7", and empty text matches every title.
                var searchText = SearchBox.Text.ToLower();
                // If no option is selected this is null, and the type test then passes only titles
                // whose MaterialTypeDisplay is also null.
                var selectedMaterialType = MaterialTypeFilter.SelectedItem as string;
                
                // Filter short titles based on search and material type
                var filteredItems = new ObservableCollection<ShortTitleHierarchyItem>();
                
                // Titles are scanned in view-model order and the matches keep that order in the
                // new collection; a title must pass both tests to be kept.
                foreach (var shortTitle in _viewModel.ShortTitles)
                {
                    var matchesSearch = string.IsNullOrEmpty(searchText) || 
                        shortTitle.NationalShortTitle.ToLower().Contains(searchText);
                    
                    // Apart from "All", this is an exact, case-sensitive comparison with
                    // MaterialTypeDisplay.
                    var matchesMaterialType = selectedMaterialType == "All" || 
                        shortTitle.MaterialTypeDisplay == selectedMaterialType;
                    
                    if (matchesSearch && matchesMaterialType)
                    {
                        filteredItems.Add(shortTitle);
                    }
                }
                
                // Update the tree view with filtered data
                HierarchicalShortTitlesTreeView.ItemsSource = filteredItems;
                // The new collection has just replaced the tree's ItemsSource, so the count
                // reported here, e.g. "Filtered to 3 short titles", is what the tree now shows.
                _viewModel.StatusMessage = $"Filtered to {filteredItems.Count} short titles";
            }
            catch (Exception ex)
            {
                HandleError(ex, "filtering data");
            }
        }

        /// <summary>
        /// Returns true only when the tree has a selected item of any kind; otherwise a warning is
        /// shown.
        /// </summary>
        private bool ValidateSelections()
        {
            try
            {
                // Validate that we have a valid selection
                if (HierarchicalShortTitlesTreeView.SelectedItem == null)
                {
                    MessageBox.Show("Please select an item.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                HandleError(ex, "validating selections");
                return false;
            }
        }

        /// <summary>
        /// Records the failure in StatusMessage and in a message box; if either step throws, a
        /// plainer box naming only the operation is shown instead.
        /// </summary>
        private void HandleError(Exception ex, string operation)
        {
            try
            {
                _viewModel.StatusMessage = $"Error in {operation}: {ex.Message}";
                
                // Show user-friendly error message
                MessageBox.Show($"Error in {operation}: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch
            {
                // Fallback if even error handling fails
                MessageBox.Show($"An error occurred in {operation}.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Works only when ItemsSource is an ObservableCollection&lt;ShortTitleHierarchyItem&gt;,
        /// which FilterData assigns. It replaces null Editions with an empty collection and null
        /// Segments with an empty list, so code enumerating them does not meet null. Titles
        /// filtered out of the tree are not touched.
        /// </summary>
        private void EnsureDataContextPropagation()
        {
            try
            {
                // Ensure child collections of the displayed short titles are initialized
                var shortTitles = HierarchicalShortTitlesTreeView.ItemsSource as ObservableCollection<ShortTitleHierarchyItem>;
                if (shortTitles != null)
                {
                    foreach (var shortTitle in shortTitles)
                    {
                        // Ensure child collections are properly initialized
                        if (shortTitle.Editions == null)
                        {
                            shortTitle.Editions = new ObservableCollection<EditionDisplayModel>();
                        }
                        
                        foreach (var edition in shortTitle.Editions)
                        {
                            if (edition.Segments == null)
                            {
                                edition.Segments = new List<SegmentDisplayModel>();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "ensuring data context propagation");
            }
        }

        /// <summary>
        /// Acts on the view model's full ShortTitles list, not the filtered tree, so the first
        /// title it expands may be one the current filter hides. The status then names that title
        /// and its first edition, e.g. "Expanded: X -&gt; Y".
        /// </summary>
        public void TestHierarchicalExpansion()
        {
            try
            {
                _viewModel.StatusMessage = "Testing hierarchical expansion...";
                
                // With no titles loaded nothing is expanded, and the status says no data is
                // available.
                if (_viewModel.ShortTitles.Any())
                {
                    var firstShortTitle = _viewModel.ShortTitles.First();
                    firstShortTitle.IsExpanded = true;
                    
                    if (firstShortTitle.Editions.Any())
                    {
                        var firstEdition = firstShortTitle.Editions.First();
                        firstEdition.IsExpanded = true;
                        
                        _viewModel.StatusMessage = $"Expanded: {firstShortTitle.NationalShortTitle} -> {firstEdition.EditionName}";
                    }
                    else
                    {
                        _viewModel.StatusMessage = $"Expanded: {firstShortTitle.NationalShortTitle} (no editions)";
                    }
                }
                else
                {
                    _viewModel.StatusMessage = "No data available for testing";
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "testing hierarchical expansion");
            }
        }
        #endregion
    }
}
