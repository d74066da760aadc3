using System.Windows;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Helpers;

public static class FrameExtensions
{
    /// <summary>The data context (view model) of the page the frame shows, or null.</summary>
    public static object? GetDataContext(this Frame frame) => (frame.Content as FrameworkElement)?.DataContext;

    /// <summary>Drops the frame's back history.</summary>
    public static void CleanNavigation(this Frame frame)
    {
        while (frame.CanGoBack)
        {
            frame.RemoveBackEntry();
        }
    }
}
