/*
 * Code-behind for the settings page: it sets the injected SettingsViewModel as DataContext, and
 * its reset-icon handlers run the theme and application reset commands.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

public partial class SettingsPage : Page
{
    public SettingsPage(SettingsViewModel viewModel)
    {
        // The bare throw passes any exception to the caller with its original stack trace.
        try
        {
            InitializeComponent();
            DataContext = viewModel;
        }
        catch (Exception)
        {
            throw;
        }
    }

    private void ThemeResetIcon_MouseDown(object? sender, MouseButtonEventArgs e)
    {
        if (DataContext is SettingsViewModel vm)
        {
            vm.ResetThemeSettingsCommand.Execute(null);
        }
    }

    private void ApplicationResetIcon_MouseDown(object? sender, MouseButtonEventArgs e)
    {
        if (DataContext is SettingsViewModel vm)
        {
            vm.ResetApplicationSettingsCommand.Execute(null);
        }
    }
}
