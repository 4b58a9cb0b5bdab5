/*
 * Removes one plugin from an application group while the operation coordinator holds the plugin's
 * key. If the local repository has no record of the plugin, the handler still runs the repository
 * removal, cancels any pending installation, records the removal in the catalog and publishes a
 * removed notification with empty lists. Otherwise it cancels pending installation, records the
 * removed id and announces the removal. Then, inside a files-monitor update scope, it deletes the
 * recorded files and folders, drops the repository entry, updates the catalog and publishes the
 * removed notification.
 */
using TorleTix.NordeRo.Application.Plugins.AutomaticInstallation;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Remove;

internal sealed class RemovePluginRequestHandler : IRequestHandler<RemovePluginRequest>
{
    private readonly ILocalPluginRepository _localRepository;
    private readonly IDeleteService _deleteService;
    private readonly IRemovedPluginStore _removedPluginStore;
    private readonly IPluginFilesMonitor _pluginFilesMonitor;
    private readonly IPluginOperationCoordinator _operationCoordinator;
    private readonly IPendingPluginInstallationManager _pendingInstallationManager;
    private readonly PluginCatalog _pluginCatalog;
    private readonly IPublisher _publisher;

    public RemovePluginRequestHandler(ILocalPluginRepository localRepository, IDeleteService deleteService, IRemovedPluginStore removedPluginStore, IPluginFilesMonitor pluginFilesMonitor, IPluginOperationCoordinator operationCoordinator, IPendingPluginInstallationManager pendingInstallationManager, PluginCatalog pluginCatalog, IPublisher publisher)
    {
        _localRepository = localRepository;
        _deleteService = deleteService;
        _removedPluginStore = removedPluginStore;
        _pluginFilesMonitor = pluginFilesMonitor;
        _operationCoordinator = operationCoordinator;
        _pendingInstallationManager = pendingInstallationManager;
        _pluginCatalog = pluginCatalog;
        _publisher = publisher;
    }

    public async Task Handle(RemovePluginRequest request, CancellationToken cancellationToken)
    {
        PluginInstallationKey key = new(request.ApplicationGroupId, request.PluginId);
        // Because of await using, the coordinator's hold is released only after every step below
        // has finished or one of them has thrown.
        await using IAsyncDisposable operation = await _operationCoordinator.AcquireAsync(key, cancellationToken).ConfigureAwait(false);
        // Loads the group's plugins and selects the one whose id matches. If there is no match,
        // plugin is null.
        IReadOnlyList<Dtos.LocalPluginDataDto> plugins = await _localRepository.GetAsync(new List<ModifiableApplicationGroupId> { request.ApplicationGroupId }, cancellationToken);
        Dtos.LocalPluginDataDto? plugin = plugins.FirstOrDefault(x => x.Id == request.PluginId);

        if (plugin is null)
        {
            // Even without a loaded record, the repository removal, cancellation and catalog
            // update still run, so the end state matches a normal removal.
            await _localRepository.RemoveAsync(request.ApplicationGroupId, request.PluginId, cancellationToken);
            await _pendingInstallationManager.CancelAsync(key, cancellationToken).ConfigureAwait(false);
            _pluginCatalog.RecordRemoval(key);
            await _publisher.Publish(new PluginRemovedNotification(key, Array.Empty<string>(), Array.Empty<string>()), cancellationToken).ConfigureAwait(false);
            return;
        }

        await _pendingInstallationManager.CancelAsync(key, cancellationToken).ConfigureAwait(false);
        await _removedPluginStore.RecordAsync(plugin.Id, cancellationToken).ConfigureAwait(false);

        await _publisher.Publish(new PluginRemovingNotification(key), cancellationToken).ConfigureAwait(false);

        // The scope covers the whole span from file deletion to the removed notification. It is
        // disposed after the publish, or when any step inside it throws.
        using (_pluginFilesMonitor.BeginUpdate(key))
        {
            await _deleteService.DeleteAsync(key, plugin.InstalledFiles, plugin.InstalledFolders, cancellationToken);
            await _localRepository.RemoveAsync(request.ApplicationGroupId, request.PluginId, cancellationToken);
            _pluginCatalog.RecordRemoval(key);
            // Unlike the not-found path, this notification carries the file and folder lists that
            // were just passed to the delete service.
            await _publisher.Publish(new PluginRemovedNotification(key, plugin.InstalledFiles, plugin.InstalledFolders), cancellationToken).ConfigureAwait(false);
        }
    }
}
