/*
 * Handles a launch request by passing the requested application to the launcher and wrapping its
 * synchronous success flag in a completed task.
 */
using TorleTix.NordeRo.Application.Desktop;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Commands.LaunchApplication;

internal sealed class LaunchApplicationRequestHandler(IApplicationLauncher applicationLauncher)
    : IRequestHandler<LaunchApplicationRequest, bool>
{
    public Task<bool> Handle(LaunchApplicationRequest request, CancellationToken ct)
        => Task.FromResult(applicationLauncher.TryLaunch(request.Application));
}
