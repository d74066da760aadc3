using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;
using Xunit;

namespace ReceivedKeyProcessorApp.Tests;

public sealed class SendKeysTests : IDisposable
{
    private sealed class NoThemeService : IThemeService
    {
        public void SetTheme(AppTheme theme, AccentColor accent) { }
        public AppTheme GetCurrentTheme() => AppTheme.Light;
        public AccentColor GetCurrentAccent() => AccentColor.Blue;
        public void ToggleTheme() { }
        public void SetAccent(AccentColor accent) { }
    }

    private readonly string _folder = Directory.CreateTempSubdirectory("rkpa-sendkeys-").FullName;
    /// <summary>
    /// The old value is kept so Dispose can put it back, because environment variables are
    /// process-wide.
    /// </summary>
    private readonly string? _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    /// <summary>
    /// On Unix, .NET derives the application-data folder from XDG_CONFIG_HOME, so the settings are
    /// written under the temp folder.
    /// </summary>
    public SendKeysTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
        // The delete is recursive because the settings service creates its own subfolders and
        // files.
        Directory.Delete(_folder, true);
    }

    private static SendKeysViewModel NewViewModel() => new(new SettingsService(new NoThemeService()));

    [Fact]
    public void ProtocolChoiceIsKeptAcrossARestart()
    {
        var page = NewViewModel();
        page.AfterViewLoaded();
        page.UseRS232 = true;
        page.Cleanup();
        page.SaveAllSettings();

        var restarted = NewViewModel();
        restarted.AfterViewLoaded();

        Assert.True(restarted.UseRS232);
        Assert.False(restarted.UseDS102);
        // After loading, the page shows a single result line, and that line names the restored
        // protocol.
        Assert.Contains("RS-232", restarted.ListboxResults.Single());
    }

    [Fact]
    public void ResetCommunicationParametersRestoresTheDefaultProtocolAndTimers()
    {
        var service = new SettingsService(new NoThemeService());
        var settings = service.LoadSettings();
        settings.DefaultProtocol = "DS-102";
        settings.Timer1 = 5;
        service.SaveSettings(settings);
        var page = new SendKeysViewModel(service);
        page.AfterViewLoaded();
        Assert.True(page.UseDS102);

        page.ResetCommunicationParametersCommand.Execute(null);

        // After a reset, neither flag is set, which leaves the default DS-101.
        Assert.False(page.UseRS232 || page.UseDS102);
        var stored = new SettingsService(new NoThemeService()).LoadSettings();
        // A fresh service reads the file to confirm that the reset was saved and not only applied
        // in memory.
        Assert.Equal(("DS-101", 1000), (stored.DefaultProtocol, stored.Timer1));
        Assert.Contains("Communication Parameters", page.ListboxResults.Last());
    }
}
