using TorleTix.NordeRo.Application.ModifiableApplications.Dtos;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplicationGroups;

/// <summary>
/// Reads the remote application groups and announces their ids, so plugins installed earlier in
/// those groups are watched again.
/// </summary>
internal sealed class GetRemoteModifiableApplicationGroupsRequestHandler(
    IRemoteModifiableApplicationGroupRepository repository,
    IPublisher publisher) : IRequestHandler<GetRemoteModifiableApplicationGroupsRequest, List<RemoteModifiableApplicationGroupDto>>
{
    public async Task<List<RemoteModifiableApplicationGroupDto>> Handle(
        GetRemoteModifiableApplicationGroupsRequest request,
        CancellationToken ct)
    {
        List<RemoteModifiableApplicationGroupDto> groups = await repository.GetAsync(ct)
            .ConfigureAwait(false);

        // The notification is awaited, so monitoring has started when the groups are returned.
        await publisher.Publish(
                new ApplicationGroupsReceivedNotification([.. groups.Select(group => group.Id)]),
                ct)
            .ConfigureAwait(false);

        return groups;
    }
}
