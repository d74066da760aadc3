/*
 * Dialog that saves generated key fill bytes to a file or sends them to an ECU, streaming progress
 * lines into the view model's debug output. The optional short title, edition and segment are set
 * on the view model before the Loaded handler runs InitializeAsync. A cancellation token source
 * exists only while a send is running, and the Cancel button either cancels that send or closes
 * the dialog.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Windows;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.Views;

public partial class FillKeyToEcuDialog : Window
{
    private readonly FillKeyToEcuViewModel _viewModel;
    /// <summary>
    /// This is non-null only while SendToSklAsync is in flight, and Cancel_Click checks it to
    /// choose between cancelling and closing.
    /// </summary>
    private CancellationTokenSource? _sendCancellationTokenSource = null;

    public FillKeyToEcuDialog(FillKeyToEcuViewModel viewModel, ShortTitle? shortTitle = null, Edition? edition = null, Segment? segment = null)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = _viewModel;

        // Set initial values before initialization
        _viewModel.SelectedShortTitle = shortTitle;
        _viewModel.SelectedEdition = edition;
        _viewModel.SelectedSegment = segment;

        // Initialize the view model to load data
        Loaded += async (s, e) =>
        {
            await _viewModel.InitializeAsync();
        };
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // If a send operation is in progress, cancel it
        if (_sendCancellationTokenSource != null)
        {
            _sendCancellationTokenSource.Cancel();
            _viewModel.AddDebugOutput("Canceling send operation...");
        }
        else
        {
            // Otherwise, close the dialog
            DialogResult = false;
            Close();
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // A null array and an empty array both count as no output, so no file dialog is shown.
        if (_viewModel.GeneratedBytes == null || _viewModel.GeneratedBytes.Length == 0)
        {
            MessageBox.Show("No output to save. Please generate output first.", "No Output", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var dialog = new SaveFileDialog
        {
            Filter = "Binary Files (*.bin)|*.bin|All Files (*.*)|*.*",
            DefaultExt = "bin",
            Title = "Save Key Fill Output"
        };

        if (dialog.ShowDialog() == true)
        {
            try
            {
                File.WriteAllBytes(dialog.FileName, _viewModel.GeneratedBytes);
                MessageBox.Show($"Output saved successfully to {dialog.FileName}", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                // The dialog closes with a true result only after a successful write; if the write
                // fails, it stays open so the user can retry.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving file: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private async void SendToSkl_Click(object sender, RoutedEventArgs e)
    {
        _sendCancellationTokenSource = new CancellationTokenSource();

        try
        {
            _viewModel.AddDebugOutput("Starting Send to ECU operation...");

            // The Progress<string> is created on the UI thread, so each reported line is posted
            // back there before it is appended to the debug output.
            var progress = new Progress<string>(line =>
            {
                _viewModel.AddDebugOutput(line);
            });

            var result = await _viewModel.SendToSklAsync(progress, _sendCancellationTokenSource.Token);

            if (result.Success)
            {
                MessageBox.Show("Key fill sent to ECU successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show($"Send to ECU failed: {result.Error}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        catch (Exception ex)
        {
            _viewModel.AddDebugOutput($"Error: {ex.Message}");
            MessageBox.Show($"Error sending to ECU: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // Resetting the field to null makes the Cancel button close the dialog again.
            _sendCancellationTokenSource?.Dispose();
            _sendCancellationTokenSource = null;
        }
    }

    private void ClearDebugOutput_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.DebugOutput.Clear();
    }

    public byte[]? GetGeneratedOutput() => _viewModel.GeneratedBytes;
}
