/*
 * Reads every edition from the database and turns each into an EditionDisplayModel whose
 * classification and key-use names come from the related rows. It binds that list to
 * EditionsDataGrid. The load runs once, from the constructor. A SqliteException there is
 * swallowed, so the control still opens with the grid left unbound.
 */
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Enumerable = System.Linq.Enumerable;
using Queryable = System.Linq.Queryable;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class EditionsControl : UserControl
    {
        public EditionsControl()
        {
            InitializeComponent();
            try
            {
                LoadData();
            }
            catch (Microsoft.Data.Sqlite.SqliteException)
            {
                // Table might not exist yet, skip
            }
        }

        private void LoadData()
        {
            // The context is disposed when LoadData returns, so ToList must run the query and
            // materialize the rows before that happens.
            using var context = new KeyContext();
            
            // A missing related row yields "Unknown" for its name string, while the raw
            // Classification and KeyUse codes are still copied as they are.
            var editionsWithDetails = context.Editions
                .Include(e => e.ClassificationNavigation)
                .Include(e => e.KeyUseNavigation)
                .Select(e => new EditionDisplayModel
                {
                    EditionId = e.EditionId,
                    EditionName = e.EditionName,
                    Classification = e.Classification,
                    ClassificationString = e.ClassificationNavigation != null ? e.ClassificationNavigation.Name : "Unknown",
                    ALC = e.ALC,
                    NATOOwnership = e.NATOOwnership,
                    KeyUse = e.KeyUse,
                    KeyUseString = e.KeyUseNavigation != null ? e.KeyUseNavigation.Name : "Unknown",
                    EffectiveDate = e.EffectiveDate,
                    SupersessionDate = e.SupersessionDate
                })
                .ToList();
            
            EditionsDataGrid.ItemsSource = editionsWithDetails;
        }
    }
}
