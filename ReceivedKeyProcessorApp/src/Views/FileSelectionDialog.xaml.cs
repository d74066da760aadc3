/*
 * Window that binds to its view model, hands the view model a reference to itself, and passes the
 * view model's file assignment dictionary on to callers.
 */
using System.Collections.Generic;
using System.Windows;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

public partial class FileSelectionDialog : Window
{
    public FileSelectionDialog(FileSelectionDialogViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.SetDialog(this);
    }

    public Dictionary<string, string> GetFileAssignments() => ((FileSelectionDialogViewModel)DataContext).GetFileAssignments();
}
