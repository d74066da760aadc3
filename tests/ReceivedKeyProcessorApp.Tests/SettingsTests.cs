using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using ReceivedKeyProcessorApp.ViewModels;
using ReceivedKeyProcessorApp.Views;
using Xunit;

namespace ReceivedKeyProcessorApp.Tests;

/// <summary>Settings, the log viewer and the third-party list, with the app's folders in a temp folder.</summary>
public sealed class SettingsTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test gets its own folder.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "rkpa-tests", Guid.NewGuid().ToString("N"));
    private readonly string? _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    /// <summary>
    /// TMPDIR is saved because the log viewer test changes it, and Path.GetTempPath reads it on
    /// Unix.
    /// </summary>
    private readonly string? _tmpDir = Environment.GetEnvironmentVariable("TMPDIR");

    public SettingsTests()
    {
        Directory.CreateDirectory(_folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
        Environment.SetEnvironmentVariable("TMPDIR", _tmpDir);
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void SavedSettingsAreLoadedByANewService()
    {
        var service = new SettingsService(new ThemeService());
        var settings = service.Settings;
        settings.Theme = AppTheme.Dark;
        settings.AccentColor = AccentColor.Teal;
        settings.StationId = "Bench2";
        settings.Timer1 = 2500;
        service.SaveSettings(settings);

        var loaded = new SettingsService(new ThemeService()).Settings;
        Assert.Equal((AppTheme.Dark, AccentColor.Teal, "Bench2", 2500), (loaded.Theme, loaded.AccentColor, loaded.StationId, loaded.Timer1));
    }

    [Fact]
    public void ResetApplicationSettingsBringsAChangedValueBackToItsDefault()
    {
        var service = new SettingsService(new ThemeService());
        service.Settings.ConnectionRetries = 3;
        service.SaveSettings(service.Settings);
        var viewModel = new SettingsViewModel(new ThemeService(), service);

        viewModel.ResetApplicationSettingsCommand.Execute(null);

        // 20 is the default retry count. The second assertion checks that the reset was also
        // saved.
        Assert.Equal(20, viewModel.Settings.ConnectionRetries);
        Assert.Equal(20, new SettingsService(new ThemeService()).Settings.ConnectionRetries);
    }

    [Fact]
    public void LogViewerShowsTheLinesOfTheLogFile()
    {
        // The log service looks for ReceivedKeyProcessorApp/AppLog.log under the temp path, so
        // TMPDIR points that path into the test folder.
        Environment.SetEnvironmentVariable("TMPDIR", _folder);
        Directory.CreateDirectory(Path.Combine(_folder, "ReceivedKeyProcessorApp"));
        var logFile = Path.Combine(_folder, "ReceivedKeyProcessorApp", "AppLog.log");
        // The writer stays open with FileShare.Read. The viewer therefore has to read a log that
        // is still held for writing.
        using var writer = new StreamWriter(new FileStream(logFile, FileMode.Create, FileAccess.Write, FileShare.Read));
        writer.WriteLine("2026-01-01 10:00:00 [INFO] Startup - one");
        writer.WriteLine("2026-01-01 10:00:01 [INFO] Startup - two");
        // Without the flush, the lines could still sit in the writer's buffer when the viewer
        // reads the file.
        writer.Flush();

        var viewModel = new LogViewerViewModel(new MainOutputLogService());

        Assert.Equal(new[] { "2026-01-01 10:00:00 [INFO] Startup - one", "2026-01-01 10:00:01 [INFO] Startup - two" }, viewModel.LogFileLines);
    }

    [Fact]
    public void ThirdPartyViewModelListsThePackagesOfTheCommandLine()
    {
        var components = new ThirdPartyViewModel().Components;

        Assert.Equal(17, components.Count);
        Assert.Equal("CommunityToolkit.Mvvm 8.3.2 MIT", $"{components[0].Package} {components[0].Version} {components[0].License}");
        Assert.Equal("xunit.runner.visualstudio 2.8.2 Apache-2.0", $"{components[^1].Package} {components[^1].Version} {components[^1].License}");
        // Every license text has to contain its component's author.
        Assert.All(components, c => Assert.Contains(c.Author, c.LicenseText));
    }
}
