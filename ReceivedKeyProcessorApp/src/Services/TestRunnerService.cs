/*
 * Runs smoke checks for the enhanced data grid, a titles control and the database page. Each check
 * is wrapped so that any exception shows an error message box and returns false instead of
 * propagating. RunAllTestsAndReturnSummary calls the three synchronous checks in a fixed order and
 * joins their outcomes into a text report. The asynchronous file-read check is separate and is not
 * part of that summary. MockSettingsService implements ISettingsService by holding the settings in
 * a single in-memory field.
 */
using System;
using System.Threading.Tasks;
using ReceivedKeyProcessorApp.Tests;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Models;
using Microsoft.EntityFrameworkCore;

namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Simple test runner for verifying EnhancedDataGrid implementation
/// </summary>
public class TestRunnerService
{
    /// <summary>
    /// Runs all EnhancedDataGrid integration tests and returns the result
    /// </summary>
    public static bool RunEnhancedDataGridTests()
    {
        try
        {
            var result = EnhancedDataGridIntegrationTest.RunAllTests();
            
            return result;
        }
        catch (Exception ex)
        {
            // The message box is modal, so a caller such as RunAllTestsAndReturnSummary waits here
            // until the user dismisses it before moving to the next check.
            System.Windows.MessageBox.Show(
                $"Error running EnhancedDataGrid tests: {ex.Message}", 
                "Test Error", 
                System.Windows.MessageBoxButton.OK, 
                System.Windows.MessageBoxImage.Error);
            return false;
        }
    }

    /// <summary>
    /// Quick test to verify EnhancedShortTitlesControl initialization
    /// </summary>
    public static bool TestEnhancedShortTitlesControl()
    {
        try
        {
            var control = new DataBaseControls.EnhancedShortTitlesControl();
            
            // A constructed object is never null, so the result depends only on whether the
            // constructor throws.
            return control != null;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(
                $"Error testing EnhancedShortTitlesControl: {ex.Message}", 
                "Test Error", 
                System.Windows.MessageBoxButton.OK, 
                System.Windows.MessageBoxImage.Error);
            return false;
        }
    }

    /// <summary>
    /// Quick test to verify DatabasePage initialization with correct constructor
    /// </summary>
    public static bool TestDatabasePage()
    {
        try
        {
            // Create dependencies for DatabaseViewModel
            var mockSettingsService = new MockSettingsService();
            // Null is passed as the only argument. Any exception raised while building the
            // service, view model or page is caught below and reported as a failure.
            var mockDatabaseService = new DatabaseManagementService(null); // Simplified for testing
            
            // Create ViewModel and Page with correct constructor
            var databaseViewModel = new ViewModels.DatabaseViewModel(mockSettingsService, mockDatabaseService);
            var databasePage = new Views.DatabasePage(databaseViewModel);
            
            return databasePage != null;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(
                $"Error testing DatabasePage: {ex.Message}", 
                "Test Error", 
                System.Windows.MessageBoxButton.OK, 
                System.Windows.MessageBoxImage.Error);
            return false;
        }
    }

    /// <summary>
    /// Runs all tests and returns a simple results summary
    /// </summary>
    public static string RunAllTestsAndReturnSummary()
    {
        var summary = "Enhanced DataGrid Implementation Test Results:\n\n";
        
        // Each check runs and shows its own error box before the next one starts, so with three
        // failures the user dismisses three boxes in order.
        var dataGridTests = RunEnhancedDataGridTests();
        summary += $"EnhancedDataGrid Tests: {(dataGridTests ? "PASSED" : "FAILED")}\n";
        
        var controlTest = TestEnhancedShortTitlesControl();
        summary += $"EnhancedShortTitlesControl Tests: {(controlTest ? "PASSED" : "FAILED")}\n";
        
        var pageTest = TestDatabasePage();
        summary += $"DatabasePage Tests: {(pageTest ? "PASSED" : "FAILED")}\n";
        
        // All three results are computed before they are combined, so short-circuiting skips no
        // check. For example, true, false, true gives "SOME TESTS FAILED".
        var allPassed = dataGridTests && controlTest && pageTest;
        summary += $"\nOverall Result: {(allPassed ? "ALL TESTS PASSED" : "SOME TESTS FAILED")}";
        
        return summary;
    }

    /// <summary>
    /// Run ExecuteFileRead feature generation tests
    /// </summary>
    public static async Task<bool> RunExecuteFileReadFeatureTests()
    {
        try
        {
            // Awaiting inside the try means an exception from the returned task is caught here as
            // well as a synchronous one.
            var result = await ExecuteFileReadFeatureTest.TestExecuteFileReadFeatures();
            
            return result;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(
                $"Error running ExecuteFileRead feature tests: {ex.Message}", 
                "Test Error", 
                System.Windows.MessageBoxButton.OK, 
                System.Windows.MessageBoxImage.Error);
            return false;
        }
    }
}

/// <summary>
/// Mock settings service for testing
/// </summary>
public class MockSettingsService : ISettingsService
{
    /// <summary>
    /// LoadSettings and Settings both return this same field. A caller that edits the returned
    /// object changes what later calls see, until SaveSettings or ResetToDefaults replaces it.
    /// </summary>
    private SettingsModel _settings = new SettingsModel();
    
    public ReceivedKeyProcessorApp.Models.SettingsModel LoadSettings()
    {
        return _settings;
    }
    
    public void SaveSettings(ReceivedKeyProcessorApp.Models.SettingsModel settings)
    {
        _settings = settings;
    }
    
    /// <summary>
    /// The body is empty, so applying a theme through this service changes nothing on screen.
    /// </summary>
    public void ApplyTheme(ReceivedKeyProcessorApp.Models.AppTheme theme, ReceivedKeyProcessorApp.Models.AccentColor accentColor)
    {
        // Mock implementation
    }
    
    public void ResetToDefaults()
    {
        _settings = new SettingsModel();
    }
    
    public SettingsModel Settings => _settings;
}
