using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// ViewModel for the SettingsPage: each group of the page resets its part of the settings to the
/// defaults that a new SettingsModel holds.
/// </summary>
public partial class SettingsViewModel : ObservableObject
{
    private readonly IThemeService _themeService;
    private readonly ISettingsService _settingsService;

    public SettingsViewModel(IThemeService themeService, ISettingsService settingsService)
    {
        _themeService = themeService;
        _settingsService = settingsService;
    }

    /// <summary>
    /// The settings in use, shown by the page; raised again after each reset.
    /// </summary>
    public SettingsModel Settings => _settingsService.Settings;

    /// <summary>
    /// Applies the default theme and accent and saves them; the other settings stay as they are.
    /// </summary>
    [RelayCommand]
    private void ResetThemeSettings()
    {
        var defaults = new SettingsModel();
        _themeService.SetTheme(defaults.Theme, defaults.AccentColor);

        var settings = _settingsService.Settings;
        settings.Theme = defaults.Theme;
        settings.AccentColor = defaults.AccentColor;
        _settingsService.SaveSettings(settings);
        OnPropertyChanged(nameof(Settings));
    }

    [RelayCommand]
    private void ResetApplicationSettings()
    {
        _settingsService.ResetToDefaults();
        OnPropertyChanged(nameof(Settings));
    }
}
