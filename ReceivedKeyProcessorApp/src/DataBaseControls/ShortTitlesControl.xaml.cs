/*
 * User control that loads all short titles with their material type once, at construction, and
 * shows them in a grid.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class ShortTitlesControl : UserControl
    {
        public ShortTitlesControl()
        {
            this.InitializeComponent();
            // A SqliteException is swallowed, and the grid then has no items source.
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
            // Only the material type is included here. Other related records of a short title are
            // not loaded by this query.
            using (var _context = new KeyContext())
            {
                // Eagerly load the material type
                var shortTitles = _context.ShortTitles
                    .Include(st => st.MaterialTypeNavigation)
                    .ToList();
                ShortTitlesDataGrid.ItemsSource = shortTitles;
            }
        }
    }
}
