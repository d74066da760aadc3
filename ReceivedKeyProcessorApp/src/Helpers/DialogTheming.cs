/*
 * Recolors a dialog window and everything in its visual tree for light or dark mode. Apply reads
 * the theme from the app's settings service, sets the window's own background and foreground, and
 * then walks the visual tree twice: once right away and again when the window raises Loaded, since
 * template children may not exist until the window loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp.Helpers;

/// <summary>
/// Provides manual theme application for dialog windows.
/// </summary>
public static class DialogTheming
{
    private static readonly Brush DarkBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 45, 48));
    private static readonly Brush DarkControlBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
    private static readonly Brush DarkBorder = new SolidColorBrush(System.Windows.Media.Color.FromRgb(63, 63, 70));
    private static readonly Brush LightBackground = Brushes.White;
    private static readonly Brush LightControlBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240));
    private static readonly Brush LightBorder = new SolidColorBrush(System.Windows.Media.Color.FromRgb(208, 208, 208));

    /// <summary>Applies the current theme to a window.</summary>
    public static void Apply(Window window)
    {
        var settingsService = ((App)System.Windows.Application.Current).GetService<ReceivedKeyProcessorApp.Contracts.Services.ISettingsService>();
        var theme = settingsService?.Settings?.Theme;
        // If the service or its settings are missing, theme is null, and GetValueOrDefault
        // compares the enum's default value instead.
        var isDark = theme.GetValueOrDefault() == Models.AppTheme.Dark;

        window.Background = isDark ? DarkBackground : LightBackground;
        window.Foreground = isDark ? Brushes.White : Brushes.Black;

        ApplyToTree(window, isDark);

        // isDark is captured now, so a theme change after Apply is not picked up on Load. Each
        // call to Apply adds one more handler.
        window.Loaded += (_, _) => ApplyToTree(window, isDark);
    }

    private static void ApplyToTree(DependencyObject root, bool isDark)
    {
        var fg = isDark ? Brushes.White : Brushes.Black;
        var border = isDark ? DarkBorder : LightBorder;
        var controlBg = isDark ? DarkControlBackground : LightControlBackground;

        var childCount = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < childCount; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);

            // Recursion runs before the type switch, so descendants are colored before their
            // parent. Only the listed control types are touched; other elements, such as buttons,
            // keep their colors.
            ApplyToTree(child, isDark);

            switch (child)
            {
                case TextBlock tb:
                    tb.Foreground = fg;
                    break;
                case CheckBox cb:
                    cb.Foreground = fg;
                    break;
                case RadioButton rb:
                    rb.Foreground = fg;
                    break;
                case ComboBox combo:
                    combo.Foreground = fg;
                    combo.Background = controlBg;
                    combo.BorderBrush = border;
                    break;
                case TextBox textBox:
                    textBox.Foreground = fg;
                    textBox.Background = controlBg;
                    textBox.BorderBrush = border;
                    break;
                // A Border only gets the border brush; its Background is left as it is.
                case Border b:
                    b.BorderBrush = border;
                    break;
            }
        }
    }
}
