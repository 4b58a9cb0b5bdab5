/*
 * Force-reinstalls the version already recorded locally for a plugin in an application group. It
 * first takes a per-plugin lock from the coordinator, then reads the local record and drops
 * automatic repairs that no longer apply. It then announces the reinstall, downloads that same
 * version and installs it while the files monitor is in update mode. Finally it stores the
 * resulting file and folder lists and publishes a completion notification. A failure inside that
 * sequence publishes a failure notification and rethrows the original exception.
 */
using TorleTix.NordeRo.Application.Plugins.Download;
using TorleTix.NordeRo.Application.Plugins.Exceptions;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;

/// <summary>
/// Handles <see cref="ReinstallPluginRequest"/>: force-reinstalls the plugin's
/// currently installed version without re-checking the server first.
/// </summary>
internal sealed class ReinstallPluginRequestHandler : IRequestHandler<ReinstallPluginRequest> {
    private readonly IDownloadService downloadService;
    private readonly IInstallService installService;
    private readonly ILocalPluginRepository localRepository;
    private readonly IPluginFilesMonitor pluginFilesMonitor;
    private readonly IPluginInstallationIntegrityState installationIntegrityState;
    private readonly IPluginOperationCoordinator operationCoordinator;
    private readonly IPublisher publisher;

    public ReinstallPluginRequestHandler(
        IDownloadService downloadService, IInstallService installService,
        ILocalPluginRepository localRepository, IPluginFilesMonitor pluginFilesMonitor,
        IPluginInstallationIntegrityState installationIntegrityState,
        IPluginOperationCoordinator operationCoordinator,
        IPublisher publisher) {
        this.downloadService = downloadService;
        this.installService = installService;
        this.localRepository = localRepository;
        this.pluginFilesMonitor = pluginFilesMonitor;
        this.installationIntegrityState = installationIntegrityState;
        this.operationCoordinator = operationCoordinator;
        this.publisher = publisher;
    }

    public async Task Handle(ReinstallPluginRequest request, CancellationToken cancellationToken) {
        // The same group-and-plugin key is used for the lock, the integrity check, the monitor
        // scope and every notification.
        var key = new PluginInstallationKey(request.ApplicationGroupId, request.PluginId);
        // The lock handle is disposed asynchronously on any exit, whether return, completion or
        // exception. The local record is read only after acquiring it, so it reflects any
        // operation on this key that finished while waiting.
        await using (await this.operationCoordinator.AcquireAsync(key, cancellationToken).ConfigureAwait(false)) {
            var localPlugins = await this.localRepository
                .GetAsync([request.ApplicationGroupId], cancellationToken)
                .ConfigureAwait(false);
            // The repository is queried for the whole group and filtered by id. The result is null
            // when this plugin is not installed there.
            var local = localPlugins.FirstOrDefault(plugin => plugin.Id == request.PluginId);

            // An automatic repair is moot when the plugin is gone or no longer
            // broken (it may have been repaired while waiting for the lock).
            if (request.Trigger == ReinstallTrigger.AutomaticRepair
                && (local is null || !this.installationIntegrityState.IsBroken(key))) {
                return;
            }

            // Only non-automatic triggers reach this point with a missing plugin, so they get an
            // error instead of a silent return.
            if (local is null) {
                throw new PluginNotInstalledException(request.ApplicationGroupId, request.PluginId);
            }

            var announced = false;
            try {
                announced = true;
                await this.publisher.Publish(
                        new PluginReinstallingNotification(key, local.VersionId),
                        cancellationToken)
                    .ConfigureAwait(false);

                // The download uses the locally recorded version rather than asking the server for
                // a newer one.
                var downloadedFilePath = await this.downloadService
                    .DownloadPluginAsync(request.PluginId, local.VersionId, cancellationToken);

                // The update scope ends when the try block is left, either after the completion
                // notification or as an exception propagates, before the catch runs.
                using var updateScope = this.pluginFilesMonitor.BeginUpdate(key);
                // The previous file and folder lists and the conflict policy are passed so the
                // installer can handle existing files. The result carries the new lists and a
                // status.
                var installResult = await this.installService.InstallAsync(
                        downloadedFilePath,
                        request.ApplicationGroupId, request.PluginId, local.VersionId,
                        local.InstalledFiles, local.InstalledFolders, request.ConflictPolicy, cancellationToken);

                // Saving the new lists before the completion notification means the stored record
                // already matches what that notification reports.
                await this.localRepository
                    .UpdateFilesAsync(
                        request.ApplicationGroupId, request.PluginId,
                        installResult.InstalledFiles.ToList(),
                        installResult.InstalledFolders.ToList(), cancellationToken)
                    .ConfigureAwait(false);

                await this.publisher.Publish(
                        new PluginReinstalledNotification(
                            key, local.VersionId,
                            installResult.InstalledFiles.ToList(),
                            installResult.InstalledFolders.ToList(),
                            installResult.Status),
                        cancellationToken)
                    .ConfigureAwait(false);
            } catch (Exception exception) {
                if (announced) {
                    try {
                        // CancellationToken.None lets the failure notice go out even when the
                        // original failure was a cancellation.
                        await this.publisher.Publish(
                                new PluginReinstallationFailedNotification(key),
                                CancellationToken.None)
                            .ConfigureAwait(false);
                    } catch {
                        // Never let an observer mask the original exception.
                    }
                }

                // Rethrowing through ExceptionDispatchInfo keeps the original exception's stack
                // trace.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }
    }
}
