/*
 * Chooses the DataTemplate for time-field items. A MIDSJTRSTimeFieldViewModel with
 * IsStartTimeField true gets StartTimeFieldTemplate, and every other item, of any type, gets
 * RegularFieldTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using ReceivedKeyProcessorApp.ViewModels;

namespace ReceivedKeyProcessorApp.TemplateSelectors;

/// <summary>
/// Template selector to handle different MIDS/JTRS time field child types
/// </summary>
public class StartTimeFieldTemplateSelector : DataTemplateSelector
{
    public DataTemplate? RegularFieldTemplate { get; set; }
    public DataTemplate? StartTimeFieldTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is MIDSJTRSTimeFieldViewModel timeField && timeField.IsStartTimeField)
        {
            return StartTimeFieldTemplate ?? base.SelectTemplate(item, container);
        }
        // Both branches defer to the base selector when their template property is null.
        return RegularFieldTemplate ?? base.SelectTemplate(item, container);
    }
}
