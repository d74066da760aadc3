/*
 * User control that projects every segment into a SegmentDisplayModel row and binds the list to a
 * grid. The projection turns the segment type into text and the related key type record into its
 * name.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using ReceivedKeyProcessorApp.Models;
using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class SegmentsControl : UserControl
    {
        public SegmentsControl()
        {
            this.InitializeComponent();
            // A SqliteException is caught and ignored, so the grid just stays unbound.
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
            using (var _context = new KeyContext())
            {
                // The projection reads the key type name inside the query itself. A segment with
                // no linked key type record shows "Unknown".
                var segments = _context.Segments
                    .Include(s => s.KeyTypeNavigation) // Eagerly load KeyType
                    .Select(s => new SegmentDisplayModel
                    {
                        SegmentId = s.SegmentId,
                        EditionId = s.EditionId,
                        SegmentName = s.SegmentName,
                        SegmentType = s.SegmentType.ToString(),
                        KeyType = s.KeyType,
                        KeyTypeString = s.KeyTypeNavigation != null ? s.KeyTypeNavigation.Name : "Unknown"
                    })
                    .ToList();
                SegmentsDataGrid.ItemsSource = segments;
            }
        }
    }
}
