/*
 * Reads short titles from the database, merges rows that share a national short title into one
 * display record with its editions and their segments nested below, and shows them in a tree with
 * a search box and two filter lists. The constructor runs InitializeData, which fills the material
 * type options from the database, sets a fixed classification list, calls LoadData, and then binds
 * the tree and both filters. LoadData seeds three sample short titles first when the table is
 * empty. ShortTitles keeps the full loaded set, and FilterData builds a separate filtered
 * collection from it for the tree without changing it. Refresh reloads ShortTitles and then
 * reapplies the current filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Controls;
using System.Collections.ObjectModel;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    /// <summary>
    /// Interaction logic for HierarchicalShortTitlesControl.xaml
    /// </summary>
    public partial class HierarchicalShortTitlesControl : UserControl
    {
        /// <summary>
        /// Holds every loaded record, unfiltered; the tree is given either this collection or a
        /// filtered collection built from it.
        /// </summary>
        public ObservableCollection<ShortTitleDisplayModel> ShortTitles { get; set; } = new ObservableCollection<ShortTitleDisplayModel>();
        /// <summary>
        /// The first entry is "All", which FilterData treats as no material type restriction.
        /// </summary>
        public ObservableCollection<string> MaterialTypeOptions { get; set; } = new ObservableCollection<string>();
        /// <summary>
        /// As with material types, "All" in this list means no classification restriction in
        /// FilterData.
        /// </summary>
        public ObservableCollection<string> ClassificationOptions { get; set; } = new ObservableCollection<string>();
        
        public HierarchicalShortTitlesControl()
        {
            // Must run before InitializeData, because InitializeData uses the named tree and combo
            // boxes that InitializeComponent creates.
            InitializeComponent();
            InitializeData();
        }
        
        private void InitializeData()
        {
            // Initialize collections
            ShortTitles = new ObservableCollection<ShortTitleDisplayModel>();
            // Opens its own database context; if the query fails, the list falls back to just
            // "All" and "Unknown".
            MaterialTypeOptions = GetMaterialTypeOptions();
            // A fixed list; unlike material types, it is not read from the database.
            ClassificationOptions = new ObservableCollection<string> 
            { 
                "All", "UNCLASSIFIED", "CONFIDENTIAL", "SECRET", "TOP SECRET" 
            };
            
            // Fills ShortTitles in place, so the tree set on the next line sees the loaded
            // records.
            LoadData();
            
            // Set up the UI after data is loaded
            HierarchicalShortTitlesTree.ShortTitleItemsSource = ShortTitles;
            MaterialTypeFilter.ItemsSource = MaterialTypeOptions;
            // Index 0 is "All" in both option lists, so both filters start by letting every record
            // through.
            MaterialTypeFilter.SelectedIndex = 0;
            ClassificationFilter.ItemsSource = ClassificationOptions;
            ClassificationFilter.SelectedIndex = 0;
        }
        
        
        /// <summary>
        /// Rebuilds ShortTitles from the database, one record per distinct national short title,
        /// each with its editions and each edition with its segments.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The using declaration disposes the context when the try block ends, so each call
                // works with a fresh context.
                using var context = new KeyContext();
                
                // Check if database has data
                var shortTitleCount = context.ShortTitles.Count();
                // Seeding happens only when the table has no rows; because AddSampleData swallows
                // its own errors, a failed seed just leads to an empty query below.
                if (shortTitleCount == 0)
                {
                    AddSampleData(context);
                }
                
                // Load all short titles with their related data, then group them by national short title
                var basicShortTitles = context.ShortTitles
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
                    .Select(g => new {
                        ShortTitle = g.Key,
                        ShortTitleId = g.First().ShortTitleId,
                        MaterialType = g.First().MaterialType,
                        MaterialTypeDisplay = g.First().MaterialTypeNavigation?.Name ?? "Unknown",
                        Editions = g.SelectMany(st => st.Edition ?? new List<Domain.Models.Edition>()).ToList(),
                        Keys = g.Select(st => st.Key).Where(k => k != null).ToList()
                    })
                    .ToList();
                
                // Now load the data with the basic structure
                ShortTitles.Clear();
                // All rows and their includes are pulled into memory by ToList before GroupBy, so
                // grouping runs in memory. Each group takes its id and material type from its
                // first row, merges the editions of every row and drops null keys. For example,
                // two rows named "X" with two and one editions become one group with three
                // editions.
                foreach (var stGroup in basicShortTitles)
                {
                    // Both counts are taken after merging, so they cover every row in the group.
                    var numberOfEditions = stGroup.Editions.Count;
                    var numberOfKeys = stGroup.Keys.Count;
                    
                    // Get the latest edition for display
                    var latestEdition = stGroup.Editions.Any() 
                        ? stGroup.Editions.OrderByDescending(e => e.EffectiveDate).FirstOrDefault()
                        : null;
                    
                    // latestEdition is found by ordering on the EffectiveDate string, which puts
                    // "2024-01-01" after "2023-01-01". The classification shows "N/A" when the
                    // group has no editions and "Unknown" when the edition has no classification
                    // row.
                    var classification = latestEdition != null ? latestEdition.ClassificationNavigation?.Name ?? "Unknown" : "N/A";
                    var effectiveDate = latestEdition != null ? latestEdition.EffectiveDate : "N/A";
                    // This is ordered separately from latestEdition, so the value can come from a
                    // different edition. For the first sample title, with supersession dates
                    // "2023-12-31" and "2024-12-31", it is "2024-12-31".
                    var lastSupersessionDate = stGroup.Editions.Any()
                        ? stGroup.Editions.OrderByDescending(e => e.SupersessionDate).First().SupersessionDate
                        : "N/A";
                    
                    // ShortTitle and NationalShortTitle both get the group key, and
                    // NumberOfEditions and EditionCount get the same count. KeyId is the first
                    // non-null key's id, or 0 when the group has none.
                    var shortTitleModel = new ShortTitleDisplayModel
                    {
                        ShortTitle = stGroup.ShortTitle,
                        NationalShortTitle = stGroup.ShortTitle,
                        NumberOfEditions = numberOfEditions,
                        EditionCount = numberOfEditions,
                        Classification = classification,
                        ClassificationString = classification,
                        NumberOfKeys = numberOfKeys,
                        EffectiveDate = effectiveDate,
                        LastSupersessionDate = lastSupersessionDate,
                        MaterialType = stGroup.MaterialType,
                        MaterialTypeDisplay = stGroup.MaterialTypeDisplay,
                        ShortTitleId = stGroup.ShortTitleId,
                        KeyId = stGroup.Keys.Any() ? stGroup.Keys.First().KeyId : 0,
                        IsExpanded = false
                    };
                    
                    // Convert editions to display models
                    var editionDisplayModels = new List<EditionDisplayModel>();
                    // Every merged edition becomes a display model. Publisher and ISBN are always
                    // "N/A", Register is always 0, and PublicationDate repeats EffectiveDate.
                    foreach (var edition in stGroup.Editions)
                    {
                        var editionDisplayModel = new EditionDisplayModel
                        {
                            EditionId = edition.EditionId,
                            EditionName = edition.EditionName,
                            PublicationDate = edition.EffectiveDate,
                            Publisher = "N/A",
                            ISBN = "N/A",
                            ALC = edition.ALC,
                            Classification = edition.Classification,
                            ClassificationString = edition.ClassificationNavigation?.Name ?? "Unknown",
                            NATOOwnership = edition.NATOOwnership,
                            KeyUse = edition.KeyUse,
                            KeyUseString = edition.KeyUseNavigation?.Name ?? "Unknown",
                            EffectiveDate = edition.EffectiveDate,
                            SupersessionDate = edition.SupersessionDate,
                            SupersessionDuration = edition.SupersessionDuration,
                            SupersessionUnits = edition.SupersessionUnits,
                            CryptoDuration = edition.CryptoDuration,
                            CryptoUnits = edition.CryptoUnits,
                            Register = 0,
                            ShortTitleId = edition.ShortTitleId,
                            IsExpanded = false
                        };
                        
                        // Convert segments to display models
                        var segmentDisplayModels = new List<SegmentDisplayModel>();
                        // An edition with a null segment collection still gets an empty Segments
                        // list rather than null.
                        if (edition.Segment != null)
                        {
                            foreach (var segment in edition.Segment)
                            {
                                var segmentDisplayModel = segment.ToDisplayModel();
                                // Every segment gets the same page range of 1 to 10, whatever the
                                // source segment holds.
                                segmentDisplayModel.StartPage = 1;
                                segmentDisplayModel.EndPage = 10;
                                segmentDisplayModels.Add(segmentDisplayModel);
                            }
                        }
                        editionDisplayModel.Segments = segmentDisplayModels;
                        
                        editionDisplayModels.Add(editionDisplayModel);
                    }
                    
                    // Children are attached before the record goes into ShortTitles, so a bound
                    // tree sees the complete record when it is added.
                    shortTitleModel.Editions = editionDisplayModels;
                    ShortTitles.Add(shortTitleModel);
                }
            }
            catch (Exception ex)
            {
                // ShortTitles is not restored after an error: records added before the failure
                // stay, and if the failure came after Clear, earlier records are gone.
                MessageBox.Show($"Error loading short titles: {ex.Message}\n\nStack trace:\n{ex.StackTrace}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// Builds three short titles, each with editions and segments, as one object graph. Adding
        /// each root lets EF Core track everything reachable from it, so one SaveChanges writes the
        /// whole graph.
        /// </summary>
        private void AddSampleData(KeyContext context)
        {
            // Every exception is swallowed, so LoadData goes on to query whatever is in the table.
            try
            {
                // Add sample short titles
                var shortTitle1 = new Domain.Models.ShortTitle
                {
                    NationalShortTitle = "Sample Aid Title 1",
                    MaterialType = 0 // Aid
                };
                
                var shortTitle2 = new Domain.Models.ShortTitle
                {
                    NationalShortTitle = "Sample Equipment Title 1",
                    MaterialType = 1 // Equipment
                };
                
                var shortTitle3 = new Domain.Models.ShortTitle
                {
                    NationalShortTitle = "Sample Modern Title 1",
                    MaterialType = 2 // Modern
                };
                
                // Add some editions with segments
                shortTitle1.Edition = new List<Domain.Models.Edition>
                {
                    new Domain.Models.Edition
                    {
                        EditionName = "First Edition",
                        ALC = 1,
                        Classification = 2, // Confidential
                        KeyUse = 6,
                        EffectiveDate = "2023-01-01",
                        SupersessionDate = "2023-12-31",
                        Segment = new List<Domain.Models.Segment>
                        {
                            new Domain.Models.Segment { Number = 1, KeyType = 6, SegmentEffectiveDate = "2023-01-01", SegmentExpirationDate = "2023-12-31", TextID = "TEXT001" },
                            new Domain.Models.Segment { Number = 2, KeyType = 2, SegmentEffectiveDate = "2023-01-01", SegmentExpirationDate = "2023-12-31", TextID = "TEXT002" }
                        }
                    },
                    new Domain.Models.Edition
                    {
                        EditionName = "Second Edition",
                        ALC = 2,
                        Classification = 3, // Secret
                        KeyUse = 2,
                        EffectiveDate = "2024-01-01",
                        SupersessionDate = "2024-12-31",
                        Segment = new List<Domain.Models.Segment>
                        {
                            new Domain.Models.Segment { Number = 1, KeyType = 6, SegmentEffectiveDate = "2024-01-01", SegmentExpirationDate = "2024-12-31", TextID = "TEXT003" }
                        }
                    }
                };
                
                shortTitle2.Edition = new List<Domain.Models.Edition>
                {
                    new Domain.Models.Edition
                    {
                        EditionName = "Journal Issue 1",
                        ALC = 3,
                        Classification = 4, // Top Secret
                        KeyUse = 11,
                        EffectiveDate = "2023-06-01",
                        SupersessionDate = "2023-12-31",
                        Segment = new List<Domain.Models.Segment>
                        {
                            new Domain.Models.Segment { Number = 1, KeyType = 22, SegmentEffectiveDate = "2023-06-01", SegmentExpirationDate = "2023-12-31", TextID = "TEXT004" }
                        }
                    }
                };
                
                shortTitle3.Edition = new List<Domain.Models.Edition>
                {
                    new Domain.Models.Edition
                    {
                        EditionName = "Magazine Issue 1",
                        ALC = 4,
                        Classification = 1, // Unclassified
                        KeyUse = 1,
                        EffectiveDate = "2023-09-01",
                        SupersessionDate = "2023-12-31",
                        Segment = new List<Domain.Models.Segment>
                        {
                            new Domain.Models.Segment { Number = 1, KeyType = 10, SegmentEffectiveDate = "2023-09-01", SegmentExpirationDate = "2023-12-31", TextID = "TEXT005" }
                        }
                    }
                };
                
                // Only the root short titles are added explicitly; their editions and segments are
                // picked up through the navigation collections.
                context.ShortTitles.Add(shortTitle1);
                context.ShortTitles.Add(shortTitle2);
                context.ShortTitles.Add(shortTitle3);
                
                context.SaveChanges();
            }
            catch (Exception)
            {
                // Silently handle sample data insertion failure
            }
        }
        
        /// <summary>
        /// Puts "All" first, then material type names ordered by MaterialTypeId. Any exception
        /// replaces the whole list with the two fallback entries, so a partial list is never
        /// returned.
        /// </summary>
        private ObservableCollection<string> GetMaterialTypeOptions()
        {
            try
            {
                var options = new ObservableCollection<string> { "All" };
                using var context = new KeyContext();
                var materialTypes = context.MaterialTypes.OrderBy(mt => mt.MaterialTypeId).ToList();
                foreach (var materialType in materialTypes)
                {
                    options.Add(materialType.Name);
                }
                return options;
            }
            catch (Exception)
            {
                return new ObservableCollection<string> { "All", "Unknown" };
            }
        }
        
        /// <summary>
        /// Looks up one material type name by id with its own context; both a missing row and an
        /// exception give "Unknown".
        /// </summary>
        private string GetMaterialTypeDisplay(int materialType)
        {
            try
            {
                using var context = new KeyContext();
                var mt = context.MaterialTypes.FirstOrDefault(m => m.MaterialTypeId == materialType);
                return mt?.Name ?? "Unknown";
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }
        
        /// <summary>
        /// Maps codes 0 to 5 to names, and any other value to "UNKNOWN". For example, 5 gives
        /// "Restricted" and 9 gives "UNKNOWN".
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
        
        /// <summary>
        /// Only 1 to 4 have names; every other key type, including 0, gives "Unknown".
        /// </summary>
        private string GetSegmentType(int keyType)
        {
            return keyType switch
            {
                1 => "Primary",
                2 => "Secondary",
                3 => "Tertiary",
                4 => "Quaternary",
                _ => "Unknown"
            };
        }
        
        // Event Handlers
        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            // Expanding and collapsing are handled by the tree control itself, not by setting
            // IsExpanded on the records here.
            HierarchicalShortTitlesTree.ExpandAllShortTitles();
        }
        
        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            HierarchicalShortTitlesTree.CollapseAllShortTitles();
        }
        
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // LoadData refills ShortTitles, and FilterData then rebuilds the view so the current
            // search text and filter choices still apply after the reload.
            LoadData();
            FilterData();
        }
        
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Export functionality to be implemented", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The search box and both filter lists all run the same FilterData, so every change
            // re-evaluates all three conditions together.
            FilterData();
        }
        
        private void MaterialTypeFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterData();
        }
        
        private void ClassificationFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterData();
        }
        
        /// <summary>
        /// Builds a new collection on every call and leaves ShortTitles untouched. For example,
        /// with search "aid" and both filters on "All", only "Sample Aid Title 1" of the seeded
        /// records is kept.
        /// </summary>
        private void FilterData()
        {
            // Get filter criteria
            string searchText = SearchBox.Text.ToLower();
            // The as casts give null when nothing is selected. null never equals "All", so then
            // only records whose compared value is null pass that filter.
            string? selectedMaterialType = MaterialTypeFilter.SelectedItem as string;
            string? selectedClassification = ClassificationFilter.SelectedItem as string;
            
            // Create a filtered collection
            var filteredShortTitles = new ObservableCollection<ShortTitleDisplayModel>();
            
            // Walks the full set in load order, so filtered results keep the same order as
            // ShortTitles.
            foreach (var shortTitle in ShortTitles)
            {
                // Apply search filter
                bool matchesSearch = string.IsNullOrEmpty(searchText) || 
                    shortTitle.ShortTitle.ToLower().Contains(searchText) ||
                    shortTitle.NationalShortTitle.ToLower().Contains(searchText);
                
                // Apply material type filter
                bool matchesMaterialType = selectedMaterialType == "All" || 
                    shortTitle.MaterialTypeDisplay == selectedMaterialType;
                
                // Apply classification filter
                bool matchesClassification = selectedClassification == "All" || 
                    shortTitle.Classification == selectedClassification;
                
                // A record is kept only when it passes the search, material type and
                // classification tests together.
                if (matchesSearch && matchesMaterialType && matchesClassification)
                {
                    // The same record instances are added, not copies, so state changed on an item
                    // in the filtered view is also seen through ShortTitles.
                    filteredShortTitles.Add(shortTitle);
                }
            }
            
            // Update the tree view with filtered data
            HierarchicalShortTitlesTree.ShortTitleItemsSource = filteredShortTitles;
        }
    }
}
