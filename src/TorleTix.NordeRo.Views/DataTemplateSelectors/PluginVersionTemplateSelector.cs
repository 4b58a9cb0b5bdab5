/*
 * Picks the data template for a PluginVersionStatusType item, mapping each of five listed values
 * to the template property of the same name.
 */
using System.Windows;
using System.Windows.Controls;
using TorleTix.NordeRo.ViewModels.Enums;

namespace TorleTix.NordeRo.Views.DataTemplateSelectors;

public class PluginVersionTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// Templates not assigned in XAML stay null despite the null! initializer, and are returned as
    /// null.
    /// </summary>
    public DataTemplate Undefined { get; set; } = null!;
    public DataTemplate Install { get; set; } = null!;
    public DataTemplate Current { get; set; } = null!;
    public DataTemplate Rollback { get; set; } = null!;
    public DataTemplate Expired { get; set; } = null!;

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is PluginVersionStatusType type)
            switch (type)
            {
                case PluginVersionStatusType.Undefined:
                    return Undefined;
                case PluginVersionStatusType.Install:
                    return Install;
                case PluginVersionStatusType.Current:
                    return Current;
                case PluginVersionStatusType.Rollback:
                    return Rollback;
                case PluginVersionStatusType.Expired:
                    return Expired;
            }

        // Non-matching items and unlisted values get the base selector's null result.
        return base.SelectTemplate(item, container);
    }
}
