/*
 * Hosts the SOI manager page: a WPF page bound to a SoiManagerViewModel, plus two small modal
 * dialogs for naming and picking stored entries. The page puts new suffix and expander rows into
 * edit mode as soon as the view model adds them, and opens topic-specific help from clickable
 * icons. Its four database handlers each follow the same path: gather input through SoiNameDialog
 * or SoiPickDialog, call SoiDatabaseService, then push the outcome into the view model's
 * StatusText or load the result back into the view model. The picker tells the page whether to
 * load or delete through its own Tag, which the page reads after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ReceivedKeyProcessorApp.Helpers;
using ReceivedKeyProcessorApp.Services.Soi;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views
{
    public partial class SoiManagerPage : Page
    {
        /// <summary>
        /// The same instance is the DataContext, so XAML bindings and the code-behind read and
        /// write one shared state.
        /// </summary>
        private readonly SoiManagerViewModel _viewModel;
        private readonly SoiDatabaseService _databaseService;

        public SoiManagerPage(SoiManagerViewModel viewModel, SoiDatabaseService databaseService)
        {
            InitializeComponent();
            DataContext = viewModel;
            _viewModel = viewModel;
            _databaseService = databaseService;

            // The subscriptions are made once, here, so every Add on either collection reaches
            // BeginEditOnAdded with its matching grid.
            _viewModel.Suffixes.CollectionChanged
                += (_, e) => BeginEditOnAdded(SuffixGrid, e);

            _viewModel.Expanders.CollectionChanged
                += (_, e) => BeginEditOnAdded(ExpanderGrid, e);
        }

        /// <summary>
        /// A newly added row is selected, scrolled into view, given the current
        /// cell and put into edit mode. All deferred to a later dispatcher pass so
        /// the grid has laid out the new row before the cell is focused.
        /// </summary>
        private void BeginEditOnAdded(DataGrid grid, NotifyCollectionChangedEventArgs e)
        {
            // Removals, resets and moves are ignored. An Add with no items is also ignored, so
            // NewItems[0] below always exists.
            if (e.Action != NotifyCollectionChangedAction.Add
                || e.NewItems == null || e.NewItems.Count == 0)
                return;

            // Background priority runs after the dispatcher's layout and render work. This gives
            // the grid time to generate a row for the item before it is selected and focused.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Only the first added item is edited. If several are added at once, the rest are
                // left as they are.
                var item = e.NewItems[0];
                grid.SelectedItem = item;
                grid.ScrollIntoView(item);
                // Forces the scrolled-to row to be realised now, so CurrentCell and BeginEdit find
                // a live cell instead of a virtualised placeholder.
                grid.UpdateLayout();

                // A grid with no columns has no cell to edit, so indexing Columns[0] is skipped.
                if (grid.Columns.Count > 0)
                {
                    grid.CurrentCell = new DataGridCellInfo(item, grid.Columns[0]);
                    grid.BeginEdit();
                }
            }));
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // Owner makes the help dialog centre on, and stay above, the window that contains this
            // page.
            var dlg = new SoiHelpDialog { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
        }

        private void TskHelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SoiHelpDialog.ShowTskHelp(Window.GetWindow(this));
        }

        private void FrequencyResourceHelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SoiHelpDialog.ShowFrequencyResourceHelp(Window.GetWindow(this));
        }

        private void HopsetHelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SoiHelpDialog.ShowHopsetHelp(Window.GetWindow(this));
        }

        private void EpGroupHelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SoiHelpDialog.ShowEpGroupHelp(Window.GetWindow(this));
        }

        private void MwodHelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SoiHelpDialog.ShowMwodHelp(Window.GetWindow(this));
        }

        private void LoadsetHelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SoiHelpDialog.ShowLoadsetHelp(Window.GetWindow(this));
        }

        private void SuffixHelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SoiHelpDialog.ShowSuffixHelp(Window.GetWindow(this));
        }

        private void ExpanderHelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SoiHelpDialog.ShowExpanderHelp(Window.GetWindow(this));
        }

        /// <summary>
        /// The name is asked for first. If the dialog is cancelled, nothing is built or written.
        /// </summary>
        private async void SaveEditionToDb_Click(object sender, RoutedEventArgs e)
        {
            var nameDialog = new SoiNameDialog(
                "Save SOI Edition to Database",
                "Name for this SOI edition (saving under an existing name updates that entry):")
            { Owner = Window.GetWindow(this) };

            if (nameDialog.ShowDialog() != true)
                return;

            // Any failure while building or storing is caught and shown in the status bar. This
            // keeps the async void handler from throwing onto the dispatcher.
            try
            {
                // The edition snapshot is built before the await, so later edits made while the
                // save is running are not included.
                var data = _viewModel.BuildEditionData();
                await _databaseService.SaveEditionAsync(nameDialog.Value, data);
                _viewModel.StatusText = $"SOI edition '{nameDialog.Value}' stored in the database.";
            }
            catch (Exception ex)
            {
                _viewModel.StatusText = $"Saving to the database failed: {ex.Message}";
            }
        }

        private async void RecallEditionFromDb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Listing is inside the try, so a database error here becomes a status message
                // rather than an exception.
                var editions = await _databaseService.ListEditionsAsync();
                if (editions.Count == 0)
                {
                    MessageBox.Show("No SOI editions are stored in the database yet.",
                        "Recall SOI Edition", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // rows and rowIds are filled in step, so the text at index i describes the edition
                // whose id is at index i. The picker pairs them by index.
                var rows = new List<string>();
                var rowIds = new List<int>();
                foreach (var summary in editions)
                {
                    // Each row shows the name, the edition number, the TP range and the last
                    // update time, formatted day, abbreviated month, year, hour and minute.
                    rows.Add($"{summary.Name}   (edition {summary.Edition}, TP {summary.TpStart}-{summary.TpEnd}, updated {summary.UpdatedAt:dd MMM yyyy HH:mm})");
                    rowIds.Add(summary.Id);
                }

                var picker = new SoiPickDialog(
                    "Recall SOI Edition",
                    "Select the SOI edition to load:",
                    rows, rowIds)
                { Owner = Window.GetWindow(this) };

                // SelectedId is -1 when no row is selected. That case is treated like a cancel.
                if (picker.ShowDialog() != true || picker.SelectedId < 0)
                    return;

                // The picker marks the delete button with the Tag "delete". Any other value means
                // the user chose Load.
                if (string.Equals(picker.Tag as string, "delete", StringComparison.Ordinal))
                {
                    await _databaseService.DeleteEditionAsync(picker.SelectedId);
                    _viewModel.StatusText = "SOI edition deleted from the database.";
                    return;
                }

                var data = await _databaseService.LoadEditionAsync(picker.SelectedId);
                // LoadFromData replaces the view model's content with the stored edition. The
                // status text is left to the view model.
                _viewModel.LoadFromData(data);
            }
            catch (Exception ex)
            {
                _viewModel.StatusText = $"Recalling failed: {ex.Message}";
            }
        }

        private async void SaveLoadsetToDb_Click(object sender, RoutedEventArgs e)
        {
            // The current LstFilename is offered as the default name, and the dialog pre-selects
            // it.
            var nameDialog = new SoiNameDialog(
                "Save Loadset to Database",
                "Name for this loadset (saving under an existing name updates that entry):",
                _viewModel.LstFilename)
            { Owner = Window.GetWindow(this) };

            if (nameDialog.ShowDialog() != true)
                return;

            try
            {
                // The same LstFilename also becomes the header text inside the generated .lst
                // bytes, separate from the database name typed in the dialog.
                var headerText = _viewModel.LstFilename;
                var keynames = _viewModel.ParseKeynamesForSave();
                var netDefinitions = await _viewModel.BuildNetDefinitionsForSaveAsync();
                // commonLockouts is passed as null, so the built file carries only the keynames
                // and net definitions gathered here.
                byte[] lstBytes = SincgarsLoadsetService.BuildLstFile(
                    headerText, keynames, netDefinitions, commonLockouts: null);

                // Only the finished .lst byte array is stored, not the view model's fields.
                await _databaseService.SaveLoadsetAsync(nameDialog.Value, lstBytes);
                _viewModel.StatusText = $"Loadset '{nameDialog.Value}' stored in the database.";
            }
            catch (Exception ex)
            {
                _viewModel.StatusText = $"Saving to the database failed: {ex.Message}";
            }
        }

        private async void RecallLoadsetFromDb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var stored = await _databaseService.ListLoadsetsAsync();
                if (stored.Count == 0)
                {
                    MessageBox.Show("No loadsets are stored in the database yet.",
                        "Recall Loadset", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var rows = new List<string>();
                var rowIds = new List<int>();
                foreach (var summary in stored)
                {
                    rows.Add($"{summary.Name}   (updated {summary.UpdatedAt:dd MMM yyyy HH:mm})");
                    rowIds.Add(summary.Id);
                }

                var picker = new SoiPickDialog(
                    "Recall Loadset",
                    "Select the loadset to load:",
                    rows, rowIds)
                { Owner = Window.GetWindow(this) };

                if (picker.ShowDialog() != true || picker.SelectedId < 0)
                    return;

                if (string.Equals(picker.Tag as string, "delete", StringComparison.Ordinal))
                {
                    await _databaseService.DeleteLoadsetAsync(picker.SelectedId);
                    _viewModel.StatusText = "Loadset deleted from the database.";
                    return;
                }

                var lstBytes = await _databaseService.LoadLoadsetAsync(picker.SelectedId);
                // The name is taken from the list fetched above. Every id offered to the picker
                // came from that list, so First always finds a match.
                var loadsetName = stored.First(s => s.Id == picker.SelectedId).Name;
                // The bytes and the stored name go to the view model, which parses them and fills
                // the page.
                _viewModel.LoadLoadsetFromBytes(lstBytes, loadsetName);
            }
            catch (Exception ex)
            {
                _viewModel.StatusText = $"Recalling failed: {ex.Message}";
            }
        }
    }

    /// <summary>Enter a name for a stored entry (save). Reuses the project dialog styling.</summary>
    public partial class SoiNameDialog : Window
    {
        /// <summary>
        /// initialName defaults to empty, so the box starts blank unless the caller supplies a
        /// suggestion.
        /// </summary>
        public SoiNameDialog(string title, string prompt, string initialName = "")
        {
            InitializeComponent();
            DialogTheming.Apply(this);

            Title = title;
            PromptText.Text = prompt;
            NameBox.Text = initialName;
            // Focus and selection wait for Loaded, when the text box can take keyboard focus.
            // Typing then replaces the whole suggested name.
            Loaded += (_, _) =>
            {
                NameBox.Focus();
                NameBox.SelectAll();
            };
        }

        /// <summary>
        /// Trimmed on every read, so leading or trailing spaces never reach the database, and a
        /// name of only spaces counts as empty.
        /// </summary>
        public string Value => NameBox.Text.Trim();

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // An empty name keeps the dialog open. DialogResult stays unset, so ShowDialog has not
            // yet returned.
            if (Value.Length == 0)
            {
                MessageBox.Show("Please enter a name.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }
    }

    /// <summary>Pick one stored entry from a list (recall or delete). Returns the chosen row id in <see cref="SelectedId"/>.</summary>
    public partial class SoiPickDialog : Window
    {
        public SoiPickDialog(string title, string prompt, IReadOnlyList<string> rows, IReadOnlyList<int> rowIds)
        {
            InitializeComponent();
            DialogTheming.Apply(this);

            Title = title;
            PromptText.Text = prompt;
            // The loop stops at the shorter of the two lists, so a length mismatch drops the extra
            // entries instead of throwing.
            for (int i = 0; i < rows.Count && i < rowIds.Count; i++)
            {
                // The row id rides on each item's Tag, and SelectedId reads it back.
                var item = new ListBoxItem { Content = rows[i], Tag = rowIds[i] };
                RowList.Items.Add(item);
            }
        }

        /// <summary>
        /// Unboxes the int that the constructor stored in Tag, or returns -1 when nothing is
        /// selected.
        /// </summary>
        public int SelectedId => RowList.SelectedItem is ListBoxItem item ? (int)item.Tag! : -1;

        /// <summary>
        /// Load closes with DialogResult true and leaves the window's Tag untouched. The page
        /// treats that as a recall.
        /// </summary>
        private void Load_Click(object sender, RoutedEventArgs e)
        {
            if (RowList.SelectedItem == null)
            {
                MessageBox.Show("Select an entry first.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (RowList.SelectedItem == null)
            {
                MessageBox.Show("Select an entry first.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Answering No leaves the dialog open, so the user can pick another entry or cancel.
            if (MessageBox.Show("Delete the selected entry? This cannot be undone.", Title,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            DialogResult = true;
            // This marker is what the page's handlers compare against, with an ordinal match on
            // "delete", to choose deletion over loading.
            Tag = "delete";
        }
    }
}
