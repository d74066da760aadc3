using ReceivedKeyProcessorApp.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ReceivedKeyProcessorApp.Views;

/// <summary>
/// The first page: receive keys, read 8727 files, key XML and SGMP folders into the database.
/// </summary>
public partial class MainPage : Page
{
    public MainPage(MainViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        // Keep the output list pinned to the bottom, after the layout pass for the new line.
        viewModel.ListboxResults.CollectionChanged += (_, _) =>
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (OutputList.Items.Count > 0)
                {
                    OutputList.ScrollIntoView(OutputList.Items[OutputList.Items.Count - 1]);
                }
            }), DispatcherPriority.Background);
        };
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // The view model reloads the settings once the view is fully composed.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (DataContext is MainViewModel vm)
            {
                vm.AfterViewLoaded();
            }
        }), DispatcherPriority.Loaded);
    }
}
