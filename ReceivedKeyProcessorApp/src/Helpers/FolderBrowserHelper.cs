using System.Windows;
using Microsoft.Win32;

namespace ReceivedKeyProcessorApp.Helpers;

public static class FolderBrowserHelper
{
    /// <summary>Shows the folder picker; null when the user cancels.</summary>
    public static string? BrowseForFolder(Window? owner, string title, string? initialDirectory)
    {
        var dialog = new OpenFolderDialog { Title = title };
        // A folder that no longer exists is ignored, and the picker opens at its own default
        // location.
        if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
            dialog.InitialDirectory = initialDirectory;
        return dialog.ShowDialog(owner) == true ? dialog.FolderName : null;
    }
}
