/*
 * MediatR request with no parameters whose handler returns the list of remote product groups.
 */
using TorleTix.NordeRo.Application.ProductGroups.Dtos;
using MediatR;

namespace TorleTix.NordeRo.Application.ProductGroups.Queries.GetRemoteProductGroups;

public record GetRemoteProductGroupsRequest
    : IRequest<List<RemoteProductGroupDto>>;
