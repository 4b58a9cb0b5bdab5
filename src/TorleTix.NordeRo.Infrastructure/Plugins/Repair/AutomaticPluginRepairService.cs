using System.Threading.Channels;
using TorleTix.NordeRo.Application.Desktop.Updates;
using TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Repair;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Repair;

/// <summary>
/// Queues broken installations and, as its own background consumer, reinstalls them one at a time
/// while automatic repair is on. A key already waiting is not queued twice.
/// </summary>
internal sealed class AutomaticPluginRepairService(
    IUpdateSettingsService updateSettingsService,
    ISender sender,
    ILogger<AutomaticPluginRepairService> logger) : BackgroundService, IAutomaticPluginRepairService
{
    private readonly Channel<PluginInstallationKey> queue = Channel.CreateUnbounded<PluginInstallationKey>();
    private readonly HashSet<PluginInstallationKey> waiting = [];

    public void Enqueue(PluginInstallationKey key)
    {
        lock (waiting)
        {
            if (waiting.Add(key))
            {
                queue.Writer.TryWrite(key);
            }
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await foreach (PluginInstallationKey key in queue.Reader.ReadAllAsync(stoppingToken).ConfigureAwait(false))
            {
                lock (waiting)
                {
                    waiting.Remove(key);
                }

                // The setting is read when the repair would run, since keys are queued whatever it says.
                if (!updateSettingsService.AutomaticPluginRepairEnabled)
                {
                    continue;
                }

                try
                {
                    // Locked files defer the repair rather than fail it.
                    await sender.Send(new ReinstallPluginRequest
                    {
                        ApplicationGroupId = key.ApplicationGroupId,
                        PluginId = key.PluginId,
                        ConflictPolicy = InstallationConflictPolicy.Defer,
                        Trigger = ReinstallTrigger.AutomaticRepair
                    }, stoppingToken).ConfigureAwait(false);
                }
                catch (Exception exception) when (!stoppingToken.IsCancellationRequested)
                {
                    logger.LogWarning(exception, "Automatic repair of plugin {PluginId} in application group {ApplicationGroupId} failed.",
                        key.PluginId.Value, key.ApplicationGroupId.Value);
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }
}
