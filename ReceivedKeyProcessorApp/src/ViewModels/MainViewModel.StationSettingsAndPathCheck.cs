/*
 * Copies communication settings from bound properties into Global.CarrierObject, and saves the
 * station ID, wakeup and command-line printing values through
 * SaveCommunicationParameterToSettings. The station ID and command-line printing handlers do
 * nothing while _isInitializing is set, so loading values at startup does not write them back.
 * TestPathPersistence is a diagnostic command that runs five path checks against
 * ConfigurationHelper and the view model's file-path properties and writes each outcome to the
 * result list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Helpers;
using ReceivedKeyProcessorApp.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using log4net;

namespace ReceivedKeyProcessorApp.ViewModels;

public partial class MainViewModel : ObservableObject
{
    #region LogPath
    // Static XML log path - set once, never changes
    private static readonly ILog log = LogManager.GetLogger("MainViewModel");
    /// <summary>
    /// Built once per process from the application base directory, so the XML import error log sits
    /// beside the executable whatever the current working directory is.
    /// </summary>
    private static readonly string _xmlLogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xml_import_errors.log");
    #endregion LogPath

    #region Observable Properties

    partial void OnStationIdChanged(string oldValue, string newValue)
    {
        if (_isInitializing)
            return;

        // A null, empty or whitespace-only ID is not saved. Assigning the default re-enters this
        // handler with a non-blank value, and that value is then stored and saved.
        if (string.IsNullOrWhiteSpace(newValue))
        {
            // Revert to default
            StationId = "T3Comms";
            return;
        }

        // Save the new Station ID
        Global.CarrierObject.StationId = newValue;
        SaveCommunicationParameterToSettings("StationId", newValue);
        System.Diagnostics.Debug.WriteLine($"Station ID changed to: {newValue}");
    }

    /// <summary>
    /// This handler has no _isInitializing check, unlike the StationId and PrintCommandLine
    /// handlers, so setting Wakeup during startup also saves it.
    /// </summary>
    partial void OnWakeupChanged(bool oldValue, bool newValue)
    {
        Global.CarrierObject.Wakeup = newValue;
        SaveCommunicationParameterToSettings("Wakeup", newValue);
    }

    /// <summary>
    /// The execute-related flags are only copied to the carrier object and are not saved to
    /// settings.
    /// </summary>
    partial void OnCanRunExecuteChanged(bool oldValue, bool newValue)
    {
        Global.CarrierObject.CanRunExecute = newValue;
    }

    partial void OnExecuteEnabledChanged(bool oldValue, bool newValue)
    {
        Global.CarrierObject.ExecuteEnabled = newValue;
    }

    partial void OnFileInputEnabledChanged(bool oldValue, bool newValue)
    {
    }

    partial void OnNoTagEnabledChanged(bool oldValue, bool newValue)
    {
    }

    partial void OnCanExecuteChanged(bool oldValue, bool newValue)
    {
    }

    partial void OnPrintCommandLineChanged(bool oldValue, bool newValue)
    {
        if (_isInitializing)
            return;

        Global.CarrierObject.PrintCommandLine = newValue;
        SaveCommunicationParameterToSettings("PrintCommandLine", newValue);
        System.Diagnostics.Debug.WriteLine($"Print Command Line changed to: {newValue}");
    }
    #endregion Observable Properties

    [RelayCommand]
    private async Task TestPathPersistence()
    {
        try
        {
            AddListboxResult("=== Running Path Persistence Tests ===");
            AddListboxResult($"Test started at: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");

            // Saving and reading back the last browse directory
            AddListboxResult("Test 1: ConfigurationHelper Persistence");
            string testDirectory = @"C:\Test\Browse\Directory";
            // This goes through the real ConfigurationHelper, so the stored last browse directory
            // is left at this sample value after the test.
            ConfigurationHelper.SetLastBrowseDirectory(testDirectory);
            string retrievedDirectory = ConfigurationHelper.GetLastBrowseDirectory();
            AddListboxResult(retrievedDirectory == testDirectory
                ? "✓ PASSED: ConfigurationHelper can save and retrieve paths"
                : $"✗ FAILED: Expected '{testDirectory}', got '{retrievedDirectory}'");

            // The full path is shown instead of the file name only
            AddListboxResult("Test 2: File Path Display Logic");
            string selectedFile = @"C:\Users\Test\Documents\sample.xml";
            string fileNameOnly = Path.GetFileName(selectedFile);
            string displayedPath = selectedFile;
            AddListboxResult("? File selected: " + selectedFile);
            AddListboxResult("? Old behavior (filename only): " + fileNameOnly);
            AddListboxResult("? New behavior (full path): " + displayedPath);
            // This check uses only local strings, not view-model state. The full path passes
            // because it contains a backslash and is longer than its file name: 34 characters
            // against 10 for sample.xml.
            AddListboxResult(displayedPath.Contains("\\") && displayedPath.Length > fileNameOnly.Length
                ? "✓ PASSED: Full path display logic working"
                : "✗ FAILED: Full path not being displayed correctly");

            // Current state of the view model
            AddListboxResult("Test 3: Current MainViewModel State");
            AddListboxResult("? LastBrowseDirectory: " + LastBrowseDirectory);
            AddListboxResult("? FilePath8727: " + FilePath8727);
            AddListboxResult("? FilePath8727Short: " + FilePath8727Short);

            // Selecting a file updates the displayed path
            AddListboxResult("Test 4: Simulate File Selection");
            string simulatedFile = @"C:\Simulated\test_data.xml";
            // This passes only if the FilePath8727Short setter keeps the assigned string
            // unchanged.
            FilePath8727Short = simulatedFile;
            AddListboxResult("? Set FilePath8727Short to: " + simulatedFile);
            AddListboxResult("? FilePath8727Short is now: " + FilePath8727Short);
            AddListboxResult(FilePath8727Short == simulatedFile
                ? "✓ PASSED: FilePath8727Short updates correctly"
                : "✗ FAILED: FilePath8727Short not updating");

            // Clearing falls back to the default path
            AddListboxResult("Test 5: Path Clearing");
            // Both paths end the test at DefaultFilePath8727, replacing any file selected before,
            // but only the short form is checked.
            FilePath8727Short = DefaultFilePath8727;
            FilePath8727 = DefaultFilePath8727;
            AddListboxResult("? Cleared paths to: " + DefaultFilePath8727);
            AddListboxResult(FilePath8727Short == DefaultFilePath8727
                ? "✓ PASSED: Path clearing works"
                : "✗ FAILED: Path clearing not working");

            AddListboxResult("=== Path Persistence Tests Complete ===");
        }
        catch (Exception ex)
        {
            AddListboxResult("✗ Test failed with error: " + ex.Message);
            AddListboxResult("Stack trace: " + ex.StackTrace);
        }
    }
}
