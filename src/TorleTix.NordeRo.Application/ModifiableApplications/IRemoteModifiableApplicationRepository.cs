using TorleTix.NordeRo.Application.ModifiableApplications.Dtos;

namespace TorleTix.NordeRo.Application.ModifiableApplications;

public interface IRemoteModifiableApplicationRepository
{
    /// <summary>
    /// Fetches the applications the remote endpoint knows; throws RemoteRepositoryUnavailable when
    /// it cannot be reached.
    /// </summary>
    Task<List<RemoteModifiableApplicationDto>> GetAsync(CancellationToken cancellationToken);
}
