/*
 * Code-behind for a WPF page that takes its view model in the constructor and forwards mouse
 * events to that view model's commands. The help button instead opens a modal help dialog owned by
 * the page's window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using ReceivedKeyProcessorApp.Dialogs;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

public partial class FDUViewerPage : Page
{
    public FDUViewerPage(FDUViewerViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void Border_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Only a Border whose Tag holds an AlignedFDUPair starts a selection, and that pair is
        // passed as the command parameter.
        if (sender is Border border && border.Tag is AlignedFDUPair pair)
        {
            if (DataContext is FDUViewerViewModel vm)
            {
                vm.SelectAlignedPairCommand.Execute(pair);
            }
        }
    }

    private void ResetFDUSelection_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is FDUViewerViewModel vm)
        {
            vm.ClearPinnedFDUsCommand.Execute(null);
        }
    }

    private void ResetFileSelection_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is FDUViewerViewModel vm)
        {
            // Unlike the other handlers, this one uses a null-conditional call, so the click does
            // nothing when ResetFileSelectionCommand is null.
            vm.ResetFileSelectionCommand?.Execute(null);
        }
    }

    private void FduDetailsHelp_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new FduDetailsHelpDialog
        {
            Owner = Window.GetWindow(this)
        };
        dialog.ShowDialog();
    }
}
