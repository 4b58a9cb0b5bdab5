/*
 * Answers GetRemoteProductGroupsRequest by returning the remote product group repository's task
 * directly, without awaiting or transforming it. The request's contents are never read, and only
 * the cancellation token is passed on to the repository.
 */
using TorleTix.NordeRo.Application.ProductGroups.Dtos;
using MediatR;

namespace TorleTix.NordeRo.Application.ProductGroups.Queries.GetRemoteProductGroups;

internal sealed class GetRemoteProductGroupsRequestHandler : IRequestHandler<GetRemoteProductGroupsRequest, List<RemoteProductGroupDto>>
{
    private IRemoteProductGroupRepository _repository;

    public GetRemoteProductGroupsRequestHandler(IRemoteProductGroupRepository repository)
    {
        _repository = repository;
    }

    public Task<List<RemoteProductGroupDto>> Handle(GetRemoteProductGroupsRequest request, CancellationToken cancellationToken)
    {
        return _repository.GetAsync(cancellationToken);
    }
}
