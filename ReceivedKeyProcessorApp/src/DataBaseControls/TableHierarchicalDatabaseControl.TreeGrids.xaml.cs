/*
 * Populates the segment grid for one edition, wires up its selection and context-menu actions, and
 * shows key-tag details when a segment entry is clicked. InitializeTreeGrids fills FlatGridData
 * from _sortedSegments and binds it to the grid found by name. On each selection change or menu
 * click, it maps the selected display models back to the edition's Segment objects by SegmentId.
 * The resolved segments either update the shared _selectedSegments, _selectedItem and
 * _selectedItemType fields or are passed to the export, send, fill and properties actions.
 * HandleSegmentMouseDown resolves a clicked segment the same way, checks it for TrKEK content and
 * opens a modal dialog with the decoded tag details.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReceivedKeyProcessorApp.Dialogs;


namespace ReceivedKeyProcessorApp.DataBaseControls;

/// <summary>
/// Code-behind for TableHierarchicalDatabaseControl.
/// </summary>
public partial class TableHierarchicalDatabaseControl : UserControl
{
    private void InitializeTreeGrids(ShortTitle? shortTitle, Edition edition)
    {
        // The collection is replaced on every call, so rows from an earlier edition are never
        // carried over.
        FlatGridData = new ObservableCollection<SegmentDisplayModel>();
        if (edition?.Segment != null)
        {
            // Rows come from _sortedSegments, not from edition.Segment, and are sorted again by
            // SegmentName; the null check on edition.Segment only decides whether any rows are
            // added.
            var flatSegments = _sortedSegments.Select(s => s.ToDisplayModel()).OrderBy(s => s.SegmentName);
            foreach (var strip in flatSegments)
                FlatGridData.Add(strip);
        }

        // If the named grid is not found, no selection handler or context menu is attached, but
        // the SKL refresh below still runs.
        var segmentsDataGrid = this.FindName("segmentsDataGrid") as DataGrid;
        if (segmentsDataGrid != null)
        {
            segmentsDataGrid.ItemsSource = FlatGridData;

            // Keep the selected segments in sync with the grid selection
            segmentsDataGrid.SelectionChanged += (sender, e) =>
            {
                // Display models are mapped back to the edition's Segment objects by SegmentId; a
                // model with no matching segment is skipped, so _selectedSegments can hold fewer
                // entries than the grid selection.
                var selected = segmentsDataGrid.SelectedItems.Cast<SegmentDisplayModel>().ToList();
                _selectedSegments.Clear();
                foreach (var model in selected)
                {
                    var segment = edition.Segment?.FirstOrDefault(s => s.SegmentId == model.SegmentId);
                    if (segment != null) _selectedSegments.Add(segment);
                }

                if (_selectedSegments.Any())
                {
                    // When several rows are selected, only the first resolved segment becomes the
                    // current item before UpdateStatusText runs.
                    _selectedItem = _selectedSegments.First();
                    _selectedItemType = SelectedItemType.Segment;
                }
                else
                {
                    _selectedItem = null;
                    _selectedItemType = SelectedItemType.None;
                }
                UpdateStatusText();
            };

            // Attach context menu dynamically based on bound segment
            var contextMenu = new ContextMenu();

            // Each menu handler reads the grid selection at click time rather than the cached
            // _selectedSegments, and resolves segments the same way; OfType<Segment> drops lookups
            // that returned null, and an empty result makes the click do nothing.
            var exportXmlMenuItem = new MenuItem { Header = "Export as XML" };
            exportXmlMenuItem.Click += (sender, e) =>
            {
                var selectedModels = segmentsDataGrid.SelectedItems.Cast<SegmentDisplayModel>().ToList();
                var segments = selectedModels.Select(m => edition.Segment?.FirstOrDefault(s => s.SegmentId == m.SegmentId)).OfType<Segment>().ToList();
                if (segments.Any())
                {
                    // The last argument selects the export mode: this item passes "Issue", while
                    // the next item passes "Fill".
                    QuickExportXml(null, null, segments, "Issue");
                }
            };
            contextMenu.Items.Add(exportXmlMenuItem);

            var exportFillMenuItem = new MenuItem { Header = "Export as XML for FILL (PLAIN Key Data)" };
            exportFillMenuItem.Click += (sender, e) =>
            {
                var selectedModels = segmentsDataGrid.SelectedItems.Cast<SegmentDisplayModel>().ToList();
                var segments = selectedModels.Select(m => edition.Segment?.FirstOrDefault(s => s.SegmentId == m.SegmentId)).OfType<Segment>().ToList();
                if (segments.Any())
                {
                    QuickExportXml(null, null, segments, "Fill");
                }
            };
            contextMenu.Items.Add(exportFillMenuItem);

            var sendToSklMenuItem = new MenuItem { Header = "Send to SKL" };
            // The handler is async, so the sending is awaited without blocking the UI thread.
            sendToSklMenuItem.Click += async (sender, e) =>
            {
                var selectedModels = segmentsDataGrid.SelectedItems.Cast<SegmentDisplayModel>().ToList();
                var segments = selectedModels.Select(m => edition.Segment?.FirstOrDefault(s => s.SegmentId == m.SegmentId)).OfType<Segment>().ToList();
                if (segments.Any())
                {
                    await SendToSklAsync(segments, shortTitle!.NationalShortTitle);
                }
            };
            contextMenu.Items.Add(sendToSklMenuItem);

            var fillKeyToEcuMenuItem = new MenuItem { Header = "Fill Key to ECU..." };
            fillKeyToEcuMenuItem.Click += (sender, e) =>
            {
                var selectedModels = segmentsDataGrid.SelectedItems.Cast<SegmentDisplayModel>().ToList();
                var segments = selectedModels.Select(m => edition.Segment?.FirstOrDefault(s => s.SegmentId == m.SegmentId)).OfType<Segment>().ToList();
                if (segments.Any())
                {
                    // Only the first resolved segment is passed, even when several rows are
                    // selected.
                    FillKeyToEcu_Click(shortTitle!.ShortTitleId, edition, segments.First());
                }
            };
            contextMenu.Items.Add(fillKeyToEcuMenuItem);

            var exportIcd723MenuItem = new MenuItem { Header = "Export as ICD 723400 7 for ECU" };
            exportIcd723MenuItem.Click += (sender, e) =>
            {
                var selectedModels = segmentsDataGrid.SelectedItems.Cast<SegmentDisplayModel>().ToList();
                var segments = selectedModels.Select(m => edition.Segment?.FirstOrDefault(s => s.SegmentId == m.SegmentId)).OfType<Segment>().ToList();
                if (segments.Any())
                {
                    ExportIcd723(segments, shortTitle!.NationalShortTitle, edition.EditionName, edition.Classification);
                }
            };
            contextMenu.Items.Add(exportIcd723MenuItem);

            contextMenu.Items.Add(new Separator());

            var propertiesMenuItem = new MenuItem { Header = "Properties" };
            propertiesMenuItem.Click += (sender, e) =>
            {
                var firstModel = segmentsDataGrid.SelectedItems.Cast<SegmentDisplayModel>().FirstOrDefault();
                // Unlike the other items, this one checks shortTitle and edition for null, and it
                // opens the dialog for the first selected row only.
                if (firstModel != null && shortTitle != null && edition != null)
                {
                    var segment = edition.Segment?.FirstOrDefault(s => s.SegmentId == firstModel.SegmentId);
                    if (segment != null)
                    {
                        new SegmentPropertiesDialog(shortTitle, edition, segment).ShowDialog();
                    }
                }
            };
            contextMenu.Items.Add(propertiesMenuItem);

            segmentsDataGrid.ContextMenu = contextMenu;
        }

        // The refresh is started without awaiting it, so initialization returns before the SKL
        // data arrives.
        if (shortTitle != null)
            _ = RefreshSklDataAsync(shortTitle, true);

        // The auto-refresh loop starts only when configuration is loaded and the short title has a
        // non-blank NationalShortTitle.
        if (_parentWindow.CfgLoaded && shortTitle != null && !string.IsNullOrWhiteSpace(shortTitle.NationalShortTitle))
        {
            StartAutoRefreshLoop();
        }
    }

    private void HandleSegmentMouseDown(object? sender, MouseButtonEventArgs? e, Edition? edition)
    {
        // Only clicks on a TextBlock bound to a SegmentDisplayModel are handled; other senders are
        // ignored.
        if (sender is TextBlock textBlock && textBlock.DataContext is SegmentDisplayModel model)
        {
            // Any exception from the lookup, the check or the dialog is caught and ignored, so a
            // failed click shows nothing.
            try
            {
                if (edition == null) return;
                var segment = edition.Segment?.FirstOrDefault(s => s.SegmentId == model.SegmentId);
                if (segment != null)
                {
                    var result = CheckForTrKEKContent(segment);

                    if (result.IsTrKEK)
                    {
                        // The dialog opens only when the check found TrKEK content and at least
                        // one of the parsed or unparsed texts is non-empty.
                        if (!string.IsNullOrEmpty(result.ParsedContent) || !string.IsNullOrEmpty(result.UnparsedContent))
                        {
                            var decoder = new ReceivedKeyProcessorApp.Services.DS100_1_TagDecoder();
                            string? innerText = null;
                            
                            byte[]? keyBytes = null;
                            // A missing EncryptedKey or one that is not valid Base64 leaves
                            // keyBytes null, and a decoded key shorter than 32 bytes is not
                            // decoded; in both cases the inner text is shown as N/A. For example,
                            // a key that decodes to 24 bytes skips extraction.
                            if (!string.IsNullOrEmpty(segment.EncryptedKey))
                            {
                                try { keyBytes = Convert.FromBase64String(segment.EncryptedKey); } catch { keyBytes = null; }
                            }
                            if (keyBytes != null && keyBytes.Length >= 32)
                            {
                                try
                                {
                                    // Only the first 32 bytes are passed to the decoder as the
                                    // embedded tag; any remaining bytes are ignored.
                                    var embeddedTag = new byte[32];
                                    Buffer.BlockCopy(keyBytes, 0, embeddedTag, 0, 32);
                                    innerText = decoder.ExtractInnerTextId(embeddedTag);
                                }
                                catch { innerText = null; }
                            }

                            // Null fields are replaced by placeholder text, while the unparsed
                            // content is passed as is. Setting Owner ties the modal dialog to the
                            // window that contains this control.
                            var trKekDlg = new ReceivedKeyProcessorApp.Dialogs.TrKEKContentDialog(
                                result.ParsedContent ?? "Unparseable", 
                                result.TagName ?? "N/A",
                                innerText ?? "N/A",
                                segment.TextID ?? "N/A",
                                result.UnparsedContent)
                            { Owner = Window.GetWindow(this) };
                            trKekDlg.ShowDialog();

                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }

}
