using System.Linq;
using System.Windows.Controls;
using Microsoft.Data.Sqlite;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Domain.Models;

namespace ReceivedKeyProcessorApp
{
    public partial class Tier3PayloadControl : UserControl
    {
        public Tier3PayloadControl()
        {
            InitializeComponent();
            try
            {
                // Loading runs in the constructor, so the grid is filled once when the control is
                // created; a missing table leaves it empty instead of failing construction.
                LoadData();
            }
            catch (SqliteException)
            {
                // Table may not exist yet
            }
        }

        private void LoadData()
        {
            using var db = new KeyContext();
            // ToList runs the query while the context is still open.
            var data = db.Tier3Payloads.ToList();
            this.Tier3PayloadsDataGrid.ItemsSource = data;
        }
    }
}
