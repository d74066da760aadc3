using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Properties;
using ReceivedKeyProcessorApp.Views;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// Provides a shell view model with navigation support and menu command handling.
/// </summary>
/// <remarks>The ShellViewModel manages navigation and menu logic for an application shell that uses hamburger
/// menus. It exposes menu collections, selection properties, and commands for navigation, opening/closing the hamburger
/// pane, and responding to menu item selections. The class is intended to be used as the main view model for a shell
/// window built with CommunityToolkit.Mvvm and the MahApps.Metro hamburger menu control.</remarks>
public class ShellViewModel : ObservableObject   // ✅ INotifyPropertyChanged (via ObservableObject)
{
    // 🔹 Services (dependencies)
    private readonly INavigationService _navigationService;
    private readonly ICommsActivityService? _commsActivityService;

    // 🔹 Backing fields (MUST exist)
    private HamburgerMenuItem _selectedMenuItem;                       // ✅ Backing field (required)
    private HamburgerMenuItem _selectedOptionsMenuItem;                // ✅ Backing field (required)
    private RelayCommand? _goBackCommand;                              // ✅ Lazy command assigned to GoBackCommand
    private ICommand? _menuItemInvokedCommand;                         // ✅ Required for the menu command
    private ICommand? _optionsMenuItemInvokedCommand;                  // ✅ Required for the options command
    private ICommand? _loadedCommand;                                  // ✅ Required for Loaded behavior
    private ICommand? _unloadedCommand;                                // ✅ Required for Unloaded behavior
    private ICommand? _showAboutCommand;                               // ✅ Required for About behavior
    private RelayCommand? _commsDoneCommand;
    private RelayCommand? _commsCancelCommand;

    private bool _commsActive;
    private string _commsDescription = "";
    private bool _commsCanDone;
    private string _commsStatusText = "";

    // 🔹 Comms activity status (toolbar)
    public bool CommsActive
    {
        get => _commsActive;
        set => SetProperty(ref _commsActive, value);
    }

    public string CommsDescription
    {
        get => _commsDescription;
        set => SetProperty(ref _commsDescription, value);
    }

    public bool CommsCanDone
    {
        get => _commsCanDone;
        set => SetProperty(ref _commsCanDone, value);
    }

    // 🔹 Static "COM port" indicator shown in the Options menu (master + details) while active
    private readonly HamburgerMenuItem _commsLedItem = new HamburgerMenuItem { Label = "COM port activity" }; // Header only, no TargetPageType

    public string CommsStatusText
    {
        get => _commsStatusText;
        set => SetProperty(ref _commsStatusText, value);
    }

    // 🔹 Collections (MUST be HamburgerMenuItem for sub-items to show)
    public ObservableCollection<HamburgerMenuItem> MenuItems { get; } = new ObservableCollection<HamburgerMenuItem>();        // ✅ Must be HamburgerMenuItem to allow sub-items
    public ObservableCollection<HamburgerMenuItem> OptionsItems { get; } = new ObservableCollection<HamburgerMenuItem>();     // ✅ Must be HamburgerMenuItem

    // 🔹 Selected menu item (MUST be HamburgerMenuItem for sub-items to show)
    public HamburgerMenuItem SelectedMenuItem                              // ✅ Must match collection type
    {
        get => _selectedMenuItem;
        set => SetProperty(ref _selectedMenuItem, value);
    }

    // 🔹 Selected options item (MUST be HamburgerMenuItem)
    public HamburgerMenuItem SelectedOptionsMenuItem                       // ✅ Must match collection type
    {
        get => _selectedOptionsMenuItem;
        set => SetProperty(ref _selectedOptionsMenuItem, value);
    }

    // 🔹 Go Back command (simple RelayCommand is sufficient here)
    public RelayCommand GoBackCommand =>
        _goBackCommand ??= new RelayCommand(OnGoBack, CanGoBack);

    // 🔹 Menu invoke command
    public ICommand MenuItemInvokedCommand =>
        _menuItemInvokedCommand ??= new RelayCommand(OnMenuItemInvoked, () => true);

    // 🔹 Options invoke command
    public ICommand OptionsMenuItemInvokedCommand =>
        _optionsMenuItemInvokedCommand ??= new RelayCommand(OnOptionsMenuItemInvoked);

    // 🔹 Loaded handler
    public ICommand LoadedCommand =>
        _loadedCommand ??= new RelayCommand(OnLoaded);

    // 🔹 Unloaded handler
    public ICommand UnloadedCommand =>
        _unloadedCommand ??= new RelayCommand(OnUnloaded);

    // 🔹 About command
    public ICommand ShowAboutCommand =>
        _showAboutCommand ??= new RelayCommand(OnShowAbout);

    public RelayCommand CommsDoneCommand =>
        _commsDoneCommand ??= new RelayCommand(OnCommsDone);

    public RelayCommand CommsCancelCommand =>
        _commsCancelCommand ??= new RelayCommand(OnCommsCancel);

