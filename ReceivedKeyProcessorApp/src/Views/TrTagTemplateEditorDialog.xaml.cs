/*
 * Shows the template editor view model in a themed window that sets a true dialog result when the
 * view model raises RequestClose, and unhooks that handler once the window starts closing.
 */
using System;
using System.Windows;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views
{
    public partial class TrTagTemplateEditorDialog : Window
    {
        private readonly TrTagTemplateEditorViewModel _viewModel;

        public TrTagTemplateEditorDialog(TrTagTemplateEditorViewModel viewModel)
        {
            InitializeComponent();
            Helpers.DialogTheming.Apply(this);
            _viewModel = viewModel;
            DataContext = viewModel;

            _viewModel.RequestClose += OnRequestClose;
            Closing += OnDialogClosing;
        }

        private void OnRequestClose(object? sender, EventArgs e)
        {
            DialogResult = true;
        }

        private void OnDialogClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unhooking keeps a longer-lived view model from holding or calling this closed
            // window.
            _viewModel.RequestClose -= OnRequestClose;
        }
    }
}
