using TorleTix.NordeRo.Application.ModifiableApplications.Dtos;

namespace TorleTix.NordeRo.Application.ModifiableApplications;

public interface IRemoteModifiableApplicationGroupRepository
{
    /// <summary>
    /// Fetches the application groups the remote endpoint knows; throws RemoteRepositoryUnavailable
    /// when it cannot be reached.
    /// </summary>
    Task<List<RemoteModifiableApplicationGroupDto>> GetAsync(CancellationToken cancellationToken);
}
