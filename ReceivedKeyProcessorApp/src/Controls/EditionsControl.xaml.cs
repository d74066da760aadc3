/*
 * Shows every edition in a grid, read once from a new KeyContext when the control is constructed.
 */
using ReceivedKeyProcessorApp.Models;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Controls;

public partial class EditionsControl : UserControl
{
    public EditionsControl()
    {
        InitializeComponent();
        LoadData();
    }

    private void LoadData()
    {
        using (var context = new KeyContext())
        {
            // The list is built before the using block disposes the context, so the grid never
            // reads through it.
            var editions = context.Editions.ToList();
            EditionsDataGrid.ItemsSource = editions;
        }
    }
}
