/*
 * Rebuilds the visible ShortTitle tree. RefreshTableDisplay clears MainContentPanel and walks the
 * filtered list, or the full list when no filter result exists. For each ShortTitle it adds a
 * header panel from CreateShortTitlePanel, then an editions container if that title is expanded
 * and has editions. Each header holds an expand toggle, a material type label, an optional key
 * type combo box, click selection and a context menu for XML export and ECU fill. Colors come from
 * GetPanelColors, which reads the accent color from the settings service. Shared state is
 * _expandedStates, _selectedShortTitleIds, _shortTitleKeyTypes and _editingLevel, and it must be
 * current before a refresh because every panel is rebuilt from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using ReceivedKeyProcessorApp.Infrastructure.Models;
using ReceivedKeyProcessorApp.DataBaseControls.Models;
using ReceivedKeyProcessorApp.DataBaseControls.Views;
using ReceivedKeyProcessorApp.Data;
using ReceivedKeyProcessorApp.Commands.Contracts;
using ReceivedKeyProcessorApp.Commands.Services;
using Microsoft.Extensions.DependencyInjection;
using ReceivedKeyProcessorApp.Infrastructure.Interfaces;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Core.Services;
using ReceivedKeyProcessorApp.Application.Common.Logging;
using ReceivedKeyProcessorApp.Application.Common.Settings;
using ReceivedKeyProcessorApp.Application.Diagnostic;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class TableHierarchicalDatabaseControl : UserControl
    {
        /// <summary>
        /// Display ShortTitle hierarchy with the NEW flat tree structure
        /// </summary>
        private void RefreshTableDisplay()
        {
            LogFilterOperation("=== REFRESH DISPLAY STARTED ===");
            LogFilterOperation($"_filteredShortTitles count: {_filteredShortTitles?.Count ?? 0}");
            LogFilterOperation($"_shortTitles count: {_shortTitles?.Count ?? 0}");
            LogFilterOperation($"_filteredShortTitles.Any(): {_filteredShortTitles?.Any() ?? false}");

            // Clearing first means each refresh rebuilds every panel from scratch, so panels and
            // their handlers from the last refresh are dropped, and UI state survives only through
            // the shared fields.
            MainContentPanel.Children.Clear();

            // Initialize if needed
            if (_shortTitles == null)
            {
                // Null lists are replaced with empty ones so the Any check and foreach below
                // cannot throw.
                _shortTitles = new List<ReceivedKeyProcessorApp.Domain.Models.ShortTitle>();
            }

            if (_filteredShortTitles == null)
            {
                _filteredShortTitles = new List<ReceivedKeyProcessorApp.Domain.Models.ShortTitle>();
            }

            // Use filtered data if a filter is applied
            var dataToDisplay = _filteredShortTitles?.Any() == true ? _filteredShortTitles : _shortTitles;

            // An empty filtered list counts the same as no filter. A filter that matched zero
            // titles therefore shows all of _shortTitles.
            LogFilterOperation($"Selected dataToDisplay count: {dataToDisplay?.Count ?? 0}");

            if (dataToDisplay == null)
            {
                LogFilterOperation("dataToDisplay is null, creating empty list");
                dataToDisplay = new List<ReceivedKeyProcessorApp.Domain.Models.ShortTitle>();
            }

            // Each title's header is followed at once by its editions container, so editions sit
            // directly under their parent in one flat StackPanel.
            foreach (var shortTitle in dataToDisplay)
            {
                // DISPLAY SHORT TITLE DIRECTLY
                var shortTitlePanel = CreateShortTitlePanel(shortTitle);
                MainContentPanel.Children.Add(shortTitlePanel);

                // If expanded, show editions directly
                if (_expandedStates.ContainsKey(shortTitle.ShortTitleId) &&
                    _expandedStates[shortTitle.ShortTitleId] &&
                    shortTitle.Edition != null &&
                    shortTitle.Edition.Any())
                {
                    // Editions appear only when the id is in _expandedStates with true and Edition
                    // is non-null and non-empty. An expanded title with no editions shows just its
                    // header.
                    var editionsContainer = CreateEditionsContainer(shortTitle);
                    MainContentPanel.Children.Add(editionsContainer);
                }
            }

            // The count includes editions containers, so it can be larger than the number of
            // titles shown.
            LogFilterOperation($"=== REFRESH DISPLAY COMPLETED === Added {MainContentPanel.Children.Count} panels to display");
        }

        /// <summary>
        /// Create styled panel for Short title
        /// </summary>
        private StackPanel CreateShortTitlePanel(ReceivedKeyProcessorApp.Domain.Models.ShortTitle shortTitle)
        {
            // Determine if this shortTitle is selected
            bool isSelected = _selectedShortTitleIds.Contains(shortTitle.ShortTitleId);

            // Get colors based on selection and user settings
            var (backgroundColor, textColor) = GetPanelColors(isSelected);

            // Main container for shortTitle
            var container = new StackPanel
            {
                Margin = new Thickness(0, 5, 0, 5),
                Background = backgroundColor,
                Tag = shortTitle // Store reference to shortTitle
            };

            // Header panel for shortTitle info
            var headerPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };

            // Expand button
            var expandButton = new Button
            {
                Content = _expandedStates.ContainsKey(shortTitle.ShortTitleId) &&
                         _expandedStates[shortTitle.ShortTitleId] ? "▼" : "▶",
                Width = 30,
                Height = 30,
                Margin = new Thickness(5),
                Tag = shortTitle.ShortTitleId // Store ID for toggle
            };
            // The button's Tag carries the ShortTitleId for the click handler. The arrow text is
            // chosen only here from _expandedStates, so it reflects the state at build time.
            expandButton.Click += ExpandButton_Click;
            headerPanel.Children.Add(expandButton);

            // Get MaterialType name from metadata
            string materialTypeName = "Unknown";
            try
            {
                // A loaded navigation property avoids a query. Otherwise a short-lived KeyContext
                // is opened per panel to look up the MaterialType id.
                if (shortTitle.MaterialTypeNavigation != null)
                {
                    materialTypeName = shortTitle.MaterialTypeNavigation.Name;
                }
                else
                {
                    using var context = new KeyContext();
                    var materialType = context.MaterialTypes
                                      .FirstOrDefault(mt => mt.MaterialTypeId == shortTitle.MaterialType);
                    // If no row matches, the id is shown instead. For example, MaterialType 7 with
                    // no matching row displays "ID:7".
                    materialTypeName = materialType?.Name ?? $"ID:{shortTitle.MaterialType}";
                }
            }
            catch (Exception ex)
            {
                // A database failure is caught and shown as, for example, "Error:7", so one
                // failing lookup does not stop the panel from being built.
                materialTypeName = $"Error:{shortTitle.MaterialType}";
            }

            // ShortTitle info - use text color from settings
            var shortTitleInfoText = new TextBlock
            {
                Text = $"{shortTitle.NationalShortTitle} (Material Type: {materialTypeName})",
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Foreground = textColor // Use color from settings
            };
            headerPanel.Children.Add(shortTitleInfoText);

            // Add key type dropdown only when in ShortTitle mode
            if (_editingLevel == SelectedItemType.ShortTitle || _editingLevel == SelectedItemType.All)
            {
                // The key type selector is built only when the editing level is ShortTitle or All.
                // At other levels the header has just the toggle and label.
                var typePanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(10, 5, 0, 0)
                };

                var typeLabel = new TextBlock
                {
                    Text = "Key Type:",
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 5, 0),
                    Foreground = textColor // Use color from settings
                };
                typePanel.Children.Add(typeLabel);

                var keyTypeComboBox = new ComboBox
                {
                    Width = 150,
                    Margin = new Thickness(0, 0, 10, 0),
                    Tag = shortTitle.ShortTitleId
                };

                // Add key types from database
                try
                {
                    // A new context loads all key types, sorted by name, once per panel on every
                    // refresh. If the load throws, the exception is swallowed and the combo box
                    // stays empty.
                    using (var context = new KeyContext())
                    {
                        var keyTypes = context.KeyTypes.OrderBy(kt => kt.Name).ToList();
                        foreach (var keyType in keyTypes)
                        {
                            keyTypeComboBox.Items.Add(new ComboBoxItem
                            {
                                Content = keyType.Name,
                                Tag = keyType.KeyTypeId
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                // Apply saved key type IF user previously selected one
                if (_shortTitleKeyTypes.ContainsKey(shortTitle.ShortTitleId))
                {
                    // The stored choice is restored by matching it against each item's Tag. Here
                    // SelectedItem is set before the SelectionChanged handler is attached, so
                    // restoring does not propagate to editions again.
                    int savedKeyTypeId = _shortTitleKeyTypes[shortTitle.ShortTitleId];
                    foreach (ComboBoxItem item in keyTypeComboBox.Items)
                    {
                        // Tag holds the boxed int KeyTypeId set when the item was added, so the
                        // unboxing cast matches its type.
                        if ((int)item.Tag == savedKeyTypeId)
                        {
                            keyTypeComboBox.SelectedItem = item;
                            break;
                        }
                    }
                }
                // No fallback - no selection shown if no user choice

                // Save when changed
                keyTypeComboBox.SelectionChanged += (s, e) =>
                {
                    if (keyTypeComboBox.SelectedItem is ComboBoxItem selectedItem)
                    {
                        // Storing the choice by ShortTitleId lets the next rebuild restore it.
                        // Propagation then pushes the same KeyTypeId to the title's editions.
                        _shortTitleKeyTypes[shortTitle.ShortTitleId] = (int)selectedItem.Tag;
                        PropagateKeyTypeToEditions(shortTitle.ShortTitleId, (int)selectedItem.Tag);
                    }
                };

                typePanel.Children.Add(keyTypeComboBox);
                headerPanel.Children.Add(typePanel);
            }

            // Click event to select shortTitle
            container.MouseLeftButtonUp += (sender, e) =>
            {
                // Select shortTitle on click
                SelectShortTitle(shortTitle.ShortTitleId, Keyboard.Modifiers);
            };

            // Add context menu for quick XML export
            var contextMenu = new ContextMenu();

            // Add separator for visual organization
            contextMenu.Items.Add(new Separator());

            // Add XML export options (only Issue and Fill)
            var issueXmlItem = new MenuItem { Header = "Issue XML" };
            // All three menu actions are called with this ShortTitleId and two null arguments.
            // Issue and Fill are passed as the export kind.
            issueXmlItem.Click += (sender, e) => QuickExportXml(shortTitle.ShortTitleId, null, null, "Issue");
            MenuItem fillXmlItem = new MenuItem { Header = "Fill XML" };
            fillXmlItem.Click += (sender, e) => QuickExportXml(shortTitle.ShortTitleId, null, null, "Fill");
            MenuItem fillKeyToEcuItem = new MenuItem { Header = "Fill Key to ECU" };
            fillKeyToEcuItem.Click += (sender, e) => FillKeyToEcu_Click(shortTitle.ShortTitleId, null, null);

            // Together with the separator added above, this makes the menu open with two
            // separators before the Issue XML item.
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(issueXmlItem);
            contextMenu.Items.Add(fillXmlItem);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(fillKeyToEcuItem);

            // The menu is attached to the whole container, so a right-click anywhere on the panel
            // opens it.
            container.ContextMenu = contextMenu;

            // Add header to container
            container.Children.Add(headerPanel);

            // The panel holds only the header. RefreshTableDisplay adds the editions container as
            // a separate sibling after it.
            return container;
        }

        /// <summary>
        /// Get panel colors based on selection state and user settings
        /// </summary>
        private (SolidColorBrush backgroundColor, SolidColorBrush textColor) GetPanelColors(bool isSelected)
        {
            try
            {
                // Settings are loaded on every call, which means once per panel per refresh. A
                // missing service or null settings falls back to Blue. Any exception in this
                // block, including the App cast, returns the DarkBlue or LightBlue fallback
                // instead.
                var settings = ((App)System.Windows.Application.Current).GetService<ReceivedKeyProcessorApp.Contracts.Services.ISettingsService>()?.LoadSettings();
                var colorSetting = settings?.CreateShortTitlePanelColor ?? ReceivedKeyProcessorApp.Models.AccentColor.Blue;

                // Convert AccentColor enum to Windows.Media.Color
                Color baseColor;
                switch (colorSetting)
                {
                    case ReceivedKeyProcessorApp.Models.AccentColor.Blue:
                        baseColor = (Color)ColorConverter.ConvertFromString("#0078D4");
                        break;
                    case ReceivedKeyProcessorApp.Models.AccentColor.MediumBlue:
                        baseColor = (Color)ColorConverter.ConvertFromString("#87CEEB");
                        break;
                    case ReceivedKeyProcessorApp.Models.AccentColor.Green:
                        baseColor = (Color)ColorConverter.ConvertFromString("#107C10");
                        break;
                    case ReceivedKeyProcessorApp.Models.AccentColor.Red:
                        baseColor = (Color)ColorConverter.ConvertFromString("#E81123");
                        break;
                    case ReceivedKeyProcessorApp.Models.AccentColor.Purple:
                        baseColor = (Color)ColorConverter.ConvertFromString("#6B69D6");
                        break;
                    case ReceivedKeyProcessorApp.Models.AccentColor.Orange:
                        baseColor = (Color)ColorConverter.ConvertFromString("#FF8C00");
                        break;
                    case ReceivedKeyProcessorApp.Models.AccentColor.Teal:
                        baseColor = (Color)ColorConverter.ConvertFromString("#008272");
                        break;
                    case ReceivedKeyProcessorApp.Models.AccentColor.Pink:
                        baseColor = (Color)ColorConverter.ConvertFromString("#E81123");
                        break;
                    default:
                        baseColor = (Color)ColorConverter.ConvertFromString("#0078D4");
                        break;
                }

                // A selected panel uses the full accent color with white text. Otherwise a
                // lightened, mostly transparent tint with black text is used.
                if (isSelected)
                {
                    // Selected panels: use full color
                    return (new SolidColorBrush(baseColor), Brushes.White);
                }
                else
                {
                    // Unselected panels: use light color with dark text
                    var lightColor = Color.FromArgb(
                        (byte)(baseColor.A * 0.3), // 30% opacity
                        (byte)Math.Min(255, baseColor.R + 100),
                        (byte)Math.Min(255, baseColor.G + 100),
                        (byte)Math.Min(255, baseColor.B + 100));
                    // For Blue #0078D4, alpha 255*0.3 is 76.5 and is truncated to 76. R is
                    // 0+100=100 and G is 120+100=220. B is 212+100=312, which is capped at 255,
                    // giving ARGB (76,100,220,255).
                    return (new SolidColorBrush(lightColor), Brushes.Black);
                }
            }
            catch (Exception ex)
            {
                // Fallback colors
                return isSelected
                    ? (new SolidColorBrush(Colors.DarkBlue), Brushes.White)
                    : (new SolidColorBrush(Colors.LightBlue), Brushes.Black);
            }
        }
    }
}
