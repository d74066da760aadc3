/*
 * Code-behind for a WPF page that binds to its view model and keeps the output list scrolled to
 * its newest entry. Once the page has loaded, it starts the view model's initialization. It also
 * opens modal dialogs to create an instance or save a named configuration, and hands each
 * confirmed result back to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.Helpers;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

public partial class EcuManagerPage : Page
{
    private readonly EcuManagerViewModel _viewModel;

    public EcuManagerPage(EcuManagerViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        _viewModel = viewModel;

        // The scroll is queued at Background priority so the list has laid out the new item before
        // ScrollIntoView runs; the count check skips scrolling when the change left the list
        // empty, such as after a clear.
        _viewModel.ListboxResults.CollectionChanged += (_, _) =>
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (OutputList.Items.Count > 0)
                    OutputList.ScrollIntoView(OutputList.Items[^1]);
            }, System.Windows.Threading.DispatcherPriority.Background);
        };
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Initialization is deferred to Loaded priority, so the page is rendered before the view
        // model starts its work.
        Dispatcher.BeginInvoke(new Action(async () => await _viewModel.InitializeAsync()),
            System.Windows.Threading.DispatcherPriority.Loaded);
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    private void AddInstance_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new EcuInstanceDialog(_viewModel.AvailableEquipmentTypes, _viewModel.SelectedEquipmentType, _viewModel.ValidateNewInstanceName)
        {
            Owner = Window.GetWindow(this),
        };

        // ShowDialog returns a nullable bool, so a dialog closed without confirming (false or
        // null) creates nothing.
        if (dialog.ShowDialog() == true)
            _viewModel.CreateInstanceAsync(dialog.InstanceName, dialog.EquipmentType);
    }

    private void AddConfiguration_Click(object sender, RoutedEventArgs e)
    {
        // Without a selected instance there is no name or equipment type to give the dialog, so
        // the click does nothing.
        if (_viewModel.SelectedInstance is null)
            return;

        var dialog = new EcuConfigurationDialog(_viewModel.SelectedInstance.Name, _viewModel.SelectedInstance.EquipmentType)
        {
            Owner = Window.GetWindow(this),
        };

        if (dialog.ShowDialog() == true)
            _viewModel.SaveNamedConfigurationAsync(dialog.ConfigurationName);
    }
}
