/*
 * Code-behind for the page that sends keys: the constructor makes the injected SendKeysViewModel
 * the DataContext and keeps the output list scrolled to its newest entry, while the load and
 * unload handlers start the viewmodel's post-load work and later stop it. The radio-button click
 * handlers set UseRS232 and UseDS102 as a pair, so at most one is true, and the reset-icon mouse
 * handlers forward to the viewmodel's reset commands. Every handler reaches the viewmodel through
 * a type check on DataContext, so it does nothing if DataContext holds another type.
 */
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ReceivedKeyProcessorApp.Views;

public partial class SendKeysPage : Page
{
    public SendKeysPage(SendKeysViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        // Whenever viewmodel appends to ListboxResults, keep the output list
        // pinned to the bottom.
        //
        // Dispatched at Background priority so the layout pass for the newly
        // added item completes first and ScrollIntoView works against its
        // final position.
        viewModel.ListboxResults.CollectionChanged += (_, _) =>
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Guards the empty list, for example after the collection is cleared, where
                // Items[Count - 1] would be Items[-1].
                if (OutputList.Items.Count > 0)
                {
                    OutputList.ScrollIntoView(OutputList.Items[OutputList.Items.Count - 1]);
                }
            }), DispatcherPriority.Background);
        };
    }

    /// <summary>
    /// This is a hard cast, so it throws InvalidCastException if DataContext holds something other
    /// than a SendKeysViewModel, unlike the handlers' pattern checks.
    /// </summary>
    public SendKeysViewModel ViewModel => (SendKeysViewModel)DataContext;

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Wait until the view is fully composed before the viewmodel runs its
        // post-load work.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (DataContext is SendKeysViewModel vm)
            {
                vm.AfterViewLoaded();
            }
        }), DispatcherPriority.Loaded);
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        // Stop the viewmodel's background work and persist its settings when
        // leaving this page.
        if (DataContext is SendKeysViewModel vm)
        {
            // Background work is stopped first and settings are saved after it.
            vm.Cleanup();
            vm.SaveAllSettings();
        }
    }

    /// <summary>
    /// DS101 is the state where both flags are false, because there is no separate DS101 flag.
    /// </summary>
    private void OnDS101RadioButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SendKeysViewModel vm)
        {
            vm.UseRS232 = false;
            vm.UseDS102 = false;
        }
    }

    private void OnRS232RadioButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SendKeysViewModel vm)
        {
            vm.UseRS232 = true;
            vm.UseDS102 = false;
        }
    }

    private void OnDS102RadioButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SendKeysViewModel vm)
        {
            vm.UseRS232 = false;
            vm.UseDS102 = true;
        }
    }

    private void ResetCommunicationParameters_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is SendKeysViewModel vm)
        {
            vm.ResetCommunicationParametersCommand.Execute(null);
        }
    }

    private void ResetFduParameters_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is SendKeysViewModel vm)
        {
            vm.ResetFduParametersCommand.Execute(null);
        }
    }

    private void ResetTimeOperations_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is SendKeysViewModel vm)
        {
            vm.ResetTimeOperationsCommand.Execute(null);
        }
    }

    private void ResetMissionDataParameters_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is SendKeysViewModel vm)
        {
            vm.ResetMissionDataParametersCommand.Execute(null);
        }
    }
}
