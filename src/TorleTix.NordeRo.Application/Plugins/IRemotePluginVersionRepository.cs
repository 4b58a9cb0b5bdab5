using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins;

/// <summary>
/// Reads plugin versions from the server; GetAllAsync lists every version of one plugin.
/// </summary>
public interface IRemotePluginVersionRepository
{
    Task<PluginVersion> GetAsync(PluginId pluginId, PluginVersionId pluginVersionId, CancellationToken cancellationToken = default);

    Task<List<PluginVersion>> GetAllAsync(PluginId id, CancellationToken cancellationToken = default);
}
