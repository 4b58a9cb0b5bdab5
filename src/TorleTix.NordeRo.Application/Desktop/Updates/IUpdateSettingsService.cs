namespace TorleTix.NordeRo.Application.Desktop.Updates;

/// <summary>
/// Stored update settings. Getters give the values last loaded or set.
/// </summary>
public interface IUpdateSettingsService
{
    /// <summary>
    /// Minutes between application update checks; always above zero.
    /// </summary>
    int UpdateCheckIntervalMinutes { get; }

    bool AutomaticUpdatesEnabled { get; }

    bool AutomaticNewPluginInstallationEnabled { get; }

    bool AutomaticPluginUpdatesEnabled { get; }

    bool AutomaticPluginRepairEnabled { get; }

    event EventHandler? UpdateCheckIntervalChanged;

    Task LoadAsync(CancellationToken cancellationToken);

    Task SetUpdateCheckIntervalMinutesAsync(int minutes);

    Task SetAutomaticUpdatesEnabledAsync(bool enabled);

    Task SetAutomaticNewPluginInstallationEnabledAsync(bool enabled);

    Task SetAutomaticPluginUpdatesEnabledAsync(bool enabled);

    Task SetAutomaticPluginRepairEnabledAsync(bool enabled);
}
