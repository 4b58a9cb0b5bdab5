using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.NordeRo.Application.Plugins.Download;
using TorleTix.NordeRo.Application.Plugins.Dtos;
using TorleTix.NordeRo.Application.Plugins.Exceptions;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Update;

/// <summary>
/// Orchestrates the plugin update workflow: look up the previous install record ->
/// look up the target version's metadata -> download the new package into the shared store -> swap
/// the install artifacts and record the new version. Per-plugin operations are serialized.
/// </summary>
internal sealed class UpdatePluginRequestHandler : IRequestHandler<UpdatePluginRequest>
{
    private readonly IDownloadService downloadService;
    private readonly IInstallService installService;
    private readonly ILocalPluginRepository localRepository;
    private readonly IRemotePluginVersionRepository remotePluginVersionRepository;
    private readonly IPluginFilesMonitor pluginFilesMonitor;
    private readonly IPluginOperationCoordinator operationCoordinator;
    private readonly PluginCatalog pluginCatalog;
    private readonly IPublisher publisher;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdatePluginRequestHandler"/> class.
    /// </summary>
    /// <param name="downloadService">Download service that produces the shared package directory.</param>
    /// <param name="installService">Install service for the transactional swap.</param>
    /// <param name="localRepository">Plugins table repository.</param>
    /// <param name="remotePluginVersionRepository">Marketplace version metadata repository.</param>
    /// <param name="pluginFilesMonitor">Plugin monitor coordinator.</param>
    /// <param name="operationCoordinator">Per-plugin operation coordinator.</param>
    /// <param name="pluginCatalog">Runtime plugin catalog.</param>
    /// <param name="publisher">MediatR publisher for readback notifications.</param>
    public UpdatePluginRequestHandler(
        IDownloadService downloadService,
        IInstallService installService,
        ILocalPluginRepository localRepository,
        IRemotePluginVersionRepository remotePluginVersionRepository,
        IPluginFilesMonitor pluginFilesMonitor,
        IPluginOperationCoordinator operationCoordinator,
        PluginCatalog pluginCatalog,
        IPublisher publisher)
    {
        this.downloadService = downloadService;
        this.installService = installService;
        this.localRepository = localRepository;
        this.remotePluginVersionRepository = remotePluginVersionRepository;
        this.pluginFilesMonitor = pluginFilesMonitor;
        this.operationCoordinator = operationCoordinator;
        this.pluginCatalog = pluginCatalog;
        this.publisher = publisher;
    }

    /// <inheritdoc />
    public async Task Handle(UpdatePluginRequest request, CancellationToken cancellationToken)
    {
        PluginInstallationKey key = new(request.ApplicationGroupId, request.PluginId);
        // Held until Handle returns, including on exceptions, so an install, update or remove for
        // the same group and plugin cannot interleave with this swap. Other plugins are not
        // blocked.
        await using IAsyncDisposable operation = await this.operationCoordinator.AcquireAsync(key, cancellationToken).ConfigureAwait(false);

        // Look up the previous installation record in Plugins. Needed to know what to clean up
        // during the install swap, and to fail fast if the plugin isn't installed at all.
        var localPlugins = await this.localRepository.GetAsync(
            new List<ModifiableApplicationGroupId> { request.ApplicationGroupId },
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Only the requested group is queried, so a plugin installed under another group still
        // counts as not installed here.
        LocalPluginDataDto previousInstallation =
            localPlugins.FirstOrDefault(plugin => plugin.Id == request.PluginId)
            ?? throw new PluginNotInstalledException(request.ApplicationGroupId, request.PluginId);

        // Guard: can't update to the same version that's already installed.
        if (previousInstallation.VersionId == request.VersionId)
        {
            // Thrown before any network call or notification, so a no-op request leaves no
            // "updating" event behind for listeners.
            throw new PluginVersionAlreadyInstalledException(request.PluginId, request.VersionId);
        }

        // Verify the target version exists in remote marketplace metadata.
        PluginVersion pluginVersion = await this.remotePluginVersionRepository
            .GetAsync(request.PluginId, request.VersionId, cancellationToken)
            .ConfigureAwait(false);

        // Notify before downloading.
        await this.publisher
            .Publish(
                new PluginUpdatingNotification(key, request.VersionId, request.IsAutoUpdate),
                cancellationToken)
            .ConfigureAwait(false);

        try
        {
            // Download the new package into the shared store.
            string newPackageFile = await this.downloadService.DownloadPluginAsync(
                    request.PluginId,
                    request.VersionId,
                    cancellationToken);

            // The monitor is told an update is in progress for this key, so file changes made by the
            // swap are not treated as outside edits; disposal ends that state even if install or
            // persistence throws.
            using (this.pluginFilesMonitor.BeginUpdate(key))
            {
                // The previous file and folder lists let the swap clean up the old version. Defer lets
                // a conflicting install finish later instead of failing, and the result's Status
                // reports which happened.
                InstallationResult installation = await this.installService.InstallAsync(
                        newPackageFile,
                        request.ApplicationGroupId,
                        request.PluginId,
                        request.VersionId,
                        previousInstallation.InstalledFiles,
                        previousInstallation.InstalledFolders,
                        InstallationConflictPolicy.Defer,
                        cancellationToken);

                // The new version and file lists are recorded even when the install was deferred, so
                // the stored row reflects the target version rather than what is on disk at this
                // moment.
                await this.localRepository.UpdateAsync(
                        request.ApplicationGroupId,
                        request.PluginId,
                        request.VersionId,
                        installation.InstalledFiles.ToList(),
                        installation.InstalledFolders.ToList(),
                        cancellationToken)
                    .ConfigureAwait(false);

                // Updated only after the repository write succeeds, so the in-memory catalog never
                // advertises a version that failed to persist.
                this.pluginCatalog.RecordInstallation(key, pluginVersion);

                // Notify of successful update
                await this.publisher
                    .Publish(
                        new PluginUpdatedNotification(
                            key,
                            request.VersionId,
                            installation.InstalledFiles.ToList(),
                            installation.InstalledFolders.ToList(),
                            request.IsAutoUpdate,
                            installation.Status),
                        cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        catch
        {
            // CancellationToken.None lets the failure notice go out even when the caller's token
            // is what cancelled the update.
            await this.publisher
                .Publish(new PluginInstallationFailedNotification(key), CancellationToken.None)
                .ConfigureAwait(false);
            throw;
        }
    }
}
