/*
 * Chooses the data template for a PluginStatus item by mapping each of nine listed status values
 * to the template property of the same name, which XAML is expected to assign.
 */
using System.Windows;
using System.Windows.Controls;
using TorleTix.NordeRo.ViewModels.Enums;

namespace TorleTix.NordeRo.Views.DataTemplateSelectors;

public class PluginStatusTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// The null! initializers only silence nullability checks: any template left unassigned makes
    /// SelectTemplate return null for its status.
    /// </summary>
    public DataTemplate Undefined { get; set; } = null!;
    public DataTemplate Actual { get; set; } = null!;
    public DataTemplate Update { get; set; } = null!;
    public DataTemplate NotInstalled { get; set; } = null!;
    public DataTemplate Unavailable { get; set; } = null!;
    public DataTemplate Expired { get; set; } = null!;
    public DataTemplate Disabled { get; set; } = null!;
    public DataTemplate Broken { get; set; } = null!;
    public DataTemplate System { get; set; } = null!;

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is PluginStatus status)
            switch (status)
            {
                case PluginStatus.System:
                    return System;
                case PluginStatus.Undefined:
                    return Undefined;
                case PluginStatus.Actual:
                    return Actual;
                case PluginStatus.Update:
                    return Update;
                case PluginStatus.NotInstalled:
                    return NotInstalled;
                case PluginStatus.Unavailable:
                    return Unavailable;
                case PluginStatus.Expired:
                    return Expired;
                case PluginStatus.Disabled:
                    return Disabled;
                case PluginStatus.Broken:
                    return Broken;
            }

        // Items that are not a PluginStatus, or a status outside the listed cases, fall back to
        // the base selector, which returns null.
        return base.SelectTemplate(item, container);
    }
}
