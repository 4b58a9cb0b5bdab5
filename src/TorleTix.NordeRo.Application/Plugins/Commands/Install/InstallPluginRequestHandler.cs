/*
 * Installs one plugin version into an application group and records the result. Handle first takes
 * an operation lease from the coordinator for the group and plugin pair, then fetches the remote
 * version and publishes an installing notice. Inside the try block it downloads the package, reads
 * the previous local installation and opens a file-monitor update scope for the key. It then runs
 * the installer, stores the installed files and folders, records the version in the catalog and
 * publishes an installed notice. Any failure inside the try block publishes a failed notice and
 * rethrows.
 */
using TorleTix.NordeRo.Application.Plugins.Download;
using TorleTix.NordeRo.Application.Plugins.Dtos;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using TorleTix.NordeRo.Domain.Plugins;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Install;

/// <summary>
/// The fields are set only in the constructor, so the handler keeps no state between requests.
/// </summary>
internal sealed class InstallPluginRequestHandler : IRequestHandler<InstallPluginRequest>
{
    private readonly IDownloadService _downloadService;
    private readonly IInstallService _installService;
    private readonly ILocalPluginRepository _localRepository;
    private readonly IRemotePluginVersionRepository _remotePluginVersionRepository;
    private readonly IPluginFilesMonitor _pluginFilesMonitor;
    private readonly IPluginOperationCoordinator _operationCoordinator;
    private readonly PluginCatalog _pluginCatalog;
    private readonly IPublisher _publisher;

    public InstallPluginRequestHandler(
        IDownloadService downloadService,
        IInstallService installService,
        ILocalPluginRepository localRepository,
        IRemotePluginVersionRepository remotePluginVersionRepository,
        IPluginFilesMonitor pluginFilesMonitor,
        IPluginOperationCoordinator operationCoordinator,
        PluginCatalog pluginCatalog,
        IPublisher publisher)
    {
        _downloadService = downloadService;
        _installService = installService;
        _localRepository = localRepository;
        _remotePluginVersionRepository = remotePluginVersionRepository;
        _pluginFilesMonitor = pluginFilesMonitor;
        _operationCoordinator = operationCoordinator;
        _pluginCatalog = pluginCatalog;
        _publisher = publisher;
    }

    public async Task Handle(InstallPluginRequest request, CancellationToken cancellationToken)
    {
        // The key pairs the group and plugin ids. The same key goes to the coordinator, the file
        // monitor, the catalog and every notification.
        PluginInstallationKey key = new(request.ApplicationGroupId, request.PluginId);
        // await using releases the lease on every exit path, including a throw. Because it is
        // acquired first, the lease covers the entire install.
        await using IAsyncDisposable operation = await _operationCoordinator.AcquireAsync(key, cancellationToken)
                                                                            .ConfigureAwait(false);

        // This lookup runs before the try block, so if it fails, neither an installing nor a
        // failed notice is published.
        PluginVersion pluginVersion = await _remotePluginVersionRepository.GetAsync(
                request.PluginId,
                request.VersionId,
                cancellationToken)
                                                                          .ConfigureAwait(false);

        // This publish is also outside the try block, so a failure here is not followed by a
        // failed notice.
        await _publisher.Publish(
                new PluginInstallingNotification(key, request.VersionId, request.IsAutoInstall),
                cancellationToken)
                        .ConfigureAwait(false);

        try
        {
            // The returned string names the downloaded package, which is passed straight to the
            // install service.
            string zipPackageFile = await _downloadService.DownloadPluginAsync(
                request.PluginId,
                request.VersionId,
                cancellationToken);

            // The files and folders recorded for a version already installed let the install remove
            // what the new version no longer has, as an update does.
            LocalPluginDataDto? previousInstallation =
                (await _localRepository.GetAsync([request.ApplicationGroupId], cancellationToken).ConfigureAwait(false))
                .FirstOrDefault(plugin => plugin.Id == request.PluginId);

            using IDisposable pauseScope = _pluginFilesMonitor.BeginUpdate(key);

            // The monitor scope opened above stays open through the install, the repository write,
            // the catalog update and the installed notice. It closes when the try block ends or
            // throws. With no earlier installation, empty file and folder lists are passed. Under
            // the Defer policy, the result's status may come back as Deferred.
            InstallationResult installation = await _installService.InstallAsync(
                zipPackageFile,
                request.ApplicationGroupId,
                request.PluginId,
                request.VersionId,
                previousInstallation?.InstalledFiles ?? [],
                previousInstallation?.InstalledFolders ?? [],
                InstallationConflictPolicy.Defer,
                cancellationToken);

            // These lists are what a later install of the same plugin in this group reads back as
            // the previous installation. ToList copies the result's sequences into new lists.
            await _localRepository.AddAsync(
                    request.ApplicationGroupId,
                    request.PluginId,
                    request.VersionId,
                    installation.InstalledFiles.ToList(),
                    installation.InstalledFolders.ToList(),
                    cancellationToken)
                                  .ConfigureAwait(false);

            // The version fetched before the try block is the one recorded in the catalog under
            // the key.
            _pluginCatalog.RecordInstallation(key, pluginVersion);

            // The install status is forwarded so that handlers can tell a deferred install from a
            // completed one.
            await _publisher.Publish(
                    new PluginInstalledNotification(
                        key,
                        request.VersionId,
                        installation.InstalledFiles.ToList(),
                        installation.InstalledFolders.ToList(),
                        request.IsAutoInstall,
                        installation.Status),
                    cancellationToken)
                            .ConfigureAwait(false);
        }
        catch
        {
            // CancellationToken.None lets the failure notice go out even when the caller's token
            // is what cancelled the install.
            await _publisher.Publish(new PluginInstallationFailedNotification(key), CancellationToken.None)
                            .ConfigureAwait(false);
            // A bare throw rethrows the original exception with its stack trace intact, after the
            // failed notice has gone out.
            throw;
        }
    }
}
