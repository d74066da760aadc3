using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// File selection dialog: one file path chosen per named entry; OK closes the dialog with the
/// entries that have a path.
/// </summary>
public partial class FileSelectionDialogViewModel : ObservableObject
{
    private Window? _dialog;

    public ObservableCollection<FileAssignment> Files { get; } = new();

    public FileSelectionDialogViewModel(params string[] names)
    {
        foreach (var name in names) Files.Add(new FileAssignment { Name = name });
    }

    public void SetDialog(Window dialog) => _dialog = dialog;

    /// <summary>Entry name → chosen file path, for the entries that have one.</summary>
    public Dictionary<string, string> GetFileAssignments() =>
        Files.Where(f => f.FilePath.Length > 0).ToDictionary(f => f.Name, f => f.FilePath);

    [RelayCommand]
    private void Browse(FileAssignment file)
    {
        var dialog = new OpenFileDialog { Title = "Select " + file.Name };
        if (dialog.ShowDialog(_dialog) == true) file.FilePath = dialog.FileName;
    }

    [RelayCommand]
    private void Ok() => _dialog!.DialogResult = true;

    [RelayCommand]
    private void Cancel() => _dialog!.DialogResult = false;

    /// <summary>One named entry and its chosen file.</summary>
    public partial class FileAssignment : ObservableObject
    {
        public string Name { get; init; } = string.Empty;

        [ObservableProperty]
        private string _filePath = string.Empty;
    }
}
