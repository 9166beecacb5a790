using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.BuddyCommon
{
    public class RichTextTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A non-RichText item throws InvalidCastException. FindResource throws when no
            // resource matches TemplateKey, and a resource that isn't a DataTemplate yields null.
            var richText = (RichText)item;

            var success = ((FrameworkElement)container).FindResource(richText.TemplateKey) as DataTemplate;

            return success; // trivial now, but logic in here could select different templates based on data
        }
    }
}
