/*
 * Main receive-key page logic: the constructor fills the protocol, task and baud-rate lists and
 * the form fields from the settings service, falling back to fixed defaults and to selections held
 * in Global.CarrierObject. Browse commands choose the input file or SGMP folder and the output
 * folder, and store the last locations through ConfigurationHelper and Global. EnableExecute and
 * CanExecuteProcess decide whether a run is allowed. Execute takes the shared hardware lock, runs
 * EKMS2.exe on a BackgroundWorker, then post-processes the ~keys.xml output into the database and
 * 723 folders, releasing the lock in its finally block. Progress text goes to ListboxResults.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Application.Contracts.Services;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;

namespace ReceivedKeyProcessorApp.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        #region Local Properies
        //Defaults
        private readonly string DefaultFilePath8727 = "Select file";
        /// <summary>
        /// Placeholder shown until an output folder is chosen; EnableExecute and BrowseFileOutput
        /// compare FileOutput against this exact text, so a folder literally named this way would
        /// count as unset.
        /// </summary>
        private readonly string DefaultFileOutput = "Select File Output Location";
        #endregion

        /// <summary>
        /// Each [ObservableProperty] field gets a generated public property with change
        /// notification (for example _fileDirectory becomes FileDirectory); code here assigns the
        /// generated properties, not the fields.
        /// </summary>
        [ObservableProperty]
        private string _fileDirectory = "";

        [ObservableProperty]
        private string _fileOutputValidationMessage = string.Empty;

        [ObservableProperty]
        private bool _fileOutputIsPathValid = true;

        [ObservableProperty]
        private string _ctsDirectory = "";

        /// <summary>
        /// Numeric settings are held as strings for text binding; the constructor and
        /// AfterViewLoaded fill them with ToString of the saved numeric values, and these initial
        /// values match the constructor's fallback defaults.
        /// </summary>
        [ObservableProperty]
        private string _secondaryAddress = "255";

        [ObservableProperty]
        private string _timer1 = "1000";

        [ObservableProperty]
        private string _timer2 = "1000";

        [ObservableProperty]
        private string _connectionRetries = "20";

        [ObservableProperty]
        private string _receiveSessionTimeoutSeconds = "60";

        [ObservableProperty]
        private string _stationId = "T3Comms";

        [ObservableProperty]
        private bool _canRunExecute = true;

        [ObservableProperty]
        private string _zeroizeDirectory = "";

        /// <summary>
        /// Name of the named stop event created for the current receive session in Worker_DoWork;
        /// it is replaced each run.
        /// </summary>
        private string _rxStopEventName = "";
        private bool _isInitializing = true; // Flag to prevent cascading property changes during initialization

        /// <summary>
        /// The last two services are optional and null-checked before use. GetTasks and GetBaudRate
        /// are called without null checks, so the task and baud-rate services must be supplied.
        /// </summary>
        public MainViewModel(IProtocolService protocolService, ITaskService taskService,
            IBaudRateService baudRateService, I8727ParsingService parsingService, ISettingsService settingsService,
            IHardwareLockService hardwareLockService, ICommsActivityService commsActivityService = null, IMainOutputLogService mainOutputLogService = null)
        {
            _protocolService = protocolService;
            _taskService = taskService;
            _baudRateService = baudRateService;
            _parsingService = parsingService;
            _settingsService = settingsService;
            _hardwareLockService = hardwareLockService;
            _commsActivityService = commsActivityService;
            _mainOutputLog = mainOutputLogService;
            // When a main output log service is given, ListboxResults refers to that service's
            // Lines collection, so every message added here lands in the shared log; otherwise a
            // private collection is used.
            ListboxResults = _mainOutputLog?.Lines ?? new ObservableCollection<string>();

            // Load data from database in constructor
            try
            {
                // A null protocol list is treated as empty. Any exception in this block, including
                // a protocol with a null Name during the lookups below, leaves an empty list and
                // no selected protocol.
                var protocols = _protocolService?.GetProtocols();
                if (protocols == null)
                {
                    protocols = new List<IProtocol>();
                }

                Protocols = new ObservableCollection<IProtocol>(protocols);

                // Load saved settings from database
                var savedSettings = _settingsService?.LoadSettings();

                // Set protocol from saved default, falling back to DS-101
                var defaultProtocolName = savedSettings?.DefaultProtocol ?? "DS-101";
                // Name matching ignores case, so a saved "ds-101" selects "DS-101"; if neither the
                // saved name nor DS-101 exists, SelectedProtocol stays null and CanExecuteProcess
                // then allows only the Receive Key task.
                SelectedProtocol = Protocols.FirstOrDefault(p => p.Name.Equals(defaultProtocolName, StringComparison.OrdinalIgnoreCase));

                // Fallback to DS-101 if saved protocol not found
                if (SelectedProtocol == null)
                {
                    SelectedProtocol = Protocols.FirstOrDefault(p => p.Name.Equals("DS-101", StringComparison.OrdinalIgnoreCase));
                }

                // Set form fields from saved settings
                if (savedSettings != null)
                {
                    SecondaryAddress = savedSettings.SecondaryAddress.ToString();
                    Timer1 = savedSettings.Timer1.ToString();
                    Timer2 = savedSettings.Timer2.ToString();
                    ConnectionRetries = savedSettings.ConnectionRetries.ToString();
                    ReceiveSessionTimeoutSeconds = savedSettings.ReceiveSessionTimeoutSeconds.ToString();
                    StationId = savedSettings.StationId;
                    Wakeup = savedSettings.Wakeup;
                    PrintCommandLine = savedSettings.PrintCommandLine;
                    Output723 = savedSettings.Output723;
                    OutputSpirent = savedSettings.OutputSpirent;
                    OutputKeyFDU = savedSettings.OutputKeyFDU;
                    OutputKeyWithTag = savedSettings.OutputKeyWithTag;
                    OutputTier3XML = savedSettings.OutputTier3XML;
                    OutputToDatabase = savedSettings.OutputToDatabase;
                    OutputNoTag = savedSettings.OutputNoTag;
                }
            }
            catch (Exception ex)
            {
                // If protocol service fails, initialize empty collection
                Protocols = new ObservableCollection<IProtocol>();
                SelectedProtocol = null;
            }

            // Load settings from database
            try
            {
                // Second pass over the same settings: fixed defaults are assigned first so the
                // fields have values if LoadSettings throws or returns null, then the saved values
                // overwrite them.
                var settings = _settingsService?.LoadSettings();

                // Set defaults first
                SecondaryAddress = "255";
                Timer1 = "1000";
                Timer2 = "1000";
                ConnectionRetries = "20";
                ReceiveSessionTimeoutSeconds = "60";
                StationId = "T3Comms";
                Wakeup = false;
                PrintCommandLine = false;
                
                // Then override with database settings if available
                if (settings != null)
                {
                    SecondaryAddress = settings.SecondaryAddress.ToString();
                    Timer1 = settings.Timer1.ToString();
                    Timer2 = settings.Timer2.ToString();
                    ConnectionRetries = settings.ConnectionRetries.ToString();
                    ReceiveSessionTimeoutSeconds = settings.ReceiveSessionTimeoutSeconds.ToString();
                    // A null StationId from storage falls back to the default here, unlike the
                    // first pass, which copies it as is.
                    StationId = settings.StationId ?? "T3Comms";
                    Wakeup = settings.Wakeup;
                    PrintCommandLine = settings.PrintCommandLine;
                }
            }
            catch (Exception ex)
            {
                // Database service failed, settings should already be initialized above
            }

            // Load tasks from database
            List<ITaskItem> tasks = _taskService.GetTasks();
            // Tasks.First() below throws InvalidOperationException when no tasks are stored, and
            // that exception is not caught in the constructor.
            Tasks = new ObservableCollection<ITaskItem>(tasks);

            // Set default selected task: use Global if set, otherwise default to the first task
            if (Global.CarrierObject.SelectedTask == null)
            {
                SelectedTask = Tasks.First();
                SelectedTaskId = SelectedTask.Id;
            }
            else
            {
                // A task remembered in Global is matched by Id against the freshly loaded list, so
                // the selection refers to an item in Tasks; an Id no longer present falls back to
                // the first task.
                var matching = Tasks.FirstOrDefault(t => t.Id == Global.CarrierObject.SelectedTask.Id);
                if (matching != null)
                {
                    SelectedTask = matching;
                    SelectedTaskId = matching.Id;
                }
                else
                {
                    SelectedTask = Tasks.First();
                    SelectedTaskId = SelectedTask.Id;
                }
            }

            // Load baud rates from database
            var baudRates = _baudRateService.GetBaudRate().Where(br => !string.IsNullOrWhiteSpace(br?.Num?.ToString())).ToList();
            // Entries whose Num is null or renders as blank text are dropped before the list is
            // bound.
            BaudRate = new ObservableCollection<IBaudRate>(baudRates);

            // Set default selected baud rate
            if (Global.CarrierObject.SelectedBaudRate == null)
            {
                // Default to 9600 baud rate
                var defaultBaudRate = BaudRate.FirstOrDefault(br => br.Num?.ToString() == "9600") ?? BaudRate.LastOrDefault();
                // With no rate in Global, 9600 is preferred, else the last entry: [1200, 9600,
                // 19200] gives 9600, [1200, 4800] gives 4800. An empty list leaves
                // SelectedBaudRate null.
                if (defaultBaudRate != null)
                {
                    SelectedBaudRate = defaultBaudRate;
                }
                
                // FORCE: If still null, use first available baud rate
                if (SelectedBaudRate == null && BaudRate.Count > 0)
                {
                    SelectedBaudRate = BaudRate.First();
                }
            }
            else
            {
                // Try to find the baud rate in the list, but ensure we have a non-null value
                var targetBaudRate = Global.CarrierObject.SelectedBaudRate.Num?.ToString();
                // Rates are compared by the text of Num; a Global rate not in the list falls back
                // to the first entry.
                var foundBaudRate = BaudRate.FirstOrDefault(b => b.Num?.ToString() == targetBaudRate) ?? BaudRate.FirstOrDefault();
                
                if (foundBaudRate != null)
                {
                    SelectedBaudRate = foundBaudRate;
                }
                
                // FORCE: If still null, use 9600 or first available
                if (SelectedBaudRate == null && BaudRate.Count > 0)
                {
                    SelectedBaudRate = BaudRate.FirstOrDefault(br => br.Num?.ToString() == "9600") ?? BaudRate.First();
                }
            }

            // Initialization complete - enable OnPropertyChanged logic
            _isInitializing = false;
            
            // These assignments run after _isInitializing is cleared, unlike the field loading
            // above. A missing saved directory shows the placeholder.
            FileOutput = ConfigurationHelper.GetSaveDirectory() ?? DefaultFileOutput;
            FilePath8727 = FilePath8727Short = DefaultFilePath8727;
            FileInputEnabled = false;
            PrintCommandLine = false;
            LastBrowseDirectory = ConfigurationHelper.GetLastBrowseDirectory();
        }

        private void AddListboxResult(string result)
        {
            // Called from the UI thread; the worker thread reaches it only through
            // Dispatcher.BeginInvoke, because a bound ObservableCollection is changed on the UI
            // thread.
            ListboxResults.Add(result);
        }

        private void ClearListboxResults()
        {
            ListboxResults.Clear();
        }

        [RelayCommand(CanExecute = nameof(CanClear8727InputFile))]
        private void ClearFilePath8727()
        {
            // This literal must stay equal to DefaultFilePath8727, since EnableExecute treats a
            // path equal to it as no input selected.
            FilePath8727 = "Select file";
            FilePath8727Short = "Select file";
        }

        [RelayCommand]
        private void Browse8727Input()
        {
            // In SGMP folder mode a folder is picked instead of a file; cancelling yields an empty
            // string and leaves every value unchanged.
            if (ImportSgmpFolder)
            {
                string selectedFolder = FolderBrowserHelper.BrowseForFolder(
                    System.Windows.Application.Current.MainWindow,
                    "Please select the SGMP key folder (contains IDENT.DAT and SGMPnnnnn.DAT)",
                    LastBrowseDirectory) ?? "";

                if (!string.IsNullOrEmpty(selectedFolder))
                {
                    FilePath8727 = selectedFolder;
                    FilePath8727Short = selectedFolder;
                    LastBrowseDirectory = selectedFolder;
                    ConfigurationHelper.SetLastBrowseDirectory(selectedFolder);
                    // Global receives the chosen folder, which is also the new last browse
                    // directory.
                    Global.CarrierObject.FilePath8727 = LastBrowseDirectory;
                }
                return;
            }

            OpenFileDialog openFileDialog = new()
            {
                Title = "Please select a location for the File Input"
            };

            // Start in the last browse location while no file is chosen, otherwise in the current
            // file's folder; GetDirectoryName returns null for a root path, which falls back to
            // LastBrowseDirectory.
            if (FilePath8727 == "Select file" || string.IsNullOrEmpty(FilePath8727))
            {
                openFileDialog.InitialDirectory = LastBrowseDirectory;
            }
            else
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(FilePath8727) ?? LastBrowseDirectory;
            }
            openFileDialog.Filter = "Supported Files|*.8727;*.8727.bin;*.fdu;*.fdu.bin;*.kwt;*.kwt.bin;*.knt;*.knt.bin;*.spr;*.spr.bin;*.723;*.723.bin;*.bin;*.key;*.8287;*.xml;*.json|All files (*.*)|*.*";
            openFileDialog.Multiselect = false;
            openFileDialog.RestoreDirectory = true;
            
            if (openFileDialog.ShowDialog() == true)
            {
                FilePath8727 = openFileDialog.FileName;
                FilePath8727Short = openFileDialog.FileName;
                // Update last browse directory with the directory of the selected file
                LastBrowseDirectory = Path.GetDirectoryName(FilePath8727) ?? LastBrowseDirectory;
                ConfigurationHelper.SetLastBrowseDirectory(LastBrowseDirectory);
                // Global.CarrierObject.FilePath8727 gets the selected file's folder, not the file
                // name itself, while FilePath8727 keeps the full path.
                Global.CarrierObject.FilePath8727 = LastBrowseDirectory;
            }
        }

        private bool CanClear8727InputFile()
        {
            if (string.IsNullOrEmpty(FilePath8727) && string.Compare(FilePath8727, "Select file", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                return false;
            }
            return true;
        }

        [RelayCommand]
        private void BrowseFileOutput()
        {
            string initialDir = FileOutput;
            // An unset, placeholder or no-longer-existing output folder opens the browser at C:\
            // instead.
            if (string.IsNullOrEmpty(FileOutput) || FileOutput == DefaultFileOutput || !Directory.Exists(FileOutput))
            {
                initialDir = "C:\\";
            }

            string selectedFolder = FolderBrowserHelper.BrowseForFolder(
                System.Windows.Application.Current.MainWindow,
                "Please select a location for the File Output",
                initialDir) ?? "";

            // Only a non-empty selection is saved, so cancelling keeps the previous output folder
            // and its stored value.
            if (!string.IsNullOrEmpty(selectedFolder))
            {
                ConfigurationHelper.SetSaveDirectory(selectedFolder);
                FileOutput = selectedFolder;
            }
        }

        private void DisplayControls()
        {
            if (SelectedProtocol == null)
                return;

            // Protocol Id 0 enables Wakeup and secondary address and disables baud rate; Id 1 does
            // the reverse. Any other Id leaves the three flags as they were.
            switch (SelectedProtocol.Id)
            {
                case 0:
                    WakeupEnabled = true;
                    BaudRateEnabled = false;
                    SecondaryAddressEnabled = true;
                    break;

                case 1:
                    WakeupEnabled = false;
                    BaudRateEnabled = true;
                    SecondaryAddressEnabled = false;
                    break;
            }
        }

        private void EnableExecute()
        {
            // Dispatches on the task's display name, so a renamed task falls into default and
            // disables Execute. SelectedTask must not be null here, or the switch throws.
            switch (SelectedTask.Name)
            {
                case "Receive Key":
                    FileInputEnabled = false;
                    NoTagEnabled = true;
                    // Receive Key needs only an output folder; without one it is still runnable
                    // when the database is the only output selected.
                    if (FileOutput != DefaultFileOutput)
                    {
                        ExecuteEnabled = true;
                    }
                    else
                    {
                        ExecuteEnabled = false;
                        ExecuteEnabled = CheckDBOutOnly();
                    }

                    break;

                case "Read FDUs From File":
                    FileInputEnabled = true;
                    NoTagEnabled = false;
                    // File reading clears and disables the no-tag output, and needs both an input
                    // path and an output folder unless output goes only to the database.
                    OutputNoTag = false;
                    if (FilePath8727Short != DefaultFilePath8727 && FileOutput != DefaultFileOutput)
                    {
                        ExecuteEnabled = true;
                    }
                    else
                    {
                        ExecuteEnabled = false;
                        ExecuteEnabled = CheckDBOutOnly();
                    }

                    break;

                default:
                    FileInputEnabled = false;
                    ExecuteEnabled = false;
                    break;
            }
        }

        private bool CheckDBOutOnly()
        {
            // True only when database output is on and all six file outputs are off; for example
            // OutputToDatabase with OutputSpirent also set gives false.
            return OutputToDatabase && !OutputKeyFDU && !Output723 && !OutputNoTag && !OutputSpirent && !OutputTier3XML &&
                   !OutputKeyWithTag;
        }

        /// <summary>
        /// Refreshes the form each time the page is shown: settings-service values win,
        /// Global.CarrierObject is the fallback, and a blank Global timeout becomes "60".
        /// </summary>
        public void AfterViewLoaded()
        {
            // Reload settings from database when page becomes visible (in case they were updated in admin settings)
            var settings = _settingsService?.LoadSettings();
            if (settings != null)
            {
                SecondaryAddress = settings.SecondaryAddress.ToString();
                Timer1 = settings.Timer1.ToString();
                Timer2 = settings.Timer2.ToString();
                ConnectionRetries = settings.ConnectionRetries.ToString();
                ReceiveSessionTimeoutSeconds = settings.ReceiveSessionTimeoutSeconds.ToString();
                StationId = settings.StationId;
                Wakeup = settings.Wakeup;
                PrintCommandLine = settings.PrintCommandLine;
                Output723 = settings.Output723;
                OutputSpirent = settings.OutputSpirent;
                OutputKeyFDU = settings.OutputKeyFDU;
                OutputKeyWithTag = settings.OutputKeyWithTag;
                OutputTier3XML = settings.OutputTier3XML;
                OutputToDatabase = settings.OutputToDatabase;
                OutputNoTag = settings.OutputNoTag;
            }
            else
            {
                // Fallback to Global if settings not found
                SecondaryAddress = Global.CarrierObject.SecondaryAddress.ToString();
                Timer1 = Global.CarrierObject.Timer1.ToString();
                Timer2 = Global.CarrierObject.Timer2.ToString();
                ConnectionRetries = Global.CarrierObject.ConnectionRetries.ToString();
                ReceiveSessionTimeoutSeconds = string.IsNullOrWhiteSpace(Global.CarrierObject.ReceiveSessionTimeoutSeconds) ? "60" : Global.CarrierObject.ReceiveSessionTimeoutSeconds;
                StationId = Global.CarrierObject.StationId;
                Wakeup = Global.CarrierObject.Wakeup;
                Output723 = Global.CarrierObject.Output723;
                OutputSpirent = Global.CarrierObject.OutputSpirent;
                OutputKeyFDU = Global.CarrierObject.OutputKeyFDU;
                OutputKeyWithTag = Global.CarrierObject.OutputKeyWithTag;
                OutputTier3XML = Global.CarrierObject.OutputTier3XML;
                OutputToDatabase = Global.CarrierObject.OutputToDatabase;
                OutputNoTag = Global.CarrierObject.OutputNoTag;
                PrintCommandLine = Global.CarrierObject.PrintCommandLine;
            }

            // FileOutput always comes from Global here, replacing whatever the constructor read
            // from ConfigurationHelper; a null Global value restores the placeholder text.
            if (Global.CarrierObject.FileOutput == null)
            {
                FileOutput = "Select File Output Location";
            }
            else
            {
                FileOutput = Global.CarrierObject.FileOutput;
            }
        }

        private bool CanExecuteProcess()
        {
            // Must have a valid task selected
            if (SelectedTask == null)
            {
                return false;
            }

            // For Receive Key, protocol selection is optional
            if (SelectedTaskId == TasksEnum.ReceiveKeyFromEKM)
            {
                return true;
            }

            // For other tasks (like Read FDUs From File), protocol is required
            if (SelectedProtocol == null)
            {
                return false;
            }

            return true;
        }

        [RelayCommand(CanExecute = nameof(CanExecuteProcess))]
        private async Task Execute()
        {
            bool lockAcquired = false;
            try
            {
                
                System.Windows.Application.Current.Dispatcher.BeginInvoke(() => 
                {
                AddListboxResult("DEBUG: Worker_DoWork started");
                });
                
                // A lock held by another page is reported by owner name before trying to acquire
                // it; if acquisition still fails, the run ends without a dialog.
                if (_hardwareLockService.IsLocked())
                {
                    var owner = _hardwareLockService.GetCurrentLockOwner() ?? "Unknown";
                    System.Windows.MessageBox.Show($"The hardware is currently in use by {owner}. Please stop the operation on that page before continuing.\n\nIf the COM port seems stuck (for example after navigating away during a receive), use the COM indicator in the title bar to finish or cancel the running operation.", "Hardware In Use", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    AddListboxResult($"ERROR: Hardware is locked by {owner}");
                    return;
                }

                if (!_hardwareLockService.TryAcquireLock(HardwareLockIdentifier))
                {
                    AddListboxResult("ERROR: Failed to acquire hardware lock");
                    return;
                }

                // Set only after a successful acquire, so the finally block releases a lock this
                // method owns, including on the early returns below.
                lockAcquired = true;

                // Before starting a load, proactively look for a leftover EKMS2
                // from a prior run on the same COM port and offer to end it.
                if (SelectedTask != null && SelectedTask.Id != TasksEnum.ReceiveKeyFromEKM)
                {
                    // Stale EKMS2 processes are searched for only before tasks other than Receive
                    // Key; the currently tracked comms process Id is passed so that process is not
                    // counted as leftover.
                    var leftover = ReceivedKeyProcessorApp.Services.CommsProcessGuard.FindStaleCommsProcesses(_commsActivityService?.GetActiveProcessId(), null);
                    if (ReceivedKeyProcessorApp.Services.CommsProcessGuard.OfferCleanup(leftover, "before " + SelectedTask.Name))
                    {
                        AddListboxResult("INFO: Ended leftover EKMS2/load process(es) that were holding the COM port");
                    }
                }


                AddListboxResult("DEBUG: Execute method started");
                AddListboxResult("INFO: Hardware lock acquired by Receive Keys (MainPage)");

                // Verify the required services are available
                if (_protocolService == null)
                {
                    AddListboxResult("ERROR: _protocolService is null");
                    return;
                }
                if (_taskService == null)
                {
                    AddListboxResult("ERROR: _taskService is null");
                    return;
                }
                if (_baudRateService == null)
                {
                    AddListboxResult("ERROR: _baudRateService is null");
                    return;
                }
                if (_parsingService == null)
                {
                    AddListboxResult("ERROR: _parsingService is null");
                    return;
                }

                AddListboxResult("DEBUG: All services are non-null");
                AddListboxResult($"DEBUG: SelectedBaudRate in Execute: {SelectedBaudRate?.Num ?? "NULL"}");
                AddListboxResult($"DEBUG: OutputToDatabase: {OutputToDatabase}");

                ClearMainForm();
                ClearInputOutput();
                // CanRunExecute is cleared and CommandManager is asked to requery so bound
                // controls update while the run is in progress.
                CanRunExecute = false;
                CommandManager.InvalidateRequerySuggested();

                UIServices.SetBusyState();
                AddListboxResult("Execution Started...");

                // DoWork runs on a thread-pool thread; the progress and completion handlers are
                // raised through the UI synchronization context because the worker is started from
                // the UI thread.
                BackgroundWorker worker = new()
                {
                    WorkerReportsProgress = true
                };

                worker.DoWork += Worker_DoWork;
                worker.ProgressChanged += Worker_ProgressChanged;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                AddListboxResult("Processing...");
                worker.RunWorkerAsync();

                // Execute does not wait on the worker's completion event; it continues with the
                // XML steps once PutTaskDelay's task finishes.
                await PutTaskDelay();

                // The XML is named ~keys.xml in the output folder; the temp directory is created
                // before CheckXMLOut, which receives both locations.
                string xmlOutPath = Path.Combine(FileOutput, "~keys.xml");
                string tempPath = CreateTempDirectory();
                CheckXMLOut(xmlOutPath, tempPath);

                AddListboxResult($"DEBUG: OutputToDatabase = {OutputToDatabase}");
                if (OutputToDatabase)
                {
                    AddListboxResult("DEBUG: About to call XMLtoDatabase");
                    XMLtoDatabase();
                    AddListboxResult("DEBUG: XMLtoDatabase completed");
                }
                else
                {
                    AddListboxResult("DEBUG: Skipping database insertion - OutputToDatabase is false");
                }

                if (Output723)
                {
                    // The 723 export reads ~keys.xml from the temp directory, not from FileOutput,
                    // so it must run before ClearTempXML.
                    ExportSgmpSegmentsTo723Folders(Path.Combine(tempPath, "~keys.xml"));
                }

                ClearTempXML();

                AddListboxResult("DEBUG: Execute method completed successfully");
                CanRunExecute = true;
            }
            catch (Exception ex)
            {
                // Any exception ends the run with the message and stack trace in the list and the
                // command re-enabled; the lock is still released in finally.
                AddListboxResult("ERROR in Execute method: " + ex.Message);
                AddListboxResult("Stack trace: " + ex.StackTrace);
                CanRunExecute = true;
            }
            finally
            {
                if (lockAcquired)
                {
                    _hardwareLockService.ReleaseLock(HardwareLockIdentifier);
                    AddListboxResult("INFO: Hardware lock released by Receive Keys (MainPage)");
                }
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                
                System.Windows.Application.Current.Dispatcher.BeginInvoke(() => 
                {
                AddListboxResult("DEBUG: Worker_DoWork started");
                });
                
                // EKMS2.exe is expected next to the application; a missing file only produces a
                // warning and the process start below is still attempted, with any failure caught
                // and logged.
                string shellPath = Path.Combine(AppDirectory, @"EKMS2.exe");

                if (!File.Exists(shellPath))
                {
                    MessageBox.Show("EKMS currently not in Release Directory \n Some functions will not work as intended.",
                        "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Create a unique named event so each receive session has its own stop handle.
                // The user can cancel the current session without affecting other app modules.
                string stopEventName = $"rkpa_rx_stop_{Guid.NewGuid():N}";
                // Manual-reset and initially unsignalled: once signalled it stays set for every
                // waiter. The Guid "N" format gives 32 hex digits without hyphens, so each session
                // gets a distinct event name. The name is stored before BuildArgumentList runs.
                _rxStopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, stopEventName);
                _rxStopEventName = stopEventName;

                string arguments = BuildArgumentList();

                log.DebugFormat("Arguments for EKMS process: {0}", arguments);
                
                // The command line is built here, but the listbox is changed on the UI thread
                // through the dispatcher.
                if (PrintCommandLine)
                {
                    
                    // Update UI to display the complete command line
                    string commandLine = $"EKMS2.exe {arguments}";
                    
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(() => 
                    {
                        AddListboxResult($"Command Line: {commandLine}");
                    });
                }

                // Start the EKMS process with output capture for diagnostics
                processEkms = GetProcessToSendReceiveKey(shellPath, arguments);
                // Handlers are attached before Start, and the asynchronous line reads can only
                // begin after Start has launched the process.
                processEkms.OutputDataReceived += Ekms_OutputDataReceived;
                processEkms.ErrorDataReceived += Ekms_ErrorDataReceived;
                processEkms.Start();
                processEkms.BeginOutputReadLine();
                processEkms.BeginErrorReadLine();

                // Register the running EKMS2 session with the global indicator so
                // the user can cancel it even if they navigate to another page.
                _commsActivityService?.Start(new ReceivedKeyProcessorApp.Contracts.Services.CommsActivitySession
                {
                    Description = (SelectedTask?.Name ?? "EKMS2") + " (" + (SelectedProtocol?.Name ?? "?") + ")",
                    Process = processEkms,
                    StopEvent = _rxStopEvent,
                    CompletedCallback = OnCommsActivityCompleted
                });

                // Blocks the worker thread until EKMS2 exits, so RunWorkerCompleted fires only
                // after the external process ends or is stopped.
                processEkms.WaitForExit();
            }
            catch (Exception ex)
            {
                // Exceptions are logged at debug level and swallowed, so the worker completes with
                // no Error set in its completion arguments.
                log.Debug(ex);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports without a UserState add nothing to the list.
            if (e.UserState != null)
            {
                AddListboxResult(e.UserState.ToString());
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            // Only writes status text; CanRunExecute and the hardware lock are handled by Execute,
            // not here.
            AddListboxResult("EKMS completed task...");
            AddListboxResult("Cleaning up...");
        }

    }
}
