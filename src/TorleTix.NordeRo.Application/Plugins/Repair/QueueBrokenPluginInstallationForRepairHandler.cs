/*
 * Reacts to a PluginInstallationBrokenNotification by passing its installation key to the
 * automatic repair service, so a newly broken installation is queued as soon as the notification
 * is published. It returns a completed task without waiting for the repair.
 */
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Repair;

internal sealed class QueueBrokenPluginInstallationForRepairHandler : INotificationHandler<PluginInstallationBrokenNotification>
{
    private IAutomaticPluginRepairService _repairService;

    public QueueBrokenPluginInstallationForRepairHandler(IAutomaticPluginRepairService repairService)
    {
        _repairService = repairService;
    }

    public Task Handle(PluginInstallationBrokenNotification notification, CancellationToken cancellationToken)
    {
        _repairService.Enqueue(notification.Key);
        return Task.CompletedTask;
    }
}
