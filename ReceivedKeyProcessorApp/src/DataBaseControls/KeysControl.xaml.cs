/*
 * User control that shows every short title in a grid. Each title comes with its material type and
 * with its edition's classification, key use and ownership. Each segment of that edition comes
 * with its key type and key status. All of it is fetched in one eager query, which the constructor
 * runs once.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class KeysControl : UserControl
    {
        public KeysControl()
        {
            this.InitializeComponent();
            // A SqliteException while loading is caught and discarded, so the control still
            // appears but its grid gets no rows from this load.
            try
            {
                LoadData();
            }
            catch (SqliteException)
            {
            }
        }

        private void LoadData()
        {
            // The context is disposed as soon as the list is built, so every related record the
            // grid displays has to be included in this query.
            using (var _context = new KeyContext())
            {
                // Eagerly load the related entities
                var keys = _context.ShortTitles
                    .Include(st => st.MaterialTypeNavigation)
                    .Include(st => st.Edition)
                    .ThenInclude(e => e.ClassificationNavigation)
                    .Include(st => st.Edition)
                    .ThenInclude(e => e.KeyUseNavigation)
                    .Include(st => st.Edition)
                    .ThenInclude(e => e.OwnershipNavigation)
                    .Include(st => st.Edition)
                    .ThenInclude(e => e.Segment)
                    .ThenInclude(s => s.KeyTypeNavigation)
                    .Include(st => st.Edition)
                    .ThenInclude(e => e.Segment)
                    .ThenInclude(s => s.KeyStatusNavigation)
                    .ToList();
                KeysDataGrid.ItemsSource = keys;
            }
        }
    }
}
