using System.Text.Json;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Desktop.Updates;

namespace TorleTix.NordeRo.Infrastructure.Applications.Updates;

/// <summary>
/// Keeps the update settings in "update-settings.json" under the data folder. Each setter saves the
/// whole set at once; a missing or unreadable file gives the defaults.
/// </summary>
internal sealed class UpdateSettingsService : IUpdateSettingsService
{
    private readonly string path;
    private readonly SemaphoreSlim gate = new(1, 1);
    private Settings settings = new();

    public UpdateSettingsService(IAppPaths appPaths)
    {
        path = Path.Combine(appPaths.DataDirectory, "update-settings.json");
    }

    public int UpdateCheckIntervalMinutes => settings.UpdateCheckIntervalMinutes;
    public bool AutomaticUpdatesEnabled => settings.AutomaticUpdatesEnabled;
    public bool AutomaticNewPluginInstallationEnabled => settings.AutomaticNewPluginInstallationEnabled;
    public bool AutomaticPluginUpdatesEnabled => settings.AutomaticPluginUpdatesEnabled;
    public bool AutomaticPluginRepairEnabled => settings.AutomaticPluginRepairEnabled;

    public event EventHandler? UpdateCheckIntervalChanged;

    public async Task LoadAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(path))
        {
            return;
        }

        try
        {
            await using var stream = File.OpenRead(path);
            var loaded = await JsonSerializer.DeserializeAsync<Settings>(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
            // The poller's timer rejects a period of zero, so a stored value below one minute is
            // not taken.
            if (loaded is not null && loaded.UpdateCheckIntervalMinutes > 0)
            {
                settings = loaded;
            }
        }
        catch (JsonException)
        {
        }
    }

    public async Task SetUpdateCheckIntervalMinutesAsync(int minutes)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(minutes);
        var changed = minutes != settings.UpdateCheckIntervalMinutes;
        await SaveAsync(current => current with { UpdateCheckIntervalMinutes = minutes }).ConfigureAwait(false);
        if (changed)
        {
            UpdateCheckIntervalChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public Task SetAutomaticUpdatesEnabledAsync(bool enabled)
        => SaveAsync(current => current with { AutomaticUpdatesEnabled = enabled });

    public Task SetAutomaticNewPluginInstallationEnabledAsync(bool enabled)
        => SaveAsync(current => current with { AutomaticNewPluginInstallationEnabled = enabled });

    public Task SetAutomaticPluginUpdatesEnabledAsync(bool enabled)
        => SaveAsync(current => current with { AutomaticPluginUpdatesEnabled = enabled });

    public Task SetAutomaticPluginRepairEnabledAsync(bool enabled)
        => SaveAsync(current => current with { AutomaticPluginRepairEnabled = enabled });

    /// <summary>
    /// The change is applied to the settings as they are once the lock is held, so setters that
    /// run at the same time (the settings page does not await every one) keep each other's value.
    /// </summary>
    private async Task SaveAsync(Func<Settings, Settings> change)
    {
        await gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var updated = change(settings);
            await File.WriteAllTextAsync(path, JsonSerializer.Serialize(updated)).ConfigureAwait(false);
            settings = updated;
        }
        finally
        {
            gate.Release();
        }
    }

    private sealed record Settings
    {
        public int UpdateCheckIntervalMinutes { get; init; } = 60;
        public bool AutomaticUpdatesEnabled { get; init; } = true;
        public bool AutomaticNewPluginInstallationEnabled { get; init; }
        public bool AutomaticPluginUpdatesEnabled { get; init; } = true;
        public bool AutomaticPluginRepairEnabled { get; init; } = true;
    }
}
