/*
 * Handles the per-row controls of the hierarchical grid: edition actions, key-type combo boxes for
 * editions and segments, segment text IDs, date pickers, row-click selection and a TrKEK status
 * marker. Display models (EditionDisplayModel, SegmentDisplayModel) are matched by id back to the
 * Edition and Segment objects held in _currentShortTitle and _currentEdition. User edits are not
 * saved to the database here. They go into dictionaries on the control keyed by SegmentId or
 * EditionId (_segmentKeyTypes, _segmentTextIds, _segmentEffectiveDates, _segmentExpirationDates,
 * _editionKeyTypes). Key-type lists are read from a new KeyContext each time a combo box loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Xml.Serialization;
using ReceivedKeyProcessorApp.Infrastructure.Services;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System.Windows.Controls.Primitives;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp.DataBaseControls;

public partial class TableHierarchicalDatabaseControl : UserControl
{
    /// <summary>
    /// Turns the selected grid rows into Edition objects by matching EditionId inside
    /// _currentShortTitle.Edition, and drops rows with no match. The whole list goes to
    /// QuickExportXml in "Fill" mode. Every selected item must be an EditionDisplayModel, or Cast
    /// throws when ToList enumerates it.
    /// </summary>
    private void OnFillEditionClick(object sender, RoutedEventArgs e)
    {
        // Find the DataGrid associated with this control
        var dataGrid = MainDataGrid;

        var selectedItems = dataGrid.SelectedItems.Cast<EditionDisplayModel>().ToList();
        if (!selectedItems.Any()) return;

        // Map back to Edition objects
        var editions = selectedItems
            .Select(m => 
            {
                // Retrieve parent ShortTitle if possible
                var shortTitle = _currentShortTitle;
                // With no edition collection, every row maps to null and is filtered out, so the
                // check below returns without exporting.
                if (shortTitle.Edition == null) return null;
                
                return shortTitle.Edition.FirstOrDefault(ed => ed.EditionId == m.EditionId);
            })
            .Where(ed => ed != null)
            .Select(ed => ed!)!
            .ToList();

        if (!editions.Any()) return;

        QuickExportXml(null, editions, null, "Fill");
    }

    /// <summary>
    /// Uses the same row-to-Edition mapping as the fill action, but only the first matched edition,
    /// in selection order, goes to FillKeyToEcu_Click. With three rows selected, the other two are
    /// ignored.
    /// </summary>
    private void OnImportEditionClick(object sender, RoutedEventArgs e)
    {
        var dataGrid = MainDataGrid;

        var selectedItems = dataGrid.SelectedItems.Cast<EditionDisplayModel>().ToList();
        if (!selectedItems.Any()) return;

        var editions = selectedItems
            .Select(m => 
            {
                var shortTitle = _currentShortTitle;
                if (shortTitle.Edition == null) return null;

                return shortTitle.Edition.FirstOrDefault(ed => ed.EditionId == m.EditionId);
            })
            .Where(ed => ed != null)
            .Select(ed => ed!)!
            .ToList();

        if (!editions.Any()) return;

        FillKeyToEcu_Click(_currentShortTitle.ShortTitleId, editions.First(), null);
    }

    /// <summary>
    /// Fills the edition's key-type list, sorted by name, with each item's Tag holding its
    /// KeyTypeId. GetEditionKeyTypeState then decides what to show. An error takes precedence over
    /// a mixed state. Either one inserts a red placeholder at index 0 with a negative Tag (-1 or
    /// -2). If a single id is returned but no item has it, nothing is selected and the colours are
    /// left as they were.
    /// </summary>
    private void OnEditionKeyTypeComboBoxLoaded(object? sender, RoutedEventArgs e)
    {
        if (sender is not ComboBox comboBox) return;
        if (comboBox.DataContext is not EditionDisplayModel model) return;

        try
        {
            using var context = new KeyContext();
            var keyTypes = context.KeyTypes.OrderBy(kt => kt.Name).ToList();

            // Loaded can fire again when a row is re-realized, so the items are cleared first;
            // otherwise every load would append another copy of the list.
            comboBox.Items.Clear();
            foreach (var kt in keyTypes)
            {
                comboBox.Items.Add(new ComboBoxItem { Content = kt.Name, Tag = kt.KeyTypeId });
            }

            var (keyTypeId, isMixed, anyError) = GetEditionKeyTypeState(model);

            if (anyError)
            {
                comboBox.Items.Insert(0, new ComboBoxItem { Content = "No segments", Tag = -1 });
                comboBox.SelectedItem = comboBox.Items[0];
                comboBox.Background = System.Windows.Media.Brushes.Red;
                comboBox.Foreground = System.Windows.Media.Brushes.White;
            }
            else if (isMixed)
            {
                comboBox.Items.Insert(0, new ComboBoxItem { Content = "Mixed", Tag = -2 });
                comboBox.SelectedItem = comboBox.Items[0];
                comboBox.Background = System.Windows.Media.Brushes.Red;
                comboBox.Foreground = System.Windows.Media.Brushes.White;
            }
            else if (keyTypeId.HasValue)
            {
                foreach (ComboBoxItem item in comboBox.Items)
                {
                    if (item.Tag is int ktId && ktId == keyTypeId.Value)
                    {
                        comboBox.SelectedItem = item;
                        comboBox.Background = System.Windows.Media.Brushes.White;
                        comboBox.Foreground = System.Windows.Media.Brushes.Black;
                        break;
                    }
                }
            }
        }
        catch { /* ignore errors */ }
    }

    /// <summary>
    /// Placeholder items carry Tag -1 or -2 and are ignored, so choosing "Mixed" or "No segments"
    /// changes nothing. A real choice is recorded for the edition and pushed to its segments by
    /// PropagateKeyTypeToSegments.
    /// </summary>
    private void OnEditionKeyTypeComboBoxChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (sender is not ComboBox comboBox) return;
        if (comboBox.DataContext is not EditionDisplayModel model) return;
        if (comboBox.SelectedItem is not ComboBoxItem selected) return;
        if (selected.Tag is not int selectedKeyTypeId) return;
        if (selectedKeyTypeId == -1 || selectedKeyTypeId == -2) return; // placeholder

        // Apply to all segments in this edition
        _editionKeyTypes[model.EditionId] = selectedKeyTypeId;

        // Propagate to all segments
        PropagateKeyTypeToSegments(model.EditionId, selectedKeyTypeId);
        comboBox.Background = System.Windows.Media.Brushes.White;
        comboBox.Foreground = System.Windows.Media.Brushes.Black;
    }

    /// <summary>
    /// Validates the upper-cased text but leaves the box's own text unchanged. Only valid input is
    /// stored, so typing "ab1" stores "AB1" if it passes IsValid6BitAscii. Invalid input turns the
    /// text red and keeps the last valid value in _segmentTextIds.
    /// </summary>
    private void OnEditionDirectoryNameTextBoxChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox textBox) return;
        if (textBox.DataContext is not SegmentDisplayModel segmentDisplay) return;

        var currentText = textBox.Text.ToUpper();

        if (IsValid6BitAscii(currentText))
        {
            _segmentTextIds[segmentDisplay.SegmentId] = currentText; // Store string
            // FindResource throws if the theme does not define this key.
            textBox.Foreground = System.Windows.Application.Current.FindResource("MahApps.Brushes.Text") as System.Windows.Media.Brush;
        }
        else
        {
            textBox.Foreground = System.Windows.Media.Brushes.Red;
        }
    }

    /// <summary>
    /// Builds the same sorted key-type list as the edition combo box. A pending user choice in
    /// _segmentKeyTypes wins over the model's KeyType, so an edit survives the row being reloaded.
    /// </summary>
    private void OnSegmentKeyTypeComboBoxLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ComboBox comboBox) return;
        if (comboBox.DataContext is not SegmentDisplayModel segmentDisplay) return;

        try
        {
            using var context = new KeyContext();
            var keyTypes = context.KeyTypes.OrderBy(kt => kt.Name).ToList();

            comboBox.Items.Clear();
            foreach (var kt in keyTypes)
            {
                comboBox.Items.Add(new ComboBoxItem { Content = kt.Name, Tag = kt.KeyTypeId });
            }

            // Select the current KeyType
            var currentKeyTypeId = segmentDisplay.KeyType;
            if (_segmentKeyTypes.ContainsKey(segmentDisplay.SegmentId))
            {
                currentKeyTypeId = _segmentKeyTypes[segmentDisplay.SegmentId];
            }

            foreach (ComboBoxItem item in comboBox.Items)
            {
                if (item.Tag is int ktId && ktId == currentKeyTypeId)
                {
                    comboBox.SelectedItem = item;
                    break;
                }
            }
        }
        catch { /* ignore errors */ }

        // Runs outside the try block, so the combo box is re-enabled and recoloured even when
        // loading the key types failed.
        comboBox.IsEnabled = true;
        comboBox.Foreground = System.Windows.Application.Current.FindResource("MahApps.Brushes.Text") as System.Windows.Media.Brush;
    }

    /// <summary>
    /// Records any real selection. Segment lists contain no placeholder items, so no sentinel
    /// values need filtering here.
    /// </summary>
    private void OnSegmentKeyTypeComboBoxChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not ComboBox comboBox) return;
        if (comboBox.DataContext is not SegmentDisplayModel segmentDisplay) return;
        if (comboBox.SelectedItem is not ComboBoxItem selected) return;
        if (selected.Tag is not int selectedKeyTypeId) return;

        // Store whatever (rule) was from the user.
        _segmentKeyTypes[segmentDisplay.SegmentId] = selectedKeyTypeId;
    }

    /// <summary>
    /// The edit button must carry its SegmentDisplayModel in Tag, not DataContext. A button with
    /// any other Tag does nothing.
    /// </summary>
    private void OnSegmentEditButtonClick(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.Tag is SegmentDisplayModel segmentDisplay)
        {
            OpenSegmentEditDialog(segmentDisplay);
        }
        else if (sender is Button btn)
        {
            var tag = btn.Tag;
            _ = tag;
        }
    }

    /// <summary>
    /// Clearing the picker stores null, which replaces any earlier date but keeps the segment's key
    /// in the dictionary.
    /// </summary>
    private void OnSegmentEffectiveDatePickerChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not DatePicker datePicker) return;
        if (datePicker.DataContext is not SegmentDisplayModel segmentDisplay) return;

        _segmentEffectiveDates[segmentDisplay.SegmentId] = datePicker.SelectedDate;
    }

    private void OnSegmentExpirationDatePickerChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not DatePicker datePicker) return;
        if (datePicker.DataContext is not SegmentDisplayModel segmentDisplay) return;

        // Same as the effective date: a cleared picker stores null under this segment's id.
        _segmentExpirationDates[segmentDisplay.SegmentId] = datePicker.SelectedDate;
    }

    /// <summary>
    /// Clicks that start on a button, or on anything inside one, are skipped so the button's own
    /// Click handler runs. Otherwise the clicked row is matched to a Segment of _currentEdition,
    /// and SelectSegment applies the current Ctrl/Shift modifiers.
    /// </summary>
    private void OnSegmentRowClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Check if the click was on a button (from DataTemplate buttons)
        if (e.OriginalSource is Button)
            return; // Don't handle button clicks here

        // Check parent chain for button
        var depObj = e.OriginalSource as System.Windows.DependencyObject;
        if (depObj != null && FindParent<Button>(depObj) != null)
            return; // Buttons are handled by their own Click events

        // Find the row that was clicked
        var row = System.Windows.Controls.DataGridRow.GetRowContainingElement(e.OriginalSource as System.Windows.FrameworkElement);
        if (row != null)
        {
            var clickedSegment = row.DataContext as SegmentDisplayModel;
            if (clickedSegment != null)
            {
                // Find the corresponding Segment object
                var segment = _currentEdition?.Segment?.FirstOrDefault(s => s.SegmentId == clickedSegment.SegmentId);

                if (segment != null)
                {
                    // Handle Ctrl+Click and Shift+Click for selection
                    SelectSegment(segment, System.Windows.Input.Keyboard.Modifiers);
                    // Marking the event handled stops the DataGrid's built-in selection from
                    // overriding the one SelectSegment just made. When no segment matches, the
                    // event stays unhandled and the default selection applies.
                    e.Handled = true; // Prevent default selection behavior
                }
            }
        }
    }

    /// <summary>
    /// Shows one of four states from CheckForTrKEKContent. With no TrKEK content the block is
    /// emptied and collapsed. With content but neither info nor warning text it shows gray "[ERR]".
    /// Any warning shows "[WARN]", taking precedence over info. Otherwise it shows "[INFO]", with
    /// the text in the tooltip. The third tuple value is not used.
    /// </summary>
    private void OnTrKEKKeyInfoTextBlockLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not TextBlock infoTextBlock) return;
        if (infoTextBlock.DataContext is not SegmentDisplayModel segmentDisplay) return;

        try
        {
            var segment = _currentEdition?.Segment?.FirstOrDefault(s => s.SegmentId == segmentDisplay.SegmentId);

            if (segment == null)
                return;

            var (hasTrKEKContent, infoText, _, warningText) = CheckForTrKEKContent(segment);

            if (!hasTrKEKContent)
            {
                infoTextBlock.Text = string.Empty;
                infoTextBlock.Visibility = Visibility.Collapsed;
            }
            else if (string.IsNullOrEmpty(infoText) && string.IsNullOrEmpty(warningText))
            {
                infoTextBlock.Visibility = Visibility.Visible;
                infoTextBlock.Text = "[ERR]";
                infoTextBlock.Foreground = System.Windows.Media.Brushes.Gray;
                infoTextBlock.FontWeight = FontWeights.Bold;
                infoTextBlock.ToolTip = "⚠️ TRKEK segment detected but EncryptedKey or TextID not populated";
            }
            else if (!string.IsNullOrEmpty(warningText))
            {
                infoTextBlock.Text = "[WARN]";
                infoTextBlock.Foreground = System.Windows.Media.Brushes.OrangeRed;
                infoTextBlock.ToolTip = warningText;
            }
            else
            {
                infoTextBlock.Text = "[INFO]";
                infoTextBlock.Foreground = System.Windows.Media.Brushes.DodgerBlue;
                infoTextBlock.ToolTip = infoText;
            }
        }
        catch (System.Exception)
        {
            // On an exception only the text is cleared; visibility, colour and tooltip keep
            // whatever they had before.
            infoTextBlock.Text = string.Empty;
        }
    }

}
