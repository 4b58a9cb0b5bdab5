using TorleTix.NordeRo.Domain.ModifiableApplications;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplicationGroups;

/// <summary>
/// Published once the application groups have been read from the remote endpoint.
/// </summary>
public sealed record ApplicationGroupsReceivedNotification(
    IReadOnlyList<ModifiableApplicationGroupId> ApplicationGroupIds) : INotification;
