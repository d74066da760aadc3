/*
 * Backs a WPF database-management screen. It keeps the active database path and a separate
 * secure-delete target in sync with saved settings and with the static
 * KeyContext.CustomDatabasePath, and it exposes toolkit-generated commands to copy, relocate, back
 * up, deduplicate, wipe and open that database. Every command reports its outcome through
 * BackupStatusMessage, and the long-running ones share IsOperationInProgress so that one cannot
 * start while another is running. Moving the database or wiping the open one ends the process,
 * because the new or freed file only matters after a restart. Refresh re-reads the paths and then
 * raises DatabaseDataReloadRequested so that other view models can reload.
 */
using Microsoft.Win32;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace ReceivedKeyProcessorApp.ViewModels
{
    public partial class DatabaseViewModel : ObservableObject
    {
        /// <summary>
        /// Source of the persisted DatabasePath. Several commands call LoadSettings again instead
        /// of caching the result, so each one sees the latest saved value.
        /// </summary>
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Performs the file work: backups, secure deletion, scheduling deletion on shutdown, and
        /// reporting a fallback current path.
        /// </summary>
        private readonly DatabaseManagementService _databaseManagementService;

        /// <summary>
        /// The toolkit generates a notifying CurrentDatabasePath property from this field. It holds
        /// the path shown to the user, or an "Error loading path" message if loading failed.
        /// </summary>
        [ObservableProperty]
        private string _currentDatabasePath;

        /// <summary>
        /// A single status line shared by every command. Each command overwrites it, so only the
        /// latest outcome is visible.
        /// </summary>
        [ObservableProperty]
        private string _backupStatusMessage;

        /// <summary>
        /// Busy flag. Backup, deduplication and secure delete return at once while it is true, and
        /// each clears it in a finally block.
        /// </summary>
        [ObservableProperty]
        private bool _isOperationInProgress;

        /// <summary>
        /// Set only after a backup succeeds. A failed backup leaves it holding the previous value.
        /// </summary>
        [ObservableProperty]
        private string _lastBackupPath;

        /// <summary>
        /// The file the secure-delete command will act on. It can differ from CurrentDatabasePath
        /// because it can be changed through its own browse command.
        /// </summary>
        [ObservableProperty]
        private string _secureDeletePath;

        public DatabaseViewModel(ISettingsService settingsService, DatabaseManagementService databaseManagementService)
        {
            // The constructor writes the backing fields directly rather than the generated
            // properties, so no PropertyChanged events fire before a view is bound.
            _settingsService = settingsService;
            _databaseManagementService = databaseManagementService;
            _currentDatabasePath = string.Empty;
            _backupStatusMessage = string.Empty;
            _isOperationInProgress = false;
            _lastBackupPath = string.Empty;
            _secureDeletePath = string.Empty;

            // Runs synchronously during construction, so the paths are filled in before any
            // command can be invoked.
            LoadDatabasePath();
        }

        /// <summary>Raised after the database path is refreshed so other view models can reload their data.</summary>
        public event Action? DatabaseDataReloadRequested;

        /// <summary>
        /// Chooses the displayed path in this order: the settings value if it is non-null,
        /// otherwise the service's current path. Because ?? only skips null, an empty string from
        /// settings is kept and then replaced by the LocalApplicationData default. For example,
        /// DatabasePath "" becomes …\ReceivedKeyProcessorApp\keys.db.
        /// </summary>
        private void LoadDatabasePath()
        {
            try
            {
                var path = _settingsService.LoadSettings().DatabasePath
                           ?? _databaseManagementService.GetCurrentDatabasePath();

                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "ReceivedKeyProcessorApp",
                        "keys.db");
                }

                CurrentDatabasePath = path;

                // The secure-delete target prefers the static KeyContext override, and uses the
                // displayed path only when no override is set.
                var customPath = ReceivedKeyProcessorApp.Infrastructure.Data.KeyContext.CustomDatabasePath;
                if (!string.IsNullOrEmpty(customPath))
                {
                    SecureDeletePath = customPath;
                }
                else
                {
                    SecureDeletePath = path;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed here, so callers such as the refresh command never see
                // them. They only see this text in the path field.
                CurrentDatabasePath = $"Error loading path: {ex.Message}";
            }
        }

        /// <summary>
        /// The toolkit generates CopyDatabasePathToClipboardCommand from this method. It contains
        /// no await, so it runs to completion synchronously.
        /// </summary>
        [RelayCommand]
        private async Task CopyDatabasePathToClipboardAsync()
        {
            try
            {
                // Checks the displayed path but copies the settings value when that value is
                // non-null, so the copied text can differ from what is shown.
                if (string.IsNullOrEmpty(CurrentDatabasePath))
                {
                    BackupStatusMessage = "No database path available";
                    return;
                }

                var settings = _settingsService.LoadSettings();
                var pathToCopy = settings.DatabasePath ?? CurrentDatabasePath;
                Clipboard.SetText(pathToCopy);
                BackupStatusMessage = "Database path copied to clipboard";
            }
            catch (Exception ex)
            {
                // Catches any exception raised while loading settings or writing to the clipboard,
                // and reports it instead of letting it propagate.
                BackupStatusMessage = $"Failed to copy path: {ex.Message}";
            }
        }

        [RelayCommand]
        private async Task BrowseDatabasePathAsync()
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    Title = "Select Database Location",
                    Filter = "Database Files (*.db)|*.db|All Files (*.*)|*.*",
                    FileName = "keys.db",
                    DefaultExt = "db"
                };

                // The starting folder is taken only from saved settings, not from the displayed
                // fallback. It is applied only when its directory exists.
                var settings = _settingsService.LoadSettings();
                var currentPath = settings.DatabasePath;
                
                if (!string.IsNullOrEmpty(currentPath) && Directory.Exists(Path.GetDirectoryName(currentPath)))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(currentPath);
                }

                if (dialog.ShowDialog() == true)
                {
                    var newPath = dialog.FileName;
                    var previousPath = settings.DatabasePath;

                    // The old file is offered for deletion only if it exists and differs from the
                    // new choice, ignoring case. Re-selecting the same file skips the prompt.
                    if (!string.IsNullOrEmpty(previousPath)
                        && File.Exists(previousPath)
                        && !string.Equals(previousPath, newPath, StringComparison.OrdinalIgnoreCase))
                    {
                        var deleteOldResult = MessageBox.Show(
                            "The old database file exists. Would you like to securely delete it using zeroization?\n\n" +
                            "This will:\n" +
                            "• Overwrite the file with zeros 3 times (DoD 5220.22-M standard)\n" +
                            "• Permanently delete the file\n" +
                            "• Cannot be recovered\n\n" +
                            "Note: This operation is NOT reversible.",
                            "Secure Delete Old Database?",
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Warning);

                        if (deleteOldResult == MessageBoxResult.Yes)
                        {
                            // The old file is wiped before the new path is saved. If the wipe
                            // fails, the relocation still goes ahead and only the status reflects
                            // the failure.
                            var deleted = await _databaseManagementService.SecureDeleteDatabaseAsync(previousPath);
                            if (deleted)
                            {
                                BackupStatusMessage = "Old database securely deleted. Path updated.";
                            }
                            else
                            {
                                BackupStatusMessage = "Warning: Failed to securely delete old database, but path was updated.";
                            }
                        }
                        else if (deleteOldResult == MessageBoxResult.Cancel)
                        {
                            // Cancel leaves both the settings and the old file untouched, and no
                            // shutdown follows.
                            return;
                        }
                        else
                        {
                            BackupStatusMessage = "Database path updated (old database preserved).";
                        }
                    }
                    else
                    {
                        BackupStatusMessage = $"Database path updated to: {newPath}";
                    }

                    var newDir = Path.GetDirectoryName(newPath);
                    // Creates the target folder so that the database can be created there after
                    // the restart.
                    if (!string.IsNullOrEmpty(newDir) && !Directory.Exists(newDir))
                    {
                        Directory.CreateDirectory(newDir);
                    }

                    // Persists the new path, then updates the static override and both bound
                    // paths, so that this process agrees with the saved settings until it exits.
                    settings.DatabasePath = newPath;
                    _settingsService.SaveSettings(settings);
                    ReceivedKeyProcessorApp.Infrastructure.Data.KeyContext.CustomDatabasePath = newPath;
                    CurrentDatabasePath = newPath;
                    SecureDeletePath = newPath;

                    MessageBox.Show("Database path has been updated. The application must be restarted for the changes to take effect.\n\nThe application will now close. Please restart to use the new database.", "Restart Required", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Ends the application right after the dialog is dismissed. Any status message
                    // set above is only briefly visible.
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                BackupStatusMessage = $"Failed to browse for path: {ex.Message}";
            }
        }

        [RelayCommand]
        private async Task DeduplicateDatabaseAsync()
        {
            // The busy check and the confirmation come before the try block, so declining or an
            // operation already running leaves the flag and the status line untouched.
            if (IsOperationInProgress)
                return;

            var confirm = MessageBox.Show(
                "This merges duplicate short titles, editions, and segments left behind by older imports " +
                "(newest received data wins). A timestamped backup is created first.\n\nContinue?",
                "Remove Duplicate Keys",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (confirm != MessageBoxResult.Yes)
                return;

            try
            {
                IsOperationInProgress = true;
                BackupStatusMessage = "Removing duplicate keys...";

                // The cleanup runs on a thread-pool thread so the UI stays responsive. Execution
                // resumes on the UI thread afterwards, so the message box and property updates are
                // safe to make.
                var summary = await Task.Run(() =>
                    Infrastructure.Services.DatabaseDedupService.DeduplicateDatabase());

                BackupStatusMessage = "Duplicate cleanup complete.";
                // Shows the summary string returned by the cleanup to the user unchanged.
                MessageBox.Show(summary, "Remove Duplicate Keys", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                BackupStatusMessage = $"Duplicate cleanup failed: {ex.Message}";
                MessageBox.Show($"Duplicate cleanup failed:\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsOperationInProgress = false;
            }
        }

        [RelayCommand]
        private async Task BackupDatabaseAsync()
        {
            if (IsOperationInProgress)
                return;

            try
            {
                IsOperationInProgress = true;
                BackupStatusMessage = "Creating backup...";

                // Passing null leaves the backup location to the service. A null or empty return
                // is treated as "database file not found", and no other cause is distinguished.
                var backupPath = await _databaseManagementService.BackupDatabaseWithTimestampAsync(null);
                
                if (!string.IsNullOrEmpty(backupPath))
                {
                    LastBackupPath = backupPath;
                    BackupStatusMessage = $"Backup created successfully: {backupPath}";
                    
                    var result = MessageBox.Show(
                        $"Backup created successfully at:\n{backupPath}\n\nWould you like to open the backup folder?",
                        "Backup Complete",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information);
                    
                    if (result == MessageBoxResult.Yes)
                    {
                        var backupFolder = Path.GetDirectoryName(backupPath);
                        if (!string.IsNullOrEmpty(backupFolder))
                        {
                            // The folder is opened only when the user chooses Yes and the backup
                            // path has a directory part.
                            Process.Start("explorer.exe", backupFolder);
                        }
                    }
                }
                else
                {
                    BackupStatusMessage = "Backup failed - database file not found";
                }
            }
            catch (Exception ex)
            {
                BackupStatusMessage = $"Backup failed: {ex.Message}";
            }
            finally
            {
                IsOperationInProgress = false;
            }
        }

        [RelayCommand]
        private async Task BackupDatabaseToCustomLocationAsync()
        {
            if (IsOperationInProgress)
                return;

            try
            {
                // The suggested file name embeds the local time as yyyyMMdd_HHmmss, so repeated
                // backups get distinct default names down to the second.
                var dialog = new SaveFileDialog
                {
                    Title = "Save Database Backup",
                    Filter = "Database Files (*.db)|*.db|All Files (*.*)|*.*",
                    FileName = $"keys_backup_{DateTime.Now:yyyyMMdd_HHmmss}.db",
                    DefaultExt = "db"
                };

                var settings = _settingsService.LoadSettings();
                var currentPath = settings.DatabasePath;
                
                if (!string.IsNullOrEmpty(currentPath))
                {
                    // For a root-level path GetDirectoryName returns null. That turns into "", so
                    // the check below tests a relative "Backups" folder under the working
                    // directory.
                    var currentDir = Path.GetDirectoryName(currentPath) ?? "";
                    var backupDir = Path.Combine(currentDir, "Backups");
                    if (Directory.Exists(backupDir))
                    {
                        dialog.InitialDirectory = backupDir;
                    }
                }

                if (dialog.ShowDialog() == true)
                {
                    // The busy flag is raised only after the user confirms the dialog. The finally
                    // block clears it on every path, including cancellation.
                    IsOperationInProgress = true;
                    BackupStatusMessage = "Creating backup...";

                    // The service reports only success or failure. False is shown as "file not
                    // found", whatever the actual cause was.
                    var success = await _databaseManagementService.BackupDatabaseAsync(dialog.FileName);
                    
                    if (success)
                    {
                        LastBackupPath = dialog.FileName;
                        BackupStatusMessage = $"Backup saved to: {dialog.FileName}";
                    }
                    else
                    {
                        BackupStatusMessage = "Backup failed - database file not found";
                    }
                }
            }
            catch (Exception ex)
            {
                BackupStatusMessage = $"Backup failed: {ex.Message}";
            }
            finally
            {
                IsOperationInProgress = false;
            }
        }

        [RelayCommand]
        private async Task SecureDeleteDatabaseAsync()
        {
            if (IsOperationInProgress)
                return;

            // Deletes whatever SecureDeletePath currently holds, which can be any file chosen by
            // browsing, not only the active database.
            var pathToDelete = SecureDeletePath;
            
            if (string.IsNullOrEmpty(pathToDelete))
            {
                BackupStatusMessage = "Please specify a database file to delete.";
                return;
            }
            
            if (!File.Exists(pathToDelete))
            {
                BackupStatusMessage = $"File not found: {pathToDelete}";
                return;
            }
            
            var settings = _settingsService.LoadSettings();
            // Finds the live database in this order: a non-empty settings path, then the
            // KeyContext override, then the displayed path. For example, with empty settings and
            // an override of D:\k.db, a target of d:\K.DB counts as current.
            var configuredPath = !string.IsNullOrEmpty(settings.DatabasePath)
                ? settings.DatabasePath
                : !string.IsNullOrEmpty(ReceivedKeyProcessorApp.Infrastructure.Data.KeyContext.CustomDatabasePath)
                    ? ReceivedKeyProcessorApp.Infrastructure.Data.KeyContext.CustomDatabasePath
                    : CurrentDatabasePath;
            
            // The comparison is on text only, ignoring case. Equivalent paths written differently,
            // such as with a relative segment, are not treated as the current database.
            bool isCurrentDatabase = !string.IsNullOrEmpty(configuredPath) && string.Equals(configuredPath, pathToDelete, StringComparison.OrdinalIgnoreCase);

            var firstConfirm = MessageBox.Show(
                "WARNING: This will permanently delete the database using secure zeroization.\n\n" +
                "This operation CANNOT be undone. All data will be lost.\n\n" +
                $"File to delete:\n{pathToDelete}",
                "Secure Delete Database",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (firstConfirm != MessageBoxResult.Yes)
                return;

            // A second, harsher confirmation is required. It adds a warning line only when the
            // target is the live database, because that case also closes the app.
            var secondConfirm = MessageBox.Show(
                "This is your FINAL WARNING.\n\n" +
                "Secure delete will:\n" +
                "1. Overwrite the database file with zeros 3 times (DoD 5220.22-M standard)\n" +
                "2. Delete the database file\n" +
                "3. Delete associated WAL and SHM files\n\n" +
                "All data will be PERMANENTLY LOST.\n\n" +
                (isCurrentDatabase ? "This is your CURRENT DATABASE. The application will close after deletion.\n\n" : "") +
                "Are you absolutely sure you want to proceed?",
                "FINAL CONFIRMATION",
                MessageBoxButton.YesNo,
                MessageBoxImage.Error);

            if (secondConfirm != MessageBoxResult.Yes)
                return;

            try
            {
                IsOperationInProgress = true;
                BackupStatusMessage = "Securely deleting database... Please wait...";

                // The open database cannot be wiped while this process holds it, so the service
                // starts DatabaseCleanupWatcher.exe and shuts the app down; the watcher wipes the
                // file once the app has ended.
                if (isCurrentDatabase)
                {
                    BackupStatusMessage = "Database marked for secure deletion";
                    
                    // This dialog appears before the service is asked to schedule the deletion, so
                    // the user is told about the closure even if scheduling then fails.
                    MessageBox.Show(
                        "The current database has been marked for secure deletion.\n\n" +
                        "The application will now close. The database will be securely deleted using zeroization\n" +
                        "on the next startup. Please restart the application to complete the deletion.",
                        "Secure Delete Scheduled",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    
                    // Returns whether scheduling succeeded. The status lines below are only seen
                    // if the process is still running afterwards.
                    var marked = _databaseManagementService.MarkDatabaseForDeletionAndShutdown(pathToDelete);
                    
                    if (marked)
                    {
                        BackupStatusMessage = "Database deletion scheduled";
                    }
                    else
                    {
                        BackupStatusMessage = "Failed to schedule deletion";
                    }
                }
                else
                {
                    // The target is not the live database, so it is wiped in-process and the
                    // application keeps running.
                    var success = await _databaseManagementService.SecureDeleteDatabaseAsync(pathToDelete);
                    
                    if (success)
                    {
                        BackupStatusMessage = "Database securely deleted successfully";
                        MessageBox.Show(
                            $"Database has been securely deleted using zeroization.\n\nFile: {pathToDelete}",
                            "Secure Delete Complete",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                    else
                    {
                        BackupStatusMessage = "Secure delete failed - database file not found";
                    }
                }
            }
            catch (Exception ex)
            {
                // Prefers the inner exception's message, which is typically more specific when the
                // service wraps a failure. The dialog also names the exception type and the path.
                BackupStatusMessage = $"Secure delete failed: {ex.InnerException?.Message ?? ex.Message}";
                MessageBox.Show($"Secure delete failed: {ex.InnerException?.Message ?? ex.Message}\n\nPath: {pathToDelete}\nError: {ex.GetType().Name}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Also runs after the scheduled-shutdown branch, so the flag is cleared whether or
                // not the process ends.
                IsOperationInProgress = false;
            }
        }

        [RelayCommand]
        private async Task BrowseSecureDeletePathAsync()
        {
            try
            {
                // OpenFileDialog checks by default that the file exists, so only existing files
                // can be selected here. Choosing one only sets the target; nothing is deleted
                // until the secure-delete command runs.
                var dialog = new OpenFileDialog
                {
                    Title = "Select Database File to Delete",
                    Filter = "Database Files (*.db)|*.db|All Files (*.*)|*.*",
                    DefaultExt = "db"
                };

                var settings = _settingsService.LoadSettings();
                var currentPath = settings.DatabasePath;
                
                if (!string.IsNullOrEmpty(currentPath) && Directory.Exists(Path.GetDirectoryName(currentPath)))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(currentPath);
                }

                if (dialog.ShowDialog() == true)
                {
                    SecureDeletePath = dialog.FileName;
                    BackupStatusMessage = $"Selected file for deletion: {dialog.FileName}";
                }
            }
            catch (Exception ex)
            {
                BackupStatusMessage = $"Failed to browse for file: {ex.Message}";
            }
        }

        [RelayCommand]
        private void OpenDatabaseFolder()
        {
            try
            {
                var settings = _settingsService.LoadSettings();
                // Uses the same fallback order as LoadDatabasePath, but ignores the KeyContext
                // override. The folder opened can therefore differ from SecureDeletePath.
                var databasePath = settings.DatabasePath ?? _databaseManagementService.GetCurrentDatabasePath();
                
                if (string.IsNullOrEmpty(databasePath))
                {
                    databasePath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "ReceivedKeyProcessorApp",
                        "keys.db");
                }

                var folderPath = Path.GetDirectoryName(databasePath);
                
                if (string.IsNullOrEmpty(folderPath))
                {
                    BackupStatusMessage = "Invalid database path";
                    return;
                }

                // A missing folder is created so that Explorer has something to open. The status
                // about creating it is overwritten once the folder opens.
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    BackupStatusMessage = $"Created database directory: {folderPath}";
                }

                // Passes the folder path as Explorer's argument. Any failure to start the process
                // is reported through the catch block.
                Process.Start("explorer.exe", folderPath);
                BackupStatusMessage = $"Opened folder: {folderPath}";
            }
            catch (Exception ex)
            {
                BackupStatusMessage = $"Failed to open folder: {ex.Message}";
            }
        }

        [RelayCommand]
        private async Task RefreshDatabasePathAsync()
        {
            try
            {
                // LoadDatabasePath handles its own errors, so this catch mainly receives
                // exceptions thrown by subscribers. Event handlers run synchronously here, before
                // the status is set.
                LoadDatabasePath();
                DatabaseDataReloadRequested?.Invoke();
                BackupStatusMessage = "Database path refreshed";
            }
            catch (Exception ex)
            {
                BackupStatusMessage = $"Failed to refresh: {ex.Message}";
            }
        }
    }
}
