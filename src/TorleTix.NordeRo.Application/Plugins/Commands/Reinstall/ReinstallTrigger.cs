namespace TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;

/// <summary>
/// Who asked for a reinstall.
/// </summary>
public enum ReinstallTrigger
{
    /// <summary>
    /// The user; the default.
    /// </summary>
    User = 0,

    /// <summary>
    /// Automatic repair of a broken installation; skipped when the plugin is gone or no longer broken.
    /// </summary>
    AutomaticRepair = 1
}
