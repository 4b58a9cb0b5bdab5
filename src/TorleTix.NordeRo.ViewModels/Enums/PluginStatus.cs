namespace TorleTix.NordeRo.ViewModels.Enums;

/// <summary>
/// A plugin's state as shown on its card; PluginViewModel.GetStatus picks it.
/// </summary>
public enum PluginStatus
{
    Undefined,
    Actual,
    Update,
    NotInstalled,
    Unavailable,
    Expired,
    Disabled,
    Broken,
    System
}
