using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// Send Keys page: the fill protocol (DS-101 when both flags are false, RS-232 or DS-102), stored
/// as the DefaultProtocol setting, and the reset of each parameter group to the SettingsModel
/// defaults.
/// </summary>
public partial class SendKeysViewModel : ObservableObject
{
    private readonly ISettingsService _settingsService;

    [ObservableProperty]
    private bool _useRS232;

    [ObservableProperty]
    private bool _useDS102;

    public SendKeysViewModel(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public ObservableCollection<string> ListboxResults { get; } = new();

    private string ProtocolName => UseRS232 ? "RS-232" : UseDS102 ? "DS-102" : "DS-101";

    private void SelectProtocol(string name)
    {
        UseRS232 = name == "RS-232";
        UseDS102 = name == "DS-102";
    }

    public void AfterViewLoaded()
    {
        SelectProtocol(_settingsService.LoadSettings().DefaultProtocol);
        ListboxResults.Add($"Send Keys ready. Protocol: {ProtocolName}");
    }

    /// <summary>
    /// The page starts no background work, so there is nothing to stop.
    /// </summary>
    public void Cleanup()
    {
    }

    public void SaveAllSettings()
    {
        var settings = _settingsService.LoadSettings();
        settings.DefaultProtocol = ProtocolName;
        _settingsService.SaveSettings(settings);
    }

    /// <summary>
    /// Restores the protocol and the communication parameters that MainViewModel stores
    /// (secondary address, timers, retries, session timeout, station ID, wakeup, print command
    /// line) to their SettingsModel defaults and saves them.
    /// </summary>
    [RelayCommand]
    private void ResetCommunicationParameters()
    {
        var defaults = new SettingsModel();
        var settings = _settingsService.LoadSettings();
        settings.DefaultProtocol = defaults.DefaultProtocol;
        settings.SecondaryAddress = defaults.SecondaryAddress;
        settings.Timer1 = defaults.Timer1;
        settings.Timer2 = defaults.Timer2;
        settings.ConnectionRetries = defaults.ConnectionRetries;
        settings.ReceiveSessionTimeoutSeconds = defaults.ReceiveSessionTimeoutSeconds;
        settings.StationId = defaults.StationId;
        settings.Wakeup = defaults.Wakeup;
        settings.PrintCommandLine = defaults.PrintCommandLine;
        _settingsService.SaveSettings(settings);
        SelectProtocol(defaults.DefaultProtocol);
        ListboxResults.Add($"Communication Parameters reset to defaults. Protocol: {ProtocolName}");
    }

    // The FDU, time and mission data groups hold no stored setting, so their resets only report.
    [RelayCommand]
    private void ResetFduParameters() => ListboxResults.Add("FDU Parameters reset to defaults (no stored settings).");

    [RelayCommand]
    private void ResetTimeOperations() => ListboxResults.Add("Time Operations reset to defaults (no stored settings).");

    [RelayCommand]
    private void ResetMissionDataParameters() => ListboxResults.Add("Mission Data Parameters reset to defaults (no stored settings).");
}