    /// <summary>
    /// Initializes a new instance of the ShellViewModel class with the specified navigation service.
    /// </summary>
    /// <remarks>This constructor is intended for use in application shells that require navigation support,
    /// such as desktop applications or custom UI frameworks. Ensure that the provided navigation service implements the
    /// required navigation logic before passing it to the view model.</remarks>
    /// <param name="navigationService">The service responsible for handling navigation actions within the application. Cannot be null.</param>
    public ShellViewModel(INavigationService navigationService, ISettingsService settingsService = null, ICommsActivityService commsActivityService = null)
    {
        _navigationService = navigationService;                             // ✅ Inject nav service
        _commsActivityService = commsActivityService;
        if (_commsActivityService != null)
        {
            _commsActivityService.StateChanged += OnCommsStateChanged;
            // The first read happens right away so the shell reflects activity that was already
            // running when it was built. This touches only OptionsItems, so it may run before
            // MenuItems is filled.
            UpdateCommsState();
        }

        // Add menu items with thumbnails + target pages (for main content shell page)
        var homeItem = CreateImageMenuItem(Resources.ShellMainPage, "pack://application:,,,/images/arrows_sm_white.png", typeof(MainViewModel));
        var missionItem = CreateImageMenuItem(Resources.ShellMissionPlanPage, "pack://application:,,,/images/play_sm.png", typeof(MissionPlanViewModel));
        var dbItem = CreateImageMenuItem(Resources.ShellDatabasePage, "pack://application:,,,/images/database_sm.png", typeof(DatabaseViewModel));
        var twoPagerItem = CreateImageMenuItem("8727 FDU Viewer",  "pack://application:,,,/images/two_pager.png", typeof(FDUViewerViewModel));
        var sendKeysItem = CreateImageMenuItem("Send Keys", "pack://application:,,,/images/send.png", typeof(SendKeysViewModel));
        var testKeyGenItem = CreateImageMenuItem("Test Key Generation", "pack://application:,,,/images/vpn_key_white.png", typeof(TestKeyGenerationViewModel));
        var uPhilRoundTripItem = CreateImageMenuItem("UPhil Round Trip", "pack://application:,,,/images/compare.png", typeof(UPhilRoundTripViewModel));
        var ecuManagerItem = CreateImageMenuItem("ECU Manager", "pack://application:,,,/images/ecu_manager_dark.png", typeof(EcuManagerViewModel));
        var soiManagerItem = CreateImageMenuItem("SOI Manager", "pack://application:,,,/images/soi_manager_dark.png", typeof(SoiManagerViewModel));
        var settingsItem = CreateImageMenuItem("Settings", "pack://application:,,,/images/settings_sm.png", typeof(SettingsViewModel));
        var logViewerItem = CreateImageMenuItem("Log Viewer", "pack://application:,,,/images/history_log_sm_white.png", typeof(LogViewerViewModel));
        var aboutItem = CreateImageMenuItem("About", "pack://application:,,,/images/info_white_sm.png", typeof(AboutViewModel));

        // Items appear in the order they are added here. Log Viewer comes before Settings even
        // though it is created after it.
        MenuItems.Add(homeItem);
        MenuItems.Add(missionItem);
        MenuItems.Add(dbItem);
        MenuItems.Add(twoPagerItem);
        MenuItems.Add(sendKeysItem);
        MenuItems.Add(testKeyGenItem);
        MenuItems.Add(uPhilRoundTripItem);
        MenuItems.Add(ecuManagerItem);
        MenuItems.Add(soiManagerItem);
        MenuItems.Add(logViewerItem);
        MenuItems.Add(settingsItem);
        MenuItems.Add(aboutItem);
    }

    // Helper method to create menu items with thumbnails and target pages
    private static HamburgerMenuImageItem CreateImageMenuItem(string label, string thumbnailUri, Type targetPageType)
    {
        var item = new HamburgerMenuImageItem
        {
            Label = label,
            TargetPageType = targetPageType
        };

        // Safely load image — falls back to no thumbnail if file is missing
        try
        {
            // Any failure to build the image is ignored. The item is still returned with its label
            // and target, just without a thumbnail.
            item.Thumbnail = new BitmapImage(new Uri(thumbnailUri));
        }
        catch (Exception)
        {
            // Image file missing — show menu item without thumbnail
        }

        return item;
    }

    private void OnCommsStateChanged(object sender, EventArgs e)
    {
        var app = System.Windows.Application.Current;
        if (app == null)
        {
            // With no Application, as when the view model is built outside a running WPF app,
            // there is no dispatcher, so the update runs on the caller's thread.
            UpdateCommsState();
            return;
        }
        // BeginInvoke queues the update on the UI thread because OptionsItems and the bound
        // properties belong to the UI, and StateChanged may be raised from another thread. The
        // update runs later and reads the service state as it is then, not as it was when the
        // event fired.
        app.Dispatcher.BeginInvoke(new Action(UpdateCommsState));
    }

