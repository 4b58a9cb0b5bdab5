using TorleTix.NordeRo.Application.Desktop;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.TrackApplications;

internal sealed class TrackApplicationsRequestHandler(IProcessMonitor processMonitor)
    : IRequestHandler<TrackApplicationsRequest>
{
    /// <summary>
    /// Hands the applications to the process monitor, which reports state changes through its
    /// event.
    /// </summary>
    public Task Handle(TrackApplicationsRequest request, CancellationToken ct)
    {
        processMonitor.Track(request.Applications);

        return Task.CompletedTask;
    }
}
