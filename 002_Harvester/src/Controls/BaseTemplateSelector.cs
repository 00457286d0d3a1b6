/*
 * Template selectors that ignore the item and return a fixed DataTemplate found by key from the
 * container's resources: BaseTemplate for BaseTemplateSelector and OrderTemplate for
 * OrderTemplateSelector.
 */
namespace Harvester.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class BaseTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            return element.FindResource("BaseTemplate") as DataTemplate;
        }
    }

    public class OrderTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            return element.FindResource("OrderTemplate") as DataTemplate;
        }
    }
}
