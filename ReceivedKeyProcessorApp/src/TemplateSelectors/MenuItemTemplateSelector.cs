/*
 * Picks a DataTemplate for each HamburgerMenu item by its runtime type. Glyph items get
 * GlyphDataTemplate, image items get ImageDataTemplate, and any other item falls to the base
 * selector.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
namespace ReceivedKeyProcessorApp.TemplateSelectors;
/// <summary>
/// Template selector for HamburgerMenu to handle different icon item types using DataTemplate
/// </summary>
public class MenuItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate GlyphDataTemplate { get ; set ; }
    public DataTemplate ImageDataTemplate { get ; set ; }
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is HamburgerMenuGlyphItem)
        {
            // If GlyphDataTemplate was never set (null), the choice is left to the base selector
            // rather than returning null here; image items get the same fallback.
            return GlyphDataTemplate ?? base.SelectTemplate(item, container); 
        }
        if (item is HamburgerMenuImageItem)
        {
            return ImageDataTemplate ?? base.SelectTemplate(item, container);
        }

        return base.SelectTemplate(item, container);
    }
}
