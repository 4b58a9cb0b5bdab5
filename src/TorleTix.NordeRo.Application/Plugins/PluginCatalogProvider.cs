/*
 * Builds Plugin objects for the given application groups by joining the remote plugin list with
 * locally stored plugin data, then passes them through the shared PluginCatalog so callers receive
 * the catalog's long-lived instances. The remote list drives the result: a plugin that exists only
 * locally is dropped. For each remote plugin, the installed version comes from the local record,
 * and the broken flag is read from the installation integrity state by group and plugin id.
 */
using TorleTix.NordeRo.Application.Plugins.Dtos;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins;

internal sealed class PluginCatalogProvider
{
    private PluginCatalog _pluginCatalog;
    private IRemotePluginRepository _remotePluginRepository;
    private ILocalPluginRepository _localPluginRepository;
    private IRemotePluginVersionRepository _remotePluginVersionRepository;
    private IPluginInstallationIntegrityState _installationIntegrityState;

    public PluginCatalogProvider(PluginCatalog pluginCatalog, IRemotePluginRepository remotePluginRepository,
        ILocalPluginRepository localPluginRepository, IRemotePluginVersionRepository remotePluginVersionRepository,
        IPluginInstallationIntegrityState installationIntegrityState)
    {
        _pluginCatalog = pluginCatalog;
        _remotePluginRepository = remotePluginRepository;
        _localPluginRepository = localPluginRepository;
        _remotePluginVersionRepository = remotePluginVersionRepository;
        _installationIntegrityState = installationIntegrityState;
    }

    public async Task<IReadOnlyList<Plugin>> GetAsync(List<ModifiableApplicationGroupId> applicationGroupIds,
        CancellationToken cancellationToken = default)
    {
        var remotePlugins = await _remotePluginRepository.GetAsync(applicationGroupIds, cancellationToken).ConfigureAwait(false);
        var localPlugins = await _localPluginRepository.GetAsync(applicationGroupIds, cancellationToken).ConfigureAwait(false);

        var plugins = new List<Plugin>(remotePlugins.Count);
        foreach (var remotePlugin in remotePlugins)
        {
            // Matching uses the plugin id alone, not the application group, and FirstOrDefault
            // takes the first local entry with that id; no match means not installed.
            var localPlugin = localPlugins.FirstOrDefault(plugin => plugin.Id == remotePlugin.Id);

            // Each plugin is awaited in turn, so any version lookups run one after another rather
            // than in parallel.
            var plugin = await CreateAsync(remotePlugin, localPlugin, cancellationToken).ConfigureAwait(false);

            plugins.Add(plugin);
        }

        // For keys already in the catalog, the returned objects are the catalog's existing
        // instances updated with remote data, not the ones just built.
        return _pluginCatalog.GetOrAdd(plugins);
    }

    private async Task<Plugin> CreateAsync(RemotePluginWithLastActiveVersionDto remotePlugin,
        LocalPluginDataDto? localPlugin, CancellationToken cancellationToken)
    {
        var installedVersion = await GetInstalledVersionAsync(remotePlugin, localPlugin, cancellationToken).ConfigureAwait(false);

        return new Plugin(remotePlugin.Id, remotePlugin.ApplicationGroupId, remotePlugin.Name,
            remotePlugin.Description, remotePlugin.InstructionUrl, remotePlugin.Icon, remotePlugin.IsFree,
            remotePlugin.IsRequired, remotePlugin.IsNew, remotePlugin.LastActiveVersion, installedVersion,
            _installationIntegrityState.IsBroken(new PluginInstallationKey(remotePlugin.ApplicationGroupId, remotePlugin.Id)));
    }

    private async Task<PluginVersion?> GetInstalledVersionAsync(RemotePluginWithLastActiveVersionDto remotePlugin,
        LocalPluginDataDto? localPlugin, CancellationToken cancellationToken)
    {
        // No local record means nothing is installed, and no remote lookup is made.
        if (localPlugin == null)
        {
            return null;
        }

        // If the locally recorded version id equals the remote last active version's id (for
        // example both 7), that version object is reused and the extra remote request is skipped.
        if (remotePlugin.LastActiveVersion?.Id == localPlugin.VersionId)
        {
            return remotePlugin.LastActiveVersion;
        }

        // Otherwise the installed version differs from the latest, so it is fetched by the local
        // plugin id and version id.
        return await _remotePluginVersionRepository.GetAsync(localPlugin.Id, localPlugin.VersionId, cancellationToken)
            .ConfigureAwait(false);
    }
}
