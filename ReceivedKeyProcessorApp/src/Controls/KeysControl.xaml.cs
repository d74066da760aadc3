/*
 * Shows every key in a grid, read once from a new KeyContext when the control is constructed.
 */
using ReceivedKeyProcessorApp.Models;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Controls;

public partial class KeysControl : UserControl
{
    public KeysControl()
    {
        // InitializeComponent must run first because it creates KeysDataGrid, which LoadData
        // assigns.
        InitializeComponent();
        LoadData();
    }

    private void LoadData()
    {
        using (var context = new KeyContext())
        {
            var keys = context.Keys.ToList();
            KeysDataGrid.ItemsSource = keys;
        }
    }
}
