/*
 * Runs four checks on MainViewModel's file-read behaviour and reports each on the console. Each
 * check builds its own service container from the fixed-data mocks at the bottom, constructs a
 * fresh view model and returns a bool. TestExecuteFileReadFeatures runs the checks in order and
 * stops at the first false, so a failure hides the results of later checks. Every check catches
 * its own exceptions and returns false, so a setup or constructor error shows up as a failed check
 * with its message. The mocks supply two-entry lists, a settings object held in a field, and a
 * hardware lock that grants every request.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ReceivedKeyProcessorApp.ViewModels;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Tests
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing carries over from one check to the next
    /// except what the view model itself keeps.
    /// </summary>
    public class ExecuteFileReadFeatureTest
    {
        /// <summary>
        /// Calls checks 1 to 4 in sequence and returns true only when all four return true. The
        /// first three contain no await, so their tasks are already complete when returned, and
        /// only check 4 can actually suspend here.
        /// </summary>
        public static async Task<bool> TestExecuteFileReadFeatures()
        {
            Console.WriteLine("=== Testing ExecuteFileRead Feature Changes ===");
            
            // Each check already turns its own exceptions into false, so this handler mostly
            // catches errors thrown outside them, such as from the console writes.
            try
            {
                // Test 1: Test OutputToDatabase default value
                Console.WriteLine("1. Testing OutputToDatabase default value...");
                if (!await TestOutputToDatabaseDefault())
                {
                    Console.WriteLine("   ✗ OutputToDatabase default test failed");
                    // Returning here skips every later check, so one failure is reported without
                    // any output for the rest.
                    return false;
                }
                Console.WriteLine("   ✓ OutputToDatabase defaults to true");

                // Test 2: Test CanExecuteFileRead with no file selected
                Console.WriteLine("2. Testing CanExecuteFileRead with no file selected...");
                if (!await TestCanExecuteFileReadNoFile())
                {
                    Console.WriteLine("   ✗ CanExecuteFileRead with no file test failed");
                    return false;
                }
                Console.WriteLine("   ✓ CanExecuteFileRead returns false when no file selected");

                // Test 3: Test CanExecuteFileRead with file selected
                Console.WriteLine("3. Testing CanExecuteFileRead with valid file...");
                if (!await TestCanExecuteFileReadValidFile())
                {
                    Console.WriteLine("   ✗ CanExecuteFileRead with valid file test failed");
                    return false;
                }
                Console.WriteLine("   ✓ CanExecuteFileRead returns true when valid file selected");

                // Test 4: Test ExecuteFileRead error handling
                Console.WriteLine("4. Testing ExecuteFileRead error handling with no file...");
                if (!await TestExecuteFileReadErrorHandling())
                {
                    Console.WriteLine("   ✗ ExecuteFileRead error handling test failed");
                    return false;
                }
                Console.WriteLine("   ✓ ExecuteFileRead shows error when no file selected");

                Console.WriteLine("=== All ExecuteFileRead Feature Tests Passed! ===");
                // Reached only when all four checks returned true.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"=== TEST FAILED ===");
                Console.WriteLine($"Error: {ex.Message}");
                Console.WriteLine($"Stack Trace: {ex.StackTrace}");
                // Only the first inner exception's message is printed; any deeper nesting and the
                // inner stack trace are not shown.
                if (ex.InnerException != null)
                {
                    Console.WriteLine($"Inner Exception: {ex.InnerException.Message}");
                }
                return false;
            }
        }

        /// <summary>
        /// Passes exactly when the view model's OutputToDatabase reads true straight after
        /// construction; a false value or any exception fails it.
        /// </summary>
        private static async Task<bool> TestOutputToDatabaseDefault()
        {
            try
            {
                // A fresh container per check gives each view model its own singleton mocks, so
                // settings saved in one check are not seen by another.
                var services = new ServiceCollection();
                
                // Mock services
                services.AddSingleton<IProtocolService, MockProtocolService>();
                services.AddSingleton<ITaskService, MockTaskService>();
                services.AddSingleton<IBaudRateService, MockBaudRateService>();
                services.AddSingleton<ISettingsService, MockSettingsService>();
                
                var serviceProvider = services.BuildServiceProvider();
                // GetService returns null for an unregistered type; the ?? throw turns that into
                // an InvalidOperationException, which the catch below reports as a failed check.
                var protocolService = serviceProvider.GetService<IProtocolService>() ?? throw new InvalidOperationException("IProtocolService not registered");
                var taskService = serviceProvider.GetService<ITaskService>() ?? throw new InvalidOperationException("ITaskService not registered");
                var baudRateService = serviceProvider.GetService<IBaudRateService>() ?? throw new InvalidOperationException("IBaudRateService not registered");
                var settingsService = serviceProvider.GetService<ISettingsService>() ?? throw new InvalidOperationException("ISettingsService not registered");

                // parsingService is passed as null and the optional services are left out.
                // If the constructor dereferences any of them, the catch turns that into a failed
                // check instead of a crash.
                var viewModel = new MainViewModel(
                    protocolService, 
                    taskService, 
                    baudRateService, 
                    parsingService: null!, 
                    settingsService,
                    hardwareLockService: new MockHardwareLockService());

                // Test that OutputToDatabase defaults to true
                var defaultValue = viewModel.OutputToDatabase;
                return defaultValue; // Should be true
            }
            catch (Exception ex)
            {
                // The check name is printed with the message so the console shows which setup
                // failed, since the caller prints only a generic failure line.
                Console.WriteLine($"Error in TestOutputToDatabaseDefault: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Passes when CanExecute is false on a view model whose FilePath8727 has never been set,
        /// so it depends on the view model's initial path value.
        /// </summary>
        private static async Task<bool> TestCanExecuteFileReadNoFile()
        {
            try
            {
                var services = new ServiceCollection();
                
                // Mock services
                services.AddSingleton<IProtocolService, MockProtocolService>();
                services.AddSingleton<ITaskService, MockTaskService>();
                services.AddSingleton<IBaudRateService, MockBaudRateService>();
                services.AddSingleton<ISettingsService, MockSettingsService>();
                
                var serviceProvider = services.BuildServiceProvider();
                var protocolService = serviceProvider.GetService<IProtocolService>() ?? throw new InvalidOperationException("IProtocolService not registered");
                var taskService = serviceProvider.GetService<ITaskService>() ?? throw new InvalidOperationException("ITaskService not registered");
                var baudRateService = serviceProvider.GetService<IBaudRateService>() ?? throw new InvalidOperationException("IBaudRateService not registered");
                var settingsService = serviceProvider.GetService<ISettingsService>() ?? throw new InvalidOperationException("ISettingsService not registered");

                // The same wiring as the other checks, with the parsing service passed as null.
                var viewModel = new MainViewModel(
                    protocolService, 
                    taskService, 
                    baudRateService, 
                    parsingService: null!, 
                    settingsService,
                    hardwareLockService: new MockHardwareLockService());

                // Ensure no file is selected
                // FilePath8727 should be empty by default
                
                // Test that CanExecuteFileRead returns false when no file is selected
                var canExecute = viewModel.ExecuteFileReadCommand.CanExecute(null);
                // Negated so that a false CanExecute counts as a pass.
                return !canExecute; // Should be false
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in TestCanExecuteFileReadNoFile: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Points the view model at a real, non-empty temporary file and passes when CanExecute
        /// then returns true.
        /// </summary>
        private static async Task<bool> TestCanExecuteFileReadValidFile()
        {
            try
            {
                var services = new ServiceCollection();
                
                // Mock services
                services.AddSingleton<IProtocolService, MockProtocolService>();
                services.AddSingleton<ITaskService, MockTaskService>();
                services.AddSingleton<IBaudRateService, MockBaudRateService>();
                services.AddSingleton<ISettingsService, MockSettingsService>();
                
                var serviceProvider = services.BuildServiceProvider();
                var protocolService = serviceProvider.GetService<IProtocolService>() ?? throw new InvalidOperationException("IProtocolService not registered");
                var taskService = serviceProvider.GetService<ITaskService>() ?? throw new InvalidOperationException("ITaskService not registered");
                var baudRateService = serviceProvider.GetService<IBaudRateService>() ?? throw new InvalidOperationException("IBaudRateService not registered");
                var settingsService = serviceProvider.GetService<ISettingsService>() ?? throw new InvalidOperationException("ISettingsService not registered");

                var viewModel = new MainViewModel(
                    protocolService, 
                    taskService, 
                    baudRateService, 
                    parsingService: null!, 
                    settingsService,
                    hardwareLockService: new MockHardwareLockService());

                // Set a file path and short name
                var testFilePath = Path.GetTempFileName();
                // The finally runs even when the return inside the try is taken or CanExecute
                // throws, so the temporary file is removed in every case.
                try
                {
                    // GetTempFileName creates an empty file; writing text makes the selected file
                    // non-empty.
                    File.WriteAllText(testFilePath, "test content");
                    // Both the full path and the short name are set, so the check still holds if
                    // CanExecute looks at either one.
                    viewModel.FilePath8727 = testFilePath;
                    // The short name is only the final segment, e.g. a path ending in
                    // "\tmpAB12.tmp" gives "tmpAB12.tmp".
                    viewModel.FilePath8727Short = Path.GetFileName(testFilePath);

                    // Test that CanExecuteFileRead returns true when a valid file is selected
                    var canExecute = viewModel.ExecuteFileReadCommand.CanExecute(null);
                    return canExecute; // Should be true
                }
                finally
                {
                    // Skips the delete when the file no longer exists at cleanup time.
                    if (File.Exists(testFilePath))
                    {
                        File.Delete(testFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in TestCanExecuteFileReadValidFile: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Runs the file-read command with no file selected and passes when any result line
        /// contains the expected error text.
        /// </summary>
        private static async Task<bool> TestExecuteFileReadErrorHandling()
        {
            try
            {
                var services = new ServiceCollection();
                
                // Mock services
                services.AddSingleton<IProtocolService, MockProtocolService>();
                services.AddSingleton<ITaskService, MockTaskService>();
                services.AddSingleton<IBaudRateService, MockBaudRateService>();
                services.AddSingleton<ISettingsService, MockSettingsService>();
                
                var serviceProvider = services.BuildServiceProvider();
                var protocolService = serviceProvider.GetService<IProtocolService>() ?? throw new InvalidOperationException("IProtocolService not registered");
                var taskService = serviceProvider.GetService<ITaskService>() ?? throw new InvalidOperationException("ITaskService not registered");
                var baudRateService = serviceProvider.GetService<IBaudRateService>() ?? throw new InvalidOperationException("IBaudRateService not registered");
                var settingsService = serviceProvider.GetService<ISettingsService>() ?? throw new InvalidOperationException("ISettingsService not registered");

                var viewModel = new MainViewModel(
                    protocolService, 
                    taskService, 
                    baudRateService, 
                    parsingService: null!, 
                    settingsService,
                    hardwareLockService: new MockHardwareLockService());

                // Clear any existing results
                viewModel.ListboxResults.Clear();

                // Test that ExecuteFileRead shows error when no file is selected. CanExecute is
                // false with no file (check 2), so the command is run directly.
                await viewModel.ExecuteFileReadCommand.ExecuteAsync(null);

                // Check if the error message was added to the results. The run first writes its
                // header lines, so any entry may hold it.
                var results = viewModel.ListboxResults;
                // The ?. and == true make null entries or null ToString results count as no match.
                // The test is an exact, case-sensitive substring, so "Error: no file selected"
                // would not match.
                var hasErrorMessage = results.Any(r => r.ToString()?.Contains("ERROR: No file selected!") == true);

                return hasErrorMessage; // Should show error message
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in TestExecuteFileReadErrorHandling: {ex.Message}");
                return false;
            }
        }
    }

    // Mock services
    public class MockProtocolService : IProtocolService
    {
        /// <summary>
        /// Builds a new list on every call with protocols 1 and 2, so a caller that changes the
        /// list does not affect later calls.
        /// </summary>
        public System.Collections.Generic.List<IProtocol> GetProtocols()
        {
            return new System.Collections.Generic.List<IProtocol>
            {
                new ReceivedKeyProcessorApp.Core.Models.Protocol { Id = 1, Name = "Protocol1" },
                new ReceivedKeyProcessorApp.Core.Models.Protocol { Id = 2, Name = "Protocol2" }
            };
        }
    }

    public class MockTaskService : ITaskService
    {
        /// <summary>
        /// Returns a new two-entry list on every call, with ReceiveKey and GetVersion as the task
        /// ids.
        /// </summary>
        public System.Collections.Generic.List<ITaskItem> GetTasks()
        {
            return new System.Collections.Generic.List<ITaskItem>
            {
                new ReceivedKeyProcessorApp.Core.Models.TaskItem { Id = ReceivedKeyProcessorApp.Core.Models.TasksEnum.ReceiveKey, Name = "ReceiveKey" },
                new ReceivedKeyProcessorApp.Core.Models.TaskItem { Id = ReceivedKeyProcessorApp.Core.Models.TasksEnum.GetVersion, Name = "GetVersion" }
            };
        }
    }

    public class MockBaudRateService : IBaudRateService
    {
        /// <summary>
        /// Baud rates are held as strings, "9600" and "19200", with ids 1 and 2.
        /// </summary>
        public System.Collections.Generic.List<IBaudRate> GetBaudRate()
        {
            return new System.Collections.Generic.List<IBaudRate>
            {
                new ReceivedKeyProcessorApp.Core.Models.BaudRate { Id = 1, Num = "9600" },
                new ReceivedKeyProcessorApp.Core.Models.BaudRate { Id = 2, Num = "19200" }
            };
        }
    }

    /// <summary>
    /// Keeps one SettingsModel in a field. LoadSettings and Settings hand out that same instance
    /// and SaveSettings replaces it, so edits made to a loaded object are seen by later loads even
    /// without saving.
    /// </summary>
    public class MockSettingsService : ISettingsService
    {
        private SettingsModel _settings = new SettingsModel
        {
            DefaultProtocol = "DS-101",
            RememberWindowSize = true,
            WindowWidth = 900,
            WindowHeight = 605,
            Theme = AppTheme.Light,
            AccentColor = AccentColor.Blue,
            SecondaryAddress = 0xFF,
            Timer1 = 1000,
            Timer2 = 1000,
            ConnectionRetries = 20,
            StationId = "T3Comms",
            Wakeup = false,
            PrintCommandLine = false
        };

        public SettingsModel LoadSettings()
        {
            return _settings;
        }

        public void SaveSettings(SettingsModel settings)
        {
            // Stores the given reference as it is; a null argument is kept and returned by later
            // loads.
            _settings = settings;
        }

        /// <summary>
        /// Has no effect, so theme changes made through this mock leave nothing to observe.
        /// </summary>
        public void ApplyTheme(AppTheme theme, AccentColor accentColor)
        {
            // Mock implementation - do nothing
        }

        /// <summary>
        /// Repeats the field initializer's values, so a change to the defaults must be made in both
        /// places to keep a reset equal to a new instance.
        /// </summary>
        public void ResetToDefaults()
        {
            _settings = new SettingsModel
            {
                DefaultProtocol = "DS-101",
                RememberWindowSize = true,
                WindowWidth = 900,
                WindowHeight = 605,
                Theme = AppTheme.Light,
                AccentColor = AccentColor.Blue,
                SecondaryAddress = 0xFF,
                Timer1 = 1000,
                Timer2 = 1000,
                ConnectionRetries = 20,
                StationId = "T3Comms",
                Wakeup = false,
                PrintCommandLine = false
            };
        }

        public SettingsModel Settings => _settings;
    }

    // Mock hardware lock service for testing
    public class MockHardwareLockService : ReceivedKeyProcessorApp.Application.Contracts.Services.IHardwareLockService
    {
        /// <summary>
        /// Every lock request is granted, but ReleaseLock does nothing and IsLocked stays false
        /// with an empty owner, so the mock never records who holds the lock.
        /// </summary>
        public bool TryAcquireLock(string requestingPage) => true;
        public void ReleaseLock(string releasingPage) { }
        public string GetCurrentLockOwner() => string.Empty;
        public bool IsLocked() => false;
    }
}
