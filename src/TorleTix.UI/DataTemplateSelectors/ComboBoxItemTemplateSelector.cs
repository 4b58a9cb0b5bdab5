/*
 * Uses DropDownTemplate for items rendered inside a ComboBoxItem, which are the open list entries.
 * For any other container, such as the closed box's selected content, it uses SelectedTemplate.
 */
using TorleTix.UI.Extensions;
using System.Windows;
using System.Windows.Controls;

namespace TorleTix.UI.DataTemplateSelectors;

public class ComboBoxItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate? DropDownTemplate { get; set; }

    public DataTemplate? SelectedTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        return container.GetVisualParent<ComboBoxItem>() is not null ? DropDownTemplate : SelectedTemplate;
    }
}
