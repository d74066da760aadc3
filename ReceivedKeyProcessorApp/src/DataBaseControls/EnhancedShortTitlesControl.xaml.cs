/*
 * Backs a WPF view that lists short titles with their editions, key counts and latest
 * classification and dates, and lets the user search and filter by material type. LoadData reads
 * short titles from KeyContext with their related rows, seeding three sample titles when the table
 * is empty. It merges rows that share a national short title and turns each group into a
 * ShortTitleDisplayModel in the ShortTitles collection. FilterData never changes ShortTitles; it
 * builds a new collection from it and binds that to the grid. The refresh, search and
 * material-type handlers all run FilterData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.DataBaseControls;

public partial class EnhancedShortTitlesControl : UserControl
{
    /// <summary>
    /// Full, unfiltered list rebuilt by LoadData; the grid may show a filtered copy of it instead.
    /// </summary>
    public ObservableCollection<ShortTitleDisplayModel> ShortTitles { get; set; } = new();
    /// <summary>
    /// The labels other than "All" must match the strings GetMaterialTypeDisplay returns, because
    /// FilterData compares them for equality.
    /// </summary>
    public ObservableCollection<string> MaterialTypeOptions { get; set; } = new();

    public EnhancedShortTitlesControl()
    {
        // InitializeComponent must run first, because InitializeData uses the named grid and
        // filter controls it creates.
        InitializeComponent();
        InitializeData();
    }

    private void InitializeData()
    {
        ShortTitles = new ObservableCollection<ShortTitleDisplayModel>();
        MaterialTypeOptions = new ObservableCollection<string> { "All", "Book", "Journal", "Magazine", "Other" };

        // The list is filled before it is bound, so the grid first shows the loaded data rather
        // than an empty list.
        LoadData();

        EnhancedShortTitlesDataGrid.ItemsSource = ShortTitles;
        MaterialTypeFilter.ItemsSource = MaterialTypeOptions;
        // Index 0 is "All", so the material-type filter starts with no restriction.
        MaterialTypeFilter.SelectedIndex = 0;
    }

    private void LoadData()
    {
        try
        {
            using var context = new KeyContext();

            // Check if we have data
            var shortTitleCount = context.ShortTitles.Count();

            // Sample rows are added only when no short titles exist, so an existing database is
            // not changed.
            if (shortTitleCount == 0)
            {
                // Add sample data
                AddSampleData(context);
                // Sample rows are seeded, then the query below reads what the database holds;
                // AddSampleData ignores its own exceptions, so loading continues if seeding fails.
                var newCount = context.ShortTitles.Count();
            }

            // Load data with Entity Framework
            var shortTitlesList = context.ShortTitles
                .Include(st => st.MaterialTypeNavigation)
                .Include(st => st.Edition)
                    .ThenInclude(e => e.ClassificationNavigation)
                .Include(st => st.Edition)
                    .ThenInclude(e => e.KeyUseNavigation)
                .Include(st => st.Edition)
                    .ThenInclude(e => e.Segment)
                        .ThenInclude(s => s.KeyTypeNavigation)
                .Include(st => st.Key)
                .ToList()
                .GroupBy(st => st.NationalShortTitle)
                .Select(g => new
                {
                    ShortTitle = g.Key,
                    ShortTitleId = g.First().ShortTitleId,
                    MaterialType = g.First().MaterialType,
                    MaterialTypeDisplay = g.First().MaterialTypeNavigation?.Name ?? "Unknown",
                    Editions = g.SelectMany(st => st.Edition ?? new List<Edition>()).ToList(),
                    Keys = g.Select(st => st.Key).Where(k => k != null).ToList()
                })
                .ToList();



            // Clear runs just before the loop, so an exception part-way through leaves the rows
            // added so far in the collection.
            ShortTitles.Clear();
            foreach (var item in shortTitlesList)
            {
                // Counts cover every row in the group. For example, two rows with the same
                // national short title having 2 and 1 editions give 3.
                var editionCount = item.Editions.Count;
                var keyCount = item.Keys.Count;

                // Get the latest edition's classification
                var classification = item.Editions.Any()
                    ? GetClassificationString(item.Editions.OrderByDescending(e => e.EffectiveDate).First().Classification)
                    : "N/A";

                // Get the latest edition's effective date
                var latestEffectiveDate = item.Editions.Any()
                    ? item.Editions.OrderByDescending(e => e.EffectiveDate).First().EffectiveDate
                    : "N/A";

                // Get the latest edition's supersession date
                var latestSupersessionDate = item.Editions.Any()
                    ? item.Editions.OrderByDescending(e => e.SupersessionDate).First().SupersessionDate
                    : "N/A";

                // The material-type label comes from GetMaterialTypeDisplay rather than the
                // navigation name, so it matches the filter options exactly.
                var displayModel = new ShortTitleDisplayModel
                {
                    ShortTitle = item.ShortTitle,
                    NationalShortTitle = item.ShortTitle, // Use ShortTitle field for NST
                    NumberOfEditions = editionCount,
                    EditionCount = editionCount,
                    Classification = classification,
                    ClassificationString = classification,
                    NumberOfKeys = keyCount,
                    EffectiveDate = latestEffectiveDate,
                    LastSupersessionDate = latestSupersessionDate,
                    MaterialType = item.MaterialType,
                    MaterialTypeDisplay = GetMaterialTypeDisplay(item.MaterialType),
                    Editions = item.Editions.Select(e => new EditionDisplayModel
                    {
                        EditionId = e.EditionId,
                        EditionName = e.EditionName,
                        ALC = e.ALC,
                        Classification = e.Classification,
                        ClassificationString = GetClassificationString(e.Classification),
                        NATOOwnership = e.NATOOwnership,
                        KeyUse = e.KeyUse,
                        EffectiveDate = e.EffectiveDate,
                        SupersessionDate = e.SupersessionDate,
                        SupersessionDuration = e.SupersessionDuration,
                        SupersessionUnits = e.SupersessionUnits,
                        CryptoDuration = e.CryptoDuration,
                        CryptoUnits = e.CryptoUnits,
                        Register = 0,
                        ShortTitleId = e.ShortTitleId
                    }).ToList(),
                    ShortTitleId = item.ShortTitleId, // Set the ShortTitleId from the query result
                    KeyId = item.Keys.Any() ? item.Keys.First().KeyId : 0
                };



                // The classification, effective and supersession values above all sort date
                // strings as text, which gives calendar order for the yyyy-MM-dd form. For sample
                // title 1, "2024-01-01" sorts first, giving "Confidential", effective "2024-01-01"
                // and supersession "2024-12-31".
                ShortTitles.Add(displayModel);
            }
        }
        catch (Exception ex)
        {
            // The load runs inside the try, so a database or mapping failure is reported to the
            // user, with its stack trace, instead of stopping the control.
            MessageBox.Show($"Error loading short titles: {ex.Message}\n\nStack trace:\n{ex.StackTrace}", "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Adds each edition through its title's Edition list, so the single SaveChanges inserts the
    /// titles and editions together. The MaterialType values 1 to 3 map to Book, Journal and
    /// Magazine in GetMaterialTypeDisplay.
    /// </summary>
    private void AddSampleData(KeyContext context)
    {
        try
        {


            // Create sample short titles
            var sampleShortTitle1 = new ShortTitle
            {
                NationalShortTitle = "Sample Book Title 1",
                MaterialType = 1
            };

            var sampleShortTitle2 = new ShortTitle
            {
                NationalShortTitle = "Sample Journal Title 1",
                MaterialType = 2
            };

            var sampleShortTitle3 = new ShortTitle
            {
                NationalShortTitle = "Sample Magazine Title 1",
                MaterialType = 3
            };



            // Create sample editions
            sampleShortTitle1.Edition = new List<Edition>
            {
                new Edition
                {
                    EditionName = "First Edition",
                    ALC = 1,
                    Classification = 1, // Unclassified
                    EffectiveDate = "2023-01-01",
                    SupersessionDate = "2023-12-31"
                },
                new Edition
                {
                    EditionName = "Second Edition",
                    ALC = 2,
                    Classification = 2, // Confidential
                    EffectiveDate = "2024-01-01",
                    SupersessionDate = "2024-12-31"
                }
            };

            sampleShortTitle2.Edition = new List<Edition>
            {
                new Edition
                {
                    EditionName = "Journal Issue 1",
                    ALC = 3,
                    Classification = 3, // Secret
                    EffectiveDate = "2023-06-01",
                    SupersessionDate = "2023-12-31"
                }
            };

            sampleShortTitle3.Edition = new List<Edition>
            {
                new Edition
                {
                    EditionName = "Magazine Issue 1",
                    ALC = 4,
                    Classification = 4, // Top Secret
                    EffectiveDate = "2023-09-01",
                    SupersessionDate = "2023-12-31"
                }
            };

            // Add to context
            context.ShortTitles.Add(sampleShortTitle1);
            // The sample data has one title per material type, so each filter option except
            // "Other" matches one sample row.
            context.ShortTitles.Add(sampleShortTitle2);
            context.ShortTitles.Add(sampleShortTitle3);

            // Save changes
            context.SaveChanges();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Values not listed, including 0 and 4, become "Other". For example, 4 maps to "Other" and so
    /// appears under the "Other" filter.
    /// </summary>
    private string GetMaterialTypeDisplay(int materialType)
    {
        return materialType switch
        {
            1 => "Book",
            2 => "Journal",
            3 => "Magazine",
            _ => "Other"
        };
    }

    /// <summary>
    /// Maps the stored code to the label shown in the grid. For example, 3 gives "Secret", and any
    /// code outside 0 to 5, such as 7 or -1, gives "UNKNOWN".
    /// </summary>
    private string GetClassificationString(int classification)
    {
        return classification switch
        {
            0 => "NA",
            1 => "Unclassified",
            2 => "Confidential",
            3 => "Secret",
            4 => "Top Secret",
            5 => "Restricted",
            _ => "UNKNOWN"
        };
    }

    private void ExpandAll_Click(object sender, RoutedEventArgs e)
    {
        // Passes the command to the grid, which opens every group.
        EnhancedShortTitlesDataGrid.ExpandAllGroups();
    }

    private void CollapseAll_Click(object sender, RoutedEventArgs e)
    {
        // Passes the command to the grid, which closes every group.
        EnhancedShortTitlesDataGrid.CollapseAllGroups();
    }

    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
        // LoadData rebuilds ShortTitles but not the bound filtered copy, so FilterData must follow
        // to show the fresh rows with the current search and material type still applied.
        LoadData();
        FilterData();
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {
        MessageBox.Show("Export functionality to be implemented", "Export",
            MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void SearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // Filtering reruns on each text change, scanning the whole in-memory list.
        FilterData();
    }

    private void MaterialTypeFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A change of material type reruns the same filter as a search.
        FilterData();
    }

    private void FilterData()
    {
        // Both sides are lowercased, so the search is a case-insensitive substring match. For
        // example, "journal" matches "Sample Journal Title 1".
        var searchText = SearchBox.Text.ToLower();
        // If nothing is selected this is null, which equals neither "All" nor any label, so no
        // rows pass.
        var selectedMaterialType = MaterialTypeFilter.SelectedItem as string;

        var filteredData = new ObservableCollection<ShortTitleDisplayModel>();

        foreach (var item in ShortTitles)
        {
            var matchesSearch = string.IsNullOrEmpty(searchText) ||
                              item.ShortTitle.ToLower().Contains(searchText) ||
                              item.NationalShortTitle.ToLower().Contains(searchText);

            // Both tests must pass. With search "title" and type "Book", only titles whose label
            // is "Book" and whose text contains "title" remain.
            var matchesMaterialType = selectedMaterialType == "All" ||
                                    item.MaterialTypeDisplay == selectedMaterialType;

            if (matchesSearch && matchesMaterialType)
            {
                filteredData.Add(item);
            }
        }

        // A new collection is bound on each call, so ShortTitles stays the complete source for the
        // next filter.
        EnhancedShortTitlesDataGrid.ItemsSource = filteredData;
    }
}
