/*
 * Runs the feature checks, prints the outcome between banner lines and, when a WPF application is
 * running, also shows it in a message box on that application's dispatcher. The message box sits
 * in its own try, so a missing or failing UI does not change the returned result; only an
 * exception thrown from the checks themselves turns the result into false here.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ReceivedKeyProcessorApp.Tests;

namespace ReceivedKeyProcessorApp.Tests
{
    public class ExecuteFileReadTestRunner
    {
        public static async Task<bool> RunTests()
        {
            Console.WriteLine("Starting ExecuteFileRead Feature Tests...");
            Console.WriteLine("==========================================");

            try
            {
                var result = await ExecuteFileReadFeatureTest.TestExecuteFileReadFeatures();

                Console.WriteLine("==========================================");
                Console.WriteLine($"Test Result: {(result ? "PASSED" : "FAILED")}");
                Console.WriteLine("==========================================");

                // Show message box in UI thread if available
                try
                {
                    // Application.Current is null outside a WPF application, so the ?. skips the
                    // box. Invoke runs it synchronously on the UI thread, so the method does not
                    // return until the box is dismissed.
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(
                            $"ExecuteFileRead Feature Tests: {(result ? "PASSED" : "FAILED")}",
                            "Test Results",
                            MessageBoxButton.OK,
                            result ? MessageBoxImage.Information : MessageBoxImage.Warning);
                    });
                }
                catch
                {
                    // Ignore if UI is not available (e.g., in testhost process)
                }

                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"FATAL ERROR: {ex.Message}");
                Console.WriteLine($"Stack Trace: {ex.StackTrace}");
                if (ex.InnerException != null)
                {
                    Console.WriteLine($"Inner Exception: {ex.InnerException.Message}");
                }
                return false;
            }
        }

        /// <summary>
        /// Being async void, it returns to its caller at the first await and discards the bool
        /// result, so callers cannot wait for or read the outcome.
        /// </summary>
        public static async void RunQuickTest()
        {
            await RunTests();
        }
    }
}
