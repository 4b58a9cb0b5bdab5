/*
 * Answers a GetPluginVersionRequest by forwarding the plugin id and version id to the remote
 * plugin version repository and returning its task as is, so any exception or cancellation comes
 * straight from the repository.
 */
using TorleTix.NordeRo.Domain.Plugins;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Queries.GetPluginVersion;

internal sealed class GetPluginVersionRequestHandler : IRequestHandler<GetPluginVersionRequest, PluginVersion>
{
    private readonly IRemotePluginVersionRepository repository;

    public GetPluginVersionRequestHandler(IRemotePluginVersionRepository repository)
    {
        this.repository = repository;
    }

    public Task<PluginVersion> Handle(
        GetPluginVersionRequest request,
        CancellationToken cancellationToken)
    {
        return repository.GetAsync(request.PluginId, request.PluginVersionId, cancellationToken);
    }
}
