/*
 * Answers a GetPluginRequest by passing its plugin id to the remote plugin repository and
 * returning that task unchanged, with no mapping or error handling of its own.
 */
using TorleTix.NordeRo.Application.Plugins.Dtos;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Queries.GetPlugin;

internal sealed class GetPluginRequestHandler : IRequestHandler<GetPluginRequest, RemotePluginDto>
{
    private readonly IRemotePluginRepository repository;

    public GetPluginRequestHandler(IRemotePluginRepository repository)
    {
        this.repository = repository;
    }

    public Task<RemotePluginDto> Handle(
        GetPluginRequest request,
        CancellationToken cancellationToken)
    {
        return repository.GetAsync(request.PluginId, cancellationToken);
    }
}
