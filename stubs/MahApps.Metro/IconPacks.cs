// Stand-in for MahApps.Metro.IconPacks (not served by any registry here): the Material icon kinds
// that the app names, drawn as plain text glyphs.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks;

public enum PackIconMaterialKind
{
    None,
    Restore,
    SortAlphabeticalAscending,
    SortAlphabeticalDescending
}

/// <summary>An icon control: shows the glyph of its Kind.</summary>
public class PackIconMaterial : ContentControl
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial),
        new PropertyMetadata(PackIconMaterialKind.None, (d, e) => ((PackIconMaterial)d).Content = Glyph((PackIconMaterialKind)e.NewValue)));

    public PackIconMaterialKind Kind
    {
        get => (PackIconMaterialKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    internal static string Glyph(PackIconMaterialKind kind) => kind switch
    {
        PackIconMaterialKind.Restore => "\u21BA",
        PackIconMaterialKind.SortAlphabeticalAscending => "A-Z",
        PackIconMaterialKind.SortAlphabeticalDescending => "Z-A",
        _ => string.Empty
    };
}

/// <summary>{iconPacks:MaterialImage Kind=...}: the glyph of a kind as an ImageSource.</summary>
public class MaterialImageExtension : MarkupExtension
{
    public PackIconMaterialKind Kind { get; set; }
    public Brush? Brush { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        var text = new FormattedText(PackIconMaterial.Glyph(Kind), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface("Segoe UI Symbol"), 16, Brush ?? Brushes.Black, 1.0);
        var image = new DrawingImage(new GeometryDrawing(Brush ?? Brushes.Black, null, text.BuildGeometry(new Point())));
        image.Freeze();
        return image;
    }
}
