/*
 * Contract for loading, saving and resetting SettingsModel values, applying a theme with an accent
 * color, and exposing the current settings.
 */
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Contracts.Services;

public interface ISettingsService
{
    SettingsModel LoadSettings();
    
    void SaveSettings(SettingsModel settings);
    
    void ApplyTheme(AppTheme theme, AccentColor accentColor);
    
    void ResetToDefaults();

    SettingsModel Settings { get; }
}
