namespace TorleTix.NordeRo.ViewModels.Enums;

/// <summary>
/// A remote version's state in the plugin's version list.
/// </summary>
public enum PluginVersionStatusType
{
    Undefined,
    Install,
    Current,
    Rollback,
    Expired
}
