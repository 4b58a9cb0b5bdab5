/*
 * Handles the check request by reading the installations the integrity state currently reports as
 * broken and enqueuing each one with the automatic repair service. The handler returns a completed
 * task straight away and does not wait for any repair to run. Together with the notification
 * handler, this lets broken installations be queued again later, not only when they first break.
 */
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Repair;

internal sealed class CheckBrokenPluginInstallationsRequestHandler : IRequestHandler<CheckBrokenPluginInstallationsRequest>
{
    private IPluginInstallationIntegrityState _integrityState;
    private IAutomaticPluginRepairService _repairService;

    public CheckBrokenPluginInstallationsRequestHandler(IPluginInstallationIntegrityState integrityState,
        IAutomaticPluginRepairService repairService)
    {
        _integrityState = integrityState;
        _repairService = repairService;
    }

    public Task Handle(CheckBrokenPluginInstallationsRequest request, CancellationToken cancellationToken)
    {
        // An empty snapshot enqueues nothing; whether repeated keys are merged is left to the
        // repair service.
        foreach (var brokenInstallation in _integrityState.GetBrokenInstallationsSnapshot())
        {
            _repairService.Enqueue(brokenInstallation);
        }

        return Task.CompletedTask;
    }
}
