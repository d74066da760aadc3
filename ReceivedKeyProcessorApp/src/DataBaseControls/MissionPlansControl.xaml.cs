/*
 * User control that reads all mission plans once, at construction, through a short-lived
 * KeyContext and binds them to a grid, with no related entities.
 */
using Microsoft.Data.Sqlite;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    public partial class MissionPlansControl : UserControl
    {
        public MissionPlansControl()
        {
            this.InitializeComponent();
            // A SqliteException during the read is swallowed, leaving the grid unbound.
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
                var missionPlans = _context.MissionPlans.ToList();
                MissionPlansDataGrid.ItemsSource = missionPlans;
            }
        }
    }
}
