using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Contracts.Views;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.ViewModels;
using MahApps.Metro.Controls;

namespace ReceivedKeyProcessorApp.Views;

public partial class ShellWindow : MetroWindow, IShellWindow
{
    private readonly ISettingsService? _settingsService;

    public ShellWindow(ShellViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        // Resolved from the running App rather than injected; it may be null, so every use below
        // goes through a null check.
        _settingsService = ((App)System.Windows.Application.Current).GetService<ISettingsService>();

        // Size is restored before the SizeChanged handler is attached, so applying the stored size
        // does not write it straight back.
        RestoreWindowSize();
        SizeChanged += ShellWindow_SizeChanged;
    }

    private void ShellWindow_Loaded(object sender, RoutedEventArgs e) =>
        (DataContext as ShellViewModel)?.LoadedCommand.Execute(null);

    private void ShellWindow_Unloaded(object sender, RoutedEventArgs e) =>
        (DataContext as ShellViewModel)?.UnloadedCommand.Execute(null);

    /// <summary>The clicked item is already the bound selection; the view model acts on it.</summary>
    private void HamburgerMenu_ItemInvoked(object? sender, HamburgerMenuItemInvokedEventArgs e)
    {
        if (DataContext is ShellViewModel vm)
        {
            (e.IsItemOptions ? vm.OptionsMenuItemInvokedCommand : vm.MenuItemInvokedCommand).Execute(null);
        }
    }

    public Frame GetNavigationFrame()
    {
        return shellFrame;
    }

    public void ShowWindow()
    {
        Show();
    }

    public void CloseWindow()
    {
        Close();
    }

    private void RestoreWindowSize()
    {
        try
        {
            var settings = _settingsService?.LoadSettings();
            if (settings?.RememberWindowSize == true && settings.WindowWidth > 0 && settings.WindowHeight > 0)
            {
                Width = settings.WindowWidth;
                Height = settings.WindowHeight;
            }
        }
        catch (Exception)
        {
            // Fall back to XAML default size
        }
    }

    /// <summary>
    /// Loads settings on every resize and saves only while RememberWindowSize is on; each resize
    /// step during a drag causes one load and one save.
    /// </summary>
    private void ShellWindow_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        try
        {
            var settings = _settingsService?.LoadSettings();
            if (settings?.RememberWindowSize == true)
            {
                settings.WindowWidth = e.NewSize.Width;
                settings.WindowHeight = e.NewSize.Height;
                // Non-null here because settings could only be loaded through _settingsService.
                _settingsService!.SaveSettings(settings);
            }
        }
        catch (Exception)
        {
            // Don't crash on size persistence errors
        }
    }

    /// <summary>
    /// Builds the context menu used by the comms-activity LED. The first item
    /// names the port that's busy; below it, commands applicable to the
    /// operation in flight are added. Returns null when nothing is in progress
    /// (so the LED has no menu to show).
    /// </summary>
    private ContextMenu? BuildCommsMenu(FrameworkElement placementTarget)
    {
        // A fresh menu is built on every click, so the items always reflect the CommsCanDone and
        // CommsDescription values at that moment.
        if (DataContext is not ShellViewModel vm || !vm.CommsActive)
            return null;

        var menu = new ContextMenu { PlacementTarget = placementTarget, Placement = System.Windows.Controls.Primitives.PlacementMode.Top };

        // Force a themed foreground on every item so MahApps default styling
        // can't leak through. The popup may not be in the visual tree at
        // construction time, so resolve the theme directly from the app
        // resources rather than walking PlacementTarget's tree.
        var themeForeground = ApplyThemeToMenu(menu);

        var description = vm.CommsDescription;
        var header = new MenuItem
        {
            IsEnabled = false,
            Foreground = themeForeground,
            Header = string.IsNullOrEmpty(description)
                ? "COM port activity in progress"
                : $"COM port in use: {description}"
        };
        // The header is disabled, so it shows the port but cannot be clicked.
        menu.Items.Add(header);
        menu.Items.Add(new Separator());

        // Done is offered only when the viewmodel allows a graceful finish; Cancel is always
        // added.
        if (vm.CommsCanDone)
        {
            var done = new MenuItem { Foreground = themeForeground, Header = "Done (finish gracefully, keep received keys)" };
            done.Click += (s, args) => vm.CommsDoneCommand.Execute(null);
            menu.Items.Add(done);
        }

        var cancel = new MenuItem { Foreground = themeForeground, Header = "Cancel (kill the process - data in progress is lost)" };
        cancel.Click += (s, args) => vm.CommsCancelCommand.Execute(null);
        menu.Items.Add(cancel);

        return menu;
    }

    /// <summary>
    /// Mirrors the active component theme onto a context menu by reading the
    /// theme brushes from the app resources, so it works even when the popup
    /// isn't in the visual tree yet. Returns the foreground brush applied to
    /// the menu (or null if no themed foreground key is set).
    /// </summary>
    private static Brush? ApplyThemeToMenu(ContextMenu menu)
    {
        var resources = System.Windows.Application.Current?.Resources;
        if (resources == null) return null;

        // A missing or non-Brush resource leaves the menu's default value in place.
        if (resources["ThemeBackgroundBrush"] is Brush bg)
            menu.Background = bg;

        if (resources["ThemeForegroundBrush"] is Brush fg)
        {
            // Direct foreground: every rendered item resolves to it.
            menu.Foreground = fg;
            return fg;
        }

        // No foreground key: fall back to the border brush so the popup
        // still outlines correctly.
        if (resources["ThemeBorderBrush"] is Brush border)
            menu.BorderBrush = border;
        // Null tells the caller to leave each item's Foreground unset.
        return null;
    }

    /// <summary>
    /// Marking the event handled only when a menu opened lets the click pass through while no
    /// transfer is active.
    /// </summary>
    private void CommsLed_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is FrameworkElement el)
        {
            var menu = BuildCommsMenu(el);
            if (menu != null)
            {
                menu.IsOpen = true;
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// When no transfer is active, BuildCommsMenu returns null and the event is left unhandled.
    /// </summary>
    private void CommsLed_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Right-click also opens the menu (then we suppress the default
        // one MahApps might attach).
        if (sender is FrameworkElement el)
        {
            var menu = BuildCommsMenu(el);
            if (menu != null)
            {
                menu.IsOpen = true;
                e.Handled = true;
            }
        }
    }
}
