/*
 * Chooses a DataTemplate for an item. It first asks the base selector; if that gives nothing, it
 * looks up templates keyed by each interface the item's type implements.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obledex.CodeScanner.View
{
    public class GeneralDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null || container == null) return null;

            DataTemplate result = base.SelectTemplate(item, container);
            if (result != null) return result;

            FrameworkElement element = container as FrameworkElement;
            if (element == null) return null;

            // The first interface, in GetInterfaces order, that has a template found from the
            // container's resource scope wins. For example, an item implementing ICategory could
            // use the template keyed by DataTemplateKey(typeof(ICategory)).
            foreach (System.Type itemType in item.GetType().GetInterfaces())
            {
                result = element.TryFindResource(new DataTemplateKey(itemType)) as DataTemplate;
                if (result != null) break;
            }

            return result;
        }
    }
}
