/*
 * Picks the WPF row template for each FastView row by its item type, finding it by resource key
 * from the row container; anything that is not a row model goes to the base selector.
 */
using ReceivedKeyProcessorApp.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.DataBaseControls
{
    /// <summary>
    /// Selects appropriate DataTemplate for FastView rows based on item type
    /// </summary>
    public class FastViewRowTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Select template based on item type
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FastViewRowModel rowModel && container is FrameworkElement element)
            {
                // Header rows at Level 1 get the edition header and any other level gets the
                // segment header; unknown types reuse the short-title template.
                string templateKey = rowModel.Type switch
                {
                    ItemType.ShortTitle => "ShortTitleRowTemplate",
                    ItemType.Edition => "EditionRowTemplate",
                    ItemType.Segment => "SegmentRowTemplate",
                    ItemType.Header => rowModel.Level == 1 ? "EditionHeaderTemplate" : "SegmentHeaderTemplate",
                    _ => "ShortTitleRowTemplate"
                };

                return element.FindResource(templateKey) as DataTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
