using TorleTix.NordeRo.Application.Plugins.Dtos;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins;

public interface IRemotePluginRepository
{
    Task<RemotePluginDto> GetAsync(PluginId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Plugins of the given application groups, each with its latest active version.
    /// </summary>
    Task<List<RemotePluginWithLastActiveVersionDto>> GetAsync(
        List<ModifiableApplicationGroupId> applicationGroupIds,
        CancellationToken cancellationToken);
}
