/*
 * Keeps one SettingsModel in memory, backed by a JSON file under the user's roaming
 * application-data folder. The constructor fixes the path, creates its folder and loads once.
 * Settings then serves the cached model, SaveSettings writes the file and swaps the cache, and
 * ResetToDefaults rebuilds the defaults and saves them. Read, write and theme failures are caught
 * and dropped.
 */
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Models;
using System.IO;
using System.Text.Json;

namespace ReceivedKeyProcessorApp.Services;

public class SettingsService : ISettingsService
{
    private readonly string _settingsFilePath;
    private readonly IThemeService _themeService;
    /// <summary>
    /// Starts as an empty model, so if no settings file exists at construction, this instance is
    /// what Settings returns rather than GetDefaultSettings.
    /// </summary>
    private SettingsModel _currentSettings = new();

    public SettingsService(IThemeService themeService)
    {
        _themeService = themeService;
        string appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        string appFolder = "ReceiveKeyProcessingUtility";
        _settingsFilePath = System.IO.Path.Combine(appDataPath, appFolder, "settings.json");

        // Creating the folder up front lets SaveSettings write without a missing-directory error;
        // the call does nothing when the folder already exists.
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_settingsFilePath) ?? ".");
        LoadSettings();
    }

    public SettingsModel Settings => _currentSettings;

    public SettingsModel LoadSettings()
    {
        try
        {
            if (System.IO.File.Exists(_settingsFilePath))
            {
                var json = System.IO.File.ReadAllText(_settingsFilePath);
                _currentSettings = System.Text.Json.JsonSerializer.Deserialize<SettingsModel>(json)!;
            }
        }
        catch (System.Exception)
        {
        }

        // This is reached after a missing file or a failed read with the previous value intact.
        // Defaults replace it only when the file deserializes to null, such as a file holding the
        // JSON literal null.
        if (_currentSettings == null)
        {
            _currentSettings = GetDefaultSettings();
        }

        return _currentSettings;
    }

    public void SaveSettings(SettingsModel settings)
    {
        try
        {
            var json = System.Text.Json.JsonSerializer.Serialize(settings, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
            System.IO.File.WriteAllText(_settingsFilePath, json);
            // The cache changes only after the write succeeds, so a failed save leaves the earlier
            // settings in memory.
            _currentSettings = settings;
        }
        catch (System.Exception)
        {
        }
    }

    public void ApplyTheme(AppTheme theme, AccentColor accentColor)
    {
        try
        {
            // This only hands the choice to the theme service; nothing is stored, so persisting it
            // is left to SaveSettings.
            _themeService.SetTheme(theme, accentColor);
        }
        catch (System.Exception)
        {
        }
    }

    public void ResetToDefaults()
    {
        // The cache is set before saving, so the defaults are in effect in memory even if writing
        // them fails.
        _currentSettings = GetDefaultSettings();
        SaveSettings(_currentSettings);
    }

    private SettingsModel GetDefaultSettings()
    {
        return new SettingsModel
        {
            Theme = AppTheme.Light,
            AccentColor = AccentColor.Blue,
            CreateShortTitlePanelColor = AccentColor.Blue,
            FontSize = FontSize.Medium,
            DefaultProtocol = "DS-101",
            DefaultOutputPath = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "RKPA", "Output"),
            AutoSaveEnabled = true,
            AutoSaveInterval = 5,
            DebugMode = false,
            RememberWindowSize = true,
            WindowWidth = 900,
            WindowHeight = 605,
            StartupPage = "Main",
            SecondaryAddress = 255,
            Timer1 = 1000,
            Timer2 = 1000,
            ConnectionRetries = 20,
            ReceiveSessionTimeoutSeconds = 60,
            StationId = "T3Comms",
            Wakeup = false,
            PrintCommandLine = false,
            Output723 = false,
            OutputSpirent = false,
            OutputKeyFDU = false,
            OutputKeyWithTag = false,
            OutputTier3XML = false,
            OutputToDatabase = true,
            OutputNoTag = false,
            SessionTimeout = 30,
            ClearClipboardOnExit = false,
            LogRetentionDays = 7,

            // MIDS-JTRS Key Management defaults
            MidsJtrsDefaultKeyFunction = "0x0C",
            MidsJtrsDefaultClassification = "0x0A",
            MidsJtrsDefaultCompartment = "0xFF",
            MidsJtrsDefaultCEAAffiliation = "0xA2",
            MidsJtrsDefaultCryptoPeriod = "0x00",
            MidsJtrsDefaultControlMethod = "0x02",
            MidsJtrsDefaultUpdateMethod = "0x00",
            MidsJtrsDefaultUpdateRule = "0x00",
        };
    }
}
