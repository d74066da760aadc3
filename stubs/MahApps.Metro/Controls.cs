// Stand-in for MahApps.Metro (not served by any registry here): the window, window commands and
// hamburger menu that the app uses, each doing the plain work of a WPF control.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.Controls;

/// <summary>A Window that shows its right and left window commands above its content.</summary>
public class MetroWindow : Window
{
    /// <summary>
    /// Only the two window-command properties exist here. The MahApps MetroWindow has many more, so
    /// XAML that sets any other MetroWindow property will not load against this stub.
    /// </summary>
    public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(
        nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow));

    public static readonly DependencyProperty LeftWindowCommandsProperty = DependencyProperty.Register(
        nameof(LeftWindowCommands), typeof(WindowCommands), typeof(MetroWindow));

    static MetroWindow() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));

    public WindowCommands? RightWindowCommands
    {
        get => (WindowCommands?)GetValue(RightWindowCommandsProperty);
        set => SetValue(RightWindowCommandsProperty, value);
    }

    public WindowCommands? LeftWindowCommands
    {
        get => (WindowCommands?)GetValue(LeftWindowCommandsProperty);
        set => SetValue(LeftWindowCommandsProperty, value);
    }
}

/// <summary>A row of controls in the window's title area.</summary>
public class WindowCommands : ItemsControl
{
    static WindowCommands() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowCommands), new FrameworkPropertyMetadata(typeof(WindowCommands)));
}

public enum SplitViewDisplayMode
{
    Overlay,
    Inline,
    CompactOverlay,
    CompactInline
}

/// <summary>
/// Tag and ToolTip here, like Label, TargetPageType and Thumbnail below, are plain properties, so a
/// XAML binding cannot target them. In MahApps the menu items are Freezable objects whose
/// properties are dependency properties and can be bound.
/// </summary>
public class HamburgerMenuItemBase
{
    public object? Tag { get; set; }
    public object? ToolTip { get; set; }
}

public class HamburgerMenuItem : HamburgerMenuItemBase
{
    public string? Label { get; set; }
    public Type? TargetPageType { get; set; }
}

public class HamburgerMenuImageItem : HamburgerMenuItem
{
    public ImageSource? Thumbnail { get; set; }
}

public class HamburgerMenuGlyphItem : HamburgerMenuItem
{
}

public class HamburgerMenuItemInvokedEventArgs : EventArgs
{
    public object? InvokedItem { get; init; }
    public bool IsItemOptions { get; init; }
}

/// <summary>
/// A pane with the menu items and, below them, the options items, beside the content. A click on
/// an item selects it and raises ItemInvoked; the toggle button opens and closes the pane.
/// </summary>
[TemplatePart(Name = "PART_ButtonsListView", Type = typeof(ListBox))]
[TemplatePart(Name = "PART_OptionsListView", Type = typeof(ListBox))]
public class HamburgerMenu : ContentControl
{
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        nameof(ItemsSource), typeof(object), typeof(HamburgerMenu));
    public static readonly DependencyProperty OptionsItemsSourceProperty = DependencyProperty.Register(
        nameof(OptionsItemsSource), typeof(object), typeof(HamburgerMenu));
    public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
        nameof(ItemTemplate), typeof(DataTemplate), typeof(HamburgerMenu));
    public static readonly DependencyProperty OptionsItemTemplateProperty = DependencyProperty.Register(
        nameof(OptionsItemTemplate), typeof(DataTemplate), typeof(HamburgerMenu));
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        nameof(SelectedItem), typeof(object), typeof(HamburgerMenu),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    public static readonly DependencyProperty SelectedOptionsItemProperty = DependencyProperty.Register(
        nameof(SelectedOptionsItem), typeof(object), typeof(HamburgerMenu),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register(
        nameof(DisplayMode), typeof(SplitViewDisplayMode), typeof(HamburgerMenu),
        new PropertyMetadata(SplitViewDisplayMode.CompactInline));
    public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register(
        nameof(IsPaneOpen), typeof(bool), typeof(HamburgerMenu),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public event EventHandler<HamburgerMenuItemInvokedEventArgs>? ItemInvoked;

    static HamburgerMenu() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(HamburgerMenu), new FrameworkPropertyMetadata(typeof(HamburgerMenu)));

    public object? ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public object? OptionsItemsSource { get => GetValue(OptionsItemsSourceProperty); set => SetValue(OptionsItemsSourceProperty, value); }
    public DataTemplate? ItemTemplate { get => (DataTemplate?)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public DataTemplate? OptionsItemTemplate { get => (DataTemplate?)GetValue(OptionsItemTemplateProperty); set => SetValue(OptionsItemTemplateProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public object? SelectedOptionsItem { get => GetValue(SelectedOptionsItemProperty); set => SetValue(SelectedOptionsItemProperty, value); }
    public SplitViewDisplayMode DisplayMode { get => (SplitViewDisplayMode)GetValue(DisplayModeProperty); set => SetValue(DisplayModeProperty, value); }
    public bool IsPaneOpen { get => (bool)GetValue(IsPaneOpenProperty); set => SetValue(IsPaneOpenProperty, value); }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        Attach(GetTemplateChild("PART_ButtonsListView") as ListBox, false);
        Attach(GetTemplateChild("PART_OptionsListView") as ListBox, true);
    }

    private void Attach(ListBox? list, bool isOptions)
    {
        list?.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((_, e) =>
        {
            if (ItemsControl.ContainerFromElement(list, (DependencyObject)e.OriginalSource) is not ListBoxItem container)
                return;
            object item = list.ItemContainerGenerator.ItemFromContainer(container);
            if (isOptions) SelectedOptionsItem = item; else SelectedItem = item;
            ItemInvoked?.Invoke(this, new HamburgerMenuItemInvokedEventArgs { InvokedItem = item, IsItemOptions = isOptions });
        }), true);
    }
}
