using TorleTix.NordeRo.ViewModels.Enums;

namespace TorleTix.NordeRo.ViewModels.Helpers;

/// <summary>
/// Orders statuses by what needs the user first: broken installs and updates, then installable,
/// installed and system plugins, then those the licence or a lock keeps out.
/// </summary>
public sealed class PluginStatusComparer : IComparer<PluginStatus>
{
    private static readonly PluginStatus[] Order =
    [
        PluginStatus.Broken,
        PluginStatus.Update,
        PluginStatus.NotInstalled,
        PluginStatus.Actual,
        PluginStatus.System,
        PluginStatus.Expired,
        PluginStatus.Unavailable,
        PluginStatus.Disabled,
        PluginStatus.Undefined
    ];

    public static PluginStatusComparer Instance { get; } = new();

    public int Compare(PluginStatus x, PluginStatus y) => Array.IndexOf(Order, x).CompareTo(Array.IndexOf(Order, y));
}
