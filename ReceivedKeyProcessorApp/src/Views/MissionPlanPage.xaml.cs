using ReceivedKeyProcessorApp.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ReceivedKeyProcessorApp.Views;

/// <summary>
/// The mission plan page: mission groups of keys planned, checked, saved, exported as fill files
/// and sent to the radio. Each group's Continue button tells the send that the MKEK is loaded.
/// </summary>
public partial class MissionPlanPage : Page
{
    public MissionPlanPage(MissionPlanViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (DataContext is MissionPlanViewModel vm)
            {
                vm.AfterViewLoaded();
            }
        }), DispatcherPriority.Loaded);
    }
}
