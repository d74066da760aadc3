using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Contracts.Services;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// ViewModel for the LogViewerPage: the output shared by the pages and the lines of the log4net
/// file that App writes.
/// </summary>
public partial class LogViewerViewModel : ObservableObject
{
    private readonly IMainOutputLogService _outputLog;

    [ObservableProperty]
    private string[] logFileLines = Array.Empty<string>();

    public LogViewerViewModel(IMainOutputLogService outputLog)
    {
        _outputLog = outputLog;
        Refresh();
    }

    /// <summary>
    /// The file that App.ConfigureLog4net sets up: %TEMP%\ReceivedKeyProcessorApp\AppLog.log.
    /// </summary>
    public string LogFilePath { get; } = Path.Combine(Path.GetTempPath(), "ReceivedKeyProcessorApp", "AppLog.log");

    public ObservableCollection<string> OutputLines => _outputLog.Lines;

    /// <summary>
    /// Reads the log file again. log4net keeps it open for writing, so it is opened with write
    /// sharing allowed.
    /// </summary>
    [RelayCommand]
    private void Refresh()
    {
        if (!File.Exists(LogFilePath))
        {
            LogFileLines = new[] { "No log file yet: " + LogFilePath };
            return;
        }

        try
        {
            using var stream = new FileStream(LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(stream);
            var lines = new List<string>();
            while (reader.ReadLine() is { } line)
            {
                lines.Add(line);
            }
            LogFileLines = lines.ToArray();
        }
        catch (IOException ex)
        {
            LogFileLines = new[] { ex.Message };
        }
    }

    /// <summary>
    /// Empties the shared output and the lines shown from the file; the file itself is kept.
    /// </summary>
    [RelayCommand]
    private void Clear()
    {
        _outputLog.Clear();
        LogFileLines = Array.Empty<string>();
    }
}
