using TorleTix.NordeRo.Application.ModifiableApplications.Dtos;
using MediatR;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplicationGroups;

/// <summary>
/// Fails with RemoteRepositoryUnavailable when the server cannot be reached.
/// </summary>
public sealed record GetRemoteModifiableApplicationGroupsRequest : IRequest<List<RemoteModifiableApplicationGroupDto>>;
