/*
 * Contract for fetching remote product group DTOs as a list, with cancellation.
 */
using TorleTix.NordeRo.Application.ProductGroups.Dtos;

namespace TorleTix.NordeRo.Application.ProductGroups;

public interface IRemoteProductGroupRepository
{
    Task<List<RemoteProductGroupDto>> GetAsync(CancellationToken cancellationToken);
}
