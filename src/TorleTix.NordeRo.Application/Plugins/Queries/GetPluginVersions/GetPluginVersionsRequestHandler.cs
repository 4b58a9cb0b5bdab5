/*
 * Answers a GetPluginVersionsRequest by fetching every version for the request's Id from the
 * remote version repository. Unlike the other query handlers here it is public and awaits the
 * call.
 */
using TorleTix.NordeRo.Domain.Plugins;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Queries.GetPluginVersions;

public class GetPluginVersionsRequestHandler : IRequestHandler<GetPluginVersionsRequest, List<PluginVersion>>
{
    private readonly IRemotePluginVersionRepository repository;

    public GetPluginVersionsRequestHandler(IRemotePluginVersionRepository repository)
    {
        this.repository = repository;
    }

    public async Task<List<PluginVersion>> Handle(GetPluginVersionsRequest request, CancellationToken ct)
    {
        return await repository.GetAllAsync(request.Id, ct);
    }
}
