using TorleTix.NordeRo.Application.Plugins;
using TorleTix.NordeRo.Application.Plugins.Exceptions;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

/// <summary>
/// At start-up and then at the file monitor's interval, applies the queued installations whose
/// files are free and retries the queued deletions. The handlers recorded a deferred install's
/// version and files already, so once applied the monitor is given the recorded files.
/// </summary>
internal sealed class PendingPluginOperationsService(
    PendingPluginInstallationStore pendingInstallationStore,
    IPendingDeletionStore pendingDeletionStore,
    IDeleteService deleteService,
    ILocalPluginRepository localRepository,
    IPluginOperationCoordinator operationCoordinator,
    IPluginFilesMonitor pluginFilesMonitor,
    IOptions<PluginFilesMonitorOptions> options,
    ILogger<PendingPluginOperationsService> logger) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            using PeriodicTimer timer = new(options.Value.ReconciliationInterval);
            do
            {
                try
                {
                    foreach (PendingPluginInstallation installation in await pendingInstallationStore.GetAllAsync(stoppingToken).ConfigureAwait(false))
                    {
                        await RunAsync(installation.Key, () => ApplyAsync(installation, stoppingToken), stoppingToken).ConfigureAwait(false);
                    }

                    foreach (PendingDeletion deletion in await pendingDeletionStore.TakeAllAsync(stoppingToken).ConfigureAwait(false))
                    {
                        await RunAsync(deletion.Key, () => DeleteAsync(deletion, stoppingToken), stoppingToken).ConfigureAwait(false);
                    }
                }
                catch (Exception exception) when (!stoppingToken.IsCancellationRequested)
                {
                    // An unreadable queue is read again on the next pass.
                    logger.LogWarning(exception, "Pending plugin operations could not be read.");
                }
            }
            while (await timer.WaitForNextTickAsync(stoppingToken).ConfigureAwait(false));
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }

    private async Task ApplyAsync(PendingPluginInstallation installation, CancellationToken cancellationToken)
    {
        // The swap deletes files the monitor may still watch, so it is paused until the new set
        // is handed over.
        using (pluginFilesMonitor.BeginUpdate(installation.Key))
        {
            // Null when a removal cancelled the entry meanwhile.
            if (await pendingInstallationStore.TryApplyPendingAsync(installation.Id, cancellationToken).ConfigureAwait(false) is null)
            {
                return;
            }

            var record = (await localRepository.GetAsync([installation.Key.ApplicationGroupId], cancellationToken).ConfigureAwait(false))
                .FirstOrDefault(plugin => plugin.Id == installation.Key.PluginId);
            if (record is not null)
            {
                pluginFilesMonitor.Replace(installation.Key, record.InstalledFiles, record.InstalledFolders);
            }
        }
    }

    private async Task DeleteAsync(PendingDeletion deletion, CancellationToken cancellationToken)
    {
        // A plugin installed again since owns those paths now, so its old leftovers are dropped.
        var records = await localRepository.GetAsync([deletion.Key.ApplicationGroupId], cancellationToken).ConfigureAwait(false);
        if (records.All(plugin => plugin.Id != deletion.Key.PluginId))
        {
            // Files still held are queued again.
            await deleteService.DeleteAsync(deletion.Key, deletion.Files, deletion.Folders, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Runs under the key's operation lock; files still locked wait for the next pass, and other
    /// failures are logged so one entry does not stop the rest.
    /// </summary>
    private async Task RunAsync(PluginInstallationKey key, Func<Task> operation, CancellationToken cancellationToken)
    {
        await using IAsyncDisposable _ = await operationCoordinator.AcquireAsync(key, cancellationToken).ConfigureAwait(false);
        try
        {
            await operation().ConfigureAwait(false);
        }
        catch (PluginFilesLockedException)
        {
        }
        catch (Exception exception) when (!cancellationToken.IsCancellationRequested)
        {
            logger.LogWarning(exception, "Pending operation for plugin {PluginId} in application group {ApplicationGroupId} failed.",
                key.PluginId.Value, key.ApplicationGroupId.Value);
        }
    }
}
