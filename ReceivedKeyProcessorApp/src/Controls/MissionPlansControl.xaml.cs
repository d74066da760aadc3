/*
 * Shows every mission plan in a grid, read once from a new KeyContext when the control is
 * constructed.
 */
using ReceivedKeyProcessorApp.Models;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Controls;

public partial class MissionPlansControl : UserControl
{
    public MissionPlansControl()
    {
        InitializeComponent();
        LoadData();
    }

    private void LoadData()
    {
        using (var context = new KeyContext())
        {
            // This is a snapshot: later database changes appear only in a newly constructed
            // control, since LoadData runs only here.
            var missionPlans = context.MissionPlans.ToList();
            MissionPlansDataGrid.ItemsSource = missionPlans;
        }
    }
}