    private void UpdateCommsState()
    {
        if (_commsActivityService == null)
        {
            return;
        }
        CommsActive = _commsActivityService.IsActive;
        // A null description is stored as "" so bindings and the empty check at the next lines see
        // a single value.
        CommsDescription = _commsActivityService.Description ?? "";
        CommsCanDone = _commsActivityService.CanSignalDone;
        // For example, an empty description gives "COM port activity in progress", and "upload"
        // gives "COM: upload".
        CommsStatusText = string.IsNullOrEmpty(CommsDescription) ? "COM port activity in progress" : "COM: " + CommsDescription;

        // Keep the Options menu header text updated.
        _commsLedItem.Label = CommsStatusText;
        // The same _commsLedItem instance is added and removed, so this check keeps it from being
        // listed twice when several state changes arrive while activity stays on.
        bool inOptions = OptionsItems.Contains(_commsLedItem);
        if (CommsActive && !inOptions)
        {
            OptionsItems.Add(_commsLedItem);   // show while activity in progress (master + details)
        }
        else if (!CommsActive && inOptions)
        {
            OptionsItems.Remove(_commsLedItem);
        }
    }

    private void OnCommsDone()
    {
        // With no service this call does nothing.
        _commsActivityService?.TrySignalDone();
    }

    private void OnCommsCancel()
    {
        // Without a service, or when no activity is running, there is nothing to stop and no
        // prompt is shown.
        if (_commsActivityService == null || !_commsActivityService.IsActive)
        {
            return;
        }
        // The default button is No, so pressing Enter keeps the activity running. A null
        // Description joins as empty text in the prompt.
        var result = MessageBox.Show(
            "Stop " + _commsActivityService.Description + " now?\n\nThe process will be killed; any data in progress may be lost.",
            "Cancel COM Port Activity",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning,
            MessageBoxResult.No);
        if (result == MessageBoxResult.Yes)
        {
            _commsActivityService.TryCancel();
        }
    }

    // 🔹 Loaded logic
    private void OnLoaded()
    {
        // The handler is attached once per Loaded. It stays attached until Unloaded detaches it,
        // so the two must stay paired.
        _navigationService.Navigated += OnNavigated;
    }

    // 🔹 Unloaded logic
    private void OnUnloaded()
    {
        _navigationService.Navigated -= OnNavigated;
    }

    // 🔁 OnNavigated handler
    private void OnNavigated(object? sender, string viewModelName)
    {
        // Pages are matched by the full type name the navigation service reports. Items with no
        // TargetPageType are skipped, and if nothing matches, the current selection stays as it
        // is.
        var item = MenuItems
            .FirstOrDefault(i => viewModelName == i.TargetPageType?.FullName); // ✅ TargetPageType comparison

        if (item is not null)
        {
            SelectedMenuItem = item;                                          // ✅ Updates selection
        }

        GoBackCommand.NotifyCanExecuteChanged();
    }

    // 🔹 Go Back methods
    private bool CanGoBack() => _navigationService.CanGoBack;                // ✅ Nav service check
    private void OnGoBack() => _navigationService.GoBack();                  // ✅ Nav back logic

    // 🔹 Menu invoked logic
    private void OnMenuItemInvoked()
    {
        // Labels are compared as literal text. "About" opens a dialog rather than navigating to
        // AboutViewModel, so renaming either label changes this behaviour.
        if (SelectedMenuItem?.Label == "About")
        {
            OnShowAbout();  // Opens AboutWindow
            return;
        }
        if (SelectedMenuItem?.Label == "Settings")
        {
            OnShowSettings();  // Navigates to SettingsViewModel
            return;
        }

        NavigateTo(SelectedMenuItem?.TargetPageType);  // ✅ Navigate using target type
    }

    // 🔹 Options menu invoked logic
    private void OnOptionsMenuItemInvoked()
    {
        if (SelectedOptionsMenuItem?.Label == "About")
        {
            OnShowAbout();
            return;
        }
        if (SelectedOptionsMenuItem?.Label == "Settings")
        {
            OnShowSettings();
            return;
        }
        // The COM port indicator has no TargetPageType, so invoking it reaches NavigateTo with
        // null and does nothing.
        NavigateTo(SelectedOptionsMenuItem?.TargetPageType);  // ✅ Navigate using target type
    }

    // 🔹 Navigate helper
    private void NavigateTo(Type? targetViewModel)
    {
        if (targetViewModel is not null)
        {
            // NavigateTo identifies pages by full type name, the same key that OnNavigated matches
            // on.
            _navigationService.NavigateTo(targetViewModel.FullName!); // ✅ Navigate using nav service
        }
    }

    // 🔹 Show About window
    private void OnShowAbout()
    {
        Window aboutWindow = new AboutWindow();
        // Owning the dialog by the main window keeps it centred over and in front of the shell.
        // ShowDialog blocks until it closes.
        aboutWindow.Owner = System.Windows.Application.Current.MainWindow;
        aboutWindow.ShowDialog();
    }

    // 🔹 Show Settings view model.
    private void OnShowSettings()
    {
        _navigationService.NavigateTo(typeof(SettingsViewModel).FullName!); // ✅ Navigate using nav service
    }
}
