using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins.AutomaticInstallation;

/// <summary>
/// Plugins the user removed, so automatic installation does not bring them back.
/// </summary>
public interface IRemovedPluginStore
{
    Task RecordAsync(PluginId pluginId, CancellationToken cancellationToken);

    Task<bool> ContainsAsync(PluginId pluginId, CancellationToken cancellationToken);
}
