/*
 * Shows every segment in a grid, read once from a new KeyContext when the control is constructed.
 */
using ReceivedKeyProcessorApp.Models;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Controls;

public partial class SegmentsControl : UserControl
{
    public SegmentsControl()
    {
        InitializeComponent();
        LoadData();
    }

    private void LoadData()
    {
        using (var context = new KeyContext())
        {
            // The segments are copied into a list before the context is disposed, so the grid
            // binds to loaded data.
            var segments = context.Segments.ToList();
            SegmentsDataGrid.ItemsSource = segments;
        }
    }
}
