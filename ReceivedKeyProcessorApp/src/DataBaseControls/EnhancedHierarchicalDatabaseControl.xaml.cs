/*
 * Shows a tree of database data held by a HierarchicalViewModel, which is both the control's
 * DataContext and the object every handler works on. The constructor starts loading without
 * awaiting it, so the control appears first and any load failure surfaces as a message box.
 * Buttons expand or collapse the tree, refresh through the view model, or report on the selected
 * item. A selection change writes the selected item's type name into the view model's
 * StatusMessage.
 */
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Queryable = System.Linq.Queryable;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class EnhancedHierarchicalDatabaseControl : UserControl
    {
        private HierarchicalViewModel _viewModel;

        public EnhancedHierarchicalDatabaseControl()
        {
            InitializeComponent();
            // The KeyContext created here is handed to the view model and is not disposed by this
            // control, so it lives as long as the view model.
            _viewModel = new HierarchicalViewModel(new KeyContext());
            // DataContext is set before loading starts, so bindings already point at the view
            // model when its data arrives.
            DataContext = _viewModel;
            
            // Load initial data
            _ = LoadInitialDataAsync();
        }

        /// <summary>
        /// The constructor starts this and discards its task, so this catch is the only place a
        /// load exception is observed.
        /// </summary>
        private async Task LoadInitialDataAsync()
        {
            try
            {
                await _viewModel.LoadHierarchicalDataAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading initial data: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Event Handlers

        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            ExpandAllItems(HierarchicalTreeView.Items);
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            CollapseAllItems(HierarchicalTreeView.Items);
        }

        /// <summary>
        /// Recurses depth-first through Items and only acts on entries that are TreeViewItem
        /// objects themselves; data objects supplied through ItemsSource fail that test and are
        /// skipped along with their children.
        /// </summary>
        private void ExpandAllItems(ItemCollection items)
        {
            foreach (var item in items)
            {
                if (item is TreeViewItem treeViewItem)
                {
                    treeViewItem.IsExpanded = true;
                    ExpandAllItems(treeViewItem.Items);
                }
            }
        }

        /// <summary>
        /// Mirrors ExpandAllItems with the same rule: only TreeViewItem entries are collapsed and
        /// descended into.
        /// </summary>
        private void CollapseAllItems(ItemCollection items)
        {
            foreach (var item in items)
            {
                if (item is TreeViewItem treeViewItem)
                {
                    treeViewItem.IsExpanded = false;
                    CollapseAllItems(treeViewItem.Items);
                }
            }
        }

        /// <summary>
        /// Being async void, the handler must catch here, because an exception escaping it would
        /// not reach any awaiting caller.
        /// </summary>
        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await _viewModel.RefreshDataAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error refreshing data: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// With nothing selected it shows a notice and returns; otherwise the message names the
        /// selected item's runtime type.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = HierarchicalTreeView.SelectedItem;
                if (selectedItem == null)
                {
                    MessageBox.Show("Please select an item to export.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                MessageBox.Show($"Export functionality for {selectedItem.GetType().Name} will be implemented.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting data: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Selecting a ShortTitleHierarchyItem, for example, sets the status to "Selected:
        /// ShortTitleHierarchyItem"; a null NewValue, as when the selection is cleared, leaves the
        /// status unchanged.
        /// </summary>
        private void HierarchicalTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    _viewModel.StatusMessage = $"Selected: {e.NewValue.GetType().Name}";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error handling selection change: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShortTitleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error handling short title selection: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void EditionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error handling edition selection: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Checks the short title before the edition and warns only about the first one missing, so
        /// true means both are set.
        /// </summary>
        private bool ValidateSelections()
        {
            try
            {
                // Validate required selections
                if (_viewModel.SelectedShortTitle == null)
                {
                    MessageBox.Show("Please select a short title.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                if (_viewModel.SelectedEdition == null)
                {
                    MessageBox.Show("Please select an edition.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error validating selections: {ex.Message}", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show($"Error in {operation}: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch
            {
                // Fallback if even error handling fails
                MessageBox.Show($"An error occurred in {operation}.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
