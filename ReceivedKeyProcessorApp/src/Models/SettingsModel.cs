namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// The user's preferences, stored as JSON by SettingsService. The initial values are the defaults.
/// </summary>
public class SettingsModel
{
    public AppTheme Theme { get; set; } = AppTheme.Light;
    public AccentColor AccentColor { get; set; } = AccentColor.Blue;
    public AccentColor CreateShortTitlePanelColor { get; set; } = AccentColor.Blue;
    public FontSize FontSize { get; set; } = FontSize.Medium;

    public string DefaultProtocol { get; set; } = "DS-101";
    /// <summary>
    /// Resolved under the current user's local application data each time a SettingsModel is built,
    /// so a saved path replaces it.
    /// </summary>
    public string DefaultOutputPath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RKPA", "Output");
    public string? DatabasePath { get; set; }
    /// <summary>
    /// ApplicationHostService appends "ViewModel" to this value. An empty value falls back to
    /// MainViewModel.
    /// </summary>
    public string StartupPage { get; set; } = "Main";

    public bool AutoSaveEnabled { get; set; } = true;
    public int AutoSaveInterval { get; set; } = 5;
    public bool DebugMode { get; set; }
    public bool RememberWindowSize { get; set; } = true;
    public double WindowWidth { get; set; } = 900;
    public double WindowHeight { get; set; } = 605;
    public int SessionTimeout { get; set; } = 30;
    public bool ClearClipboardOnExit { get; set; }
    public int LogRetentionDays { get; set; } = 7;

    // Communication parameters
    public int SecondaryAddress { get; set; } = 255;
    public int Timer1 { get; set; } = 1000;
    public int Timer2 { get; set; } = 1000;
    public int ConnectionRetries { get; set; } = 20;
    public int ReceiveSessionTimeoutSeconds { get; set; } = 60;
    public string StationId { get; set; } = "T3Comms";
    public bool Wakeup { get; set; }
    public bool PrintCommandLine { get; set; }

    // Output options
    public bool Output723 { get; set; }
    public bool OutputSpirent { get; set; }
    public bool OutputKeyFDU { get; set; }
    public bool OutputKeyWithTag { get; set; }
    public bool OutputTier3XML { get; set; }
    public bool OutputToDatabase { get; set; } = true;
    public bool OutputNoTag { get; set; }

    // MIDS-JTRS Key Management defaults
    public string MidsJtrsDefaultKeyFunction { get; set; } = "0x0C";
    /// <summary>
    /// These defaults are hex text such as "0x0C", not numbers. Whatever reads them has to parse
    /// the "0x" form.
    /// </summary>
    public string MidsJtrsDefaultClassification { get; set; } = "0x0A";
    public string MidsJtrsDefaultCompartment { get; set; } = "0xFF";
    public string MidsJtrsDefaultCEAAffiliation { get; set; } = "0xA2";
    public string MidsJtrsDefaultWaveformAffiliation { get; set; } = string.Empty;
    public string MidsJtrsDefaultKeySlotReferenceId { get; set; } = string.Empty;
    public string MidsJtrsDefaultCryptoPeriod { get; set; } = "0x00";
    public string MidsJtrsDefaultControlMethod { get; set; } = "0x02";
    public string MidsJtrsDefaultUpdateMethod { get; set; } = "0x00";
    public string MidsJtrsDefaultUpdateRule { get; set; } = "0x00";
}
