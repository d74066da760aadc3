/*
 * Shows every short title in a grid, read once from a new KeyContext when the control is
 * constructed.
 */
using ReceivedKeyProcessorApp.Models;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Controls;

public partial class ShortTitlesControl : UserControl
{
    public ShortTitlesControl()
    {
        InitializeComponent();
        LoadData();
    }

    private void LoadData()
    {
        using (var context = new KeyContext())
        {
            // The context lives only for this read; ToList runs the query before the using block
            // disposes it.
            var shortTitles = context.ShortTitles.ToList();
            ShortTitlesDataGrid.ItemsSource = shortTitles;
        }
    }
}
