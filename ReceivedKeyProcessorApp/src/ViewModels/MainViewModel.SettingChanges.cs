using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NullFX.CRC;
using log4net;
using ReceivedKeyProcessorApp;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Services;
using Newtonsoft.Json;
using CommunityToolkit.Mvvm.Messaging;
using ReceivedKeyProcessorApp.Application;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// Root view-model for the main application window.
/// Owns all protocol selectors, transport settings, and session-level business logic.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// The carrier object receives the same collection instance, so items added through either
    /// reference are visible to both.
    /// </summary>
    partial void OnListboxResultsChanged(ObservableCollection<string> oldValue, ObservableCollection<string> newValue)
        => Global.CarrierObject.ListboxResults = newValue;

    partial void OnSelectedProtocolChanged(IProtocol? oldValue, IProtocol? newValue)
    {
        // A null selection keeps the last protocol in the carrier object, unlike SelectedTask
        // which copies null through.
        if (newValue is not null)
            Global.CarrierObject.SelectedProtocol = newValue;

        // Save the selected protocol to settings for next startup
        try
        {
            // Settings are only written when both a protocol name and a settings service exist; a
            // null protocol leaves the stored default unchanged. While _isInitializing is set the
            // selection (or its DS-101 fallback) comes from the settings and is not written back.
            if (newValue?.Name is not null && _settingsService is not null && !_isInitializing)
            {
                var settings = _settingsService.LoadSettings();
                // A null settings object from LoadSettings skips saving rather than creating new
                // settings.
                if (settings is not null)
                {
                    settings.DefaultProtocol = newValue.Name;
                    _settingsService.SaveSettings(settings);
                }
            }
        }
        catch
        {
            // Protocol saving is not critical; silently ignore any errors
        }

        // Runs even when saving failed or the new protocol is null, so the control states always
        // follow the current selection.
        DisplayControls();
    }

    partial void OnSelectedTaskChanged(ITaskItem? oldValue, ITaskItem? newValue)
    {
        // Copied unconditionally, so clearing the task also clears it on the carrier object before
        // EnableExecute re-evaluates.
        Global.CarrierObject.SelectedTask = newValue;
        EnableExecute();
    }

    partial void OnSelectedTaskIdChanged(TasksEnum oldValue, TasksEnum newValue)
        => Global.CarrierObject.SelectedTaskId = newValue;

    partial void OnSelectedBaudRateChanged(ReceivedKeyProcessorApp.Core.Contracts.IBaudRate? oldValue, ReceivedKeyProcessorApp.Core.Contracts.IBaudRate? newValue)
    {
        // A null baud rate leaves the previous carrier value in place.
        if (newValue is not null)
            Global.CarrierObject.SelectedBaudRate = newValue;
    }

    partial void OnFilePath8727Changed(string? oldValue, string? newValue)
        => Global.CarrierObject.FilePath8727 = newValue;

    partial void OnFilePath8727ShortChanged(string? oldValue, string? newValue)
    {
        Global.CarrierObject.FilePath8727Short = newValue;
        EnableExecute();
        // The file-read command's availability depends on the short path and the SGMP folder flag,
        // so both change handlers must re-query it.
        ExecuteFileReadCommand.NotifyCanExecuteChanged();
    }

    partial void OnImportSgmpFolderChanged(bool oldValue, bool newValue)
        => ExecuteFileReadCommand.NotifyCanExecuteChanged();

    partial void OnFileDirectoryChanged(string? oldValue, string? newValue)
        => Global.CarrierObject.FileDirectory = newValue;

    partial void OnFileOutputChanged(string? oldValue, string? newValue)
    {
        Global.CarrierObject.FileOutput = newValue;
        EnableExecute();
        // Runs after the value is mirrored and EnableExecute has run, so validation sees the new
        // output path.
        ValidateFileOutput();
        // The file-read command needs an existing output folder, so it is re-queried too.
        ExecuteFileReadCommand.NotifyCanExecuteChanged();
    }

    partial void OnCtsDirectoryChanged(string? oldValue, string? newValue)
        => Global.CarrierObject.CtsDirectory = newValue;

    partial void OnOutput723Changed(bool oldValue, bool newValue)
    {
        // While _isInitializing is set, loaded values only update the bound property; the carrier
        // object and settings are left untouched so startup does not write settings back.
        if (_isInitializing) return;
        Global.CarrierObject.Output723 = newValue;
        SaveStorageParameterToSettings("Output723", newValue);
        EnableExecute();
    }

    partial void OnOutputSpirentChanged(bool oldValue, bool newValue)
    {
        if (_isInitializing) return;
        Global.CarrierObject.OutputSpirent = newValue;
        SaveStorageParameterToSettings("OutputSpirent", newValue);
        EnableExecute();
    }

    partial void OnOutputKeyFDUChanged(bool oldValue, bool newValue)
    {
        if (_isInitializing) return;
        Global.CarrierObject.OutputKeyFDU = newValue;
        SaveStorageParameterToSettings("OutputKeyFDU", newValue);
        EnableExecute();
    }

    partial void OnOutputKeyWithTagChanged(bool oldValue, bool newValue)
    {
        if (_isInitializing) return;
        Global.CarrierObject.OutputKeyWithTag = newValue;
        SaveStorageParameterToSettings("OutputKeyWithTag", newValue);
        EnableExecute();
    }

    partial void OnOutputTier3XMLChanged(bool oldValue, bool newValue)
    {
        if (_isInitializing) return;
        Global.CarrierObject.OutputTier3XML = newValue;
        SaveStorageParameterToSettings("OutputTier3XML", newValue);
        EnableExecute();
    }

    partial void OnOutputToDatabaseChanged(bool oldValue, bool newValue)
    {
        if (_isInitializing) return;
        Global.CarrierObject.OutputToDatabase = newValue;
        SaveStorageParameterToSettings("OutputToDatabase", newValue);
        EnableExecute();
    }

    partial void OnOutputNoTagChanged(bool oldValue, bool newValue)
    {
        if (_isInitializing) return;
        Global.CarrierObject.OutputNoTag = newValue;
        SaveStorageParameterToSettings("OutputNoTag", newValue);
        EnableExecute();
    }

    /// <summary>
    /// Invalid input is never stored: the handler rewrites the property to its default and lets the
    /// recursive call do the mirroring and saving.
    /// </summary>
    partial void OnSecondaryAddressChanged(string? oldValue, string? newValue)
    {
        // Guard against being called during initialization
        if (_isInitializing) return;

        // Validate it's a non-negative integer (0-255)
        if (string.IsNullOrWhiteSpace(newValue))
        {
            // Assigning the property re-enters this handler with "255", which passes validation
            // and is then mirrored and saved, so the reset value is what gets persisted. Without
            // the return the invalid text would also be stored.
            SecondaryAddress = "255"; // Reset to default
            return;
        }

        // Accepts 0 to 255 inclusive; "256", "-1", "12a" or a value beyond int range all fail
        // TryParse or the range test and fall back to 255.
        if (!int.TryParse(newValue, out int value) || value < 0 || value > 255)
        {
            SecondaryAddress = "255"; // Reset to default on invalid input
            return;
        }

        Global.CarrierObject.SecondaryAddress = newValue;
        SaveCommunicationParameterToSettings("SecondaryAddress", newValue);
    }

    partial void OnTimer1Changed(string? oldValue, string? newValue)
    {
        // Guard against being called during initialization
        if (_isInitializing) return;

        // Validate it's a non-negative integer
        if (string.IsNullOrWhiteSpace(newValue))
        {
            // The reset re-enters OnTimer1Changed with "1000", which is valid, so the default
            // reaches Global.CarrierObject and settings on that second pass.
            Timer1 = "1000"; // Reset to default
            return;
        }

        // Only a lower bound is enforced: "0" and any value up to int.MaxValue are kept, while
        // text too large for int fails TryParse and resets to 1000.
        if (!int.TryParse(newValue, out int value) || value < 0)
        {
            Timer1 = "1000"; // Reset to default on invalid input
            return;
        }

        Global.CarrierObject.Timer1 = newValue;
        SaveCommunicationParameterToSettings("Timer1", newValue);
    }

    partial void OnTimer2Changed(string? oldValue, string? newValue)
    {
        // Guard against being called during initialization
        if (_isInitializing) return;

        // Validate it's a non-negative integer
        if (string.IsNullOrWhiteSpace(newValue))
        {
            Timer2 = "1000"; // Reset to default
            return;
        }

        if (!int.TryParse(newValue, out int value) || value < 0)
        {
            Timer2 = "1000"; // Reset to default on invalid input
            return;
        }

        Global.CarrierObject.Timer2 = newValue;
        SaveCommunicationParameterToSettings("Timer2", newValue);
    }

    partial void OnConnectionRetriesChanged(string? oldValue, string? newValue)
    {
        // Guard against being called during initialization
        if (_isInitializing) return;

        // Validate it's a non-negative integer
        if (string.IsNullOrWhiteSpace(newValue))
        {
            // Re-entry with "20" stores and saves the default; a retry count of 0 is accepted by
            // the check below.
            ConnectionRetries = "20"; // Reset to default
            return;
        }

        if (!int.TryParse(newValue, out int value) || value < 0)
        {
            ConnectionRetries = "20"; // Reset to default on invalid input
            return;
        }

        Global.CarrierObject.ConnectionRetries = newValue;
        SaveCommunicationParameterToSettings("ConnectionRetries", newValue);
    }

    partial void OnReceiveSessionTimeoutSecondsChanged(string? oldValue, string? newValue)
    {
        // Guard against being called during initialization
        if (_isInitializing) return;

        // Validate it's a non-negative integer
        if (string.IsNullOrWhiteSpace(newValue))
        {
            // Re-entry with "60" stores and saves the default; 0 seconds passes the check below
            // and is kept.
            ReceiveSessionTimeoutSeconds = "60"; // Reset to default
            return;
        }

        if (!int.TryParse(newValue, out int value) || value < 0)
        {
            ReceiveSessionTimeoutSeconds = "60"; // Reset to default on invalid input
            return;
        }

        Global.CarrierObject.ReceiveSessionTimeoutSeconds = newValue;
        SaveCommunicationParameterToSettings("ReceiveSessionTimeoutSeconds", newValue);
    }
}
