using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.ModifiableApplications;

/// <summary>
/// The list of modifiable applications stored on this computer.
/// </summary>
public interface ILocalModifiableApplicationRepository
{
    Task<IReadOnlyCollection<ModifiableApplication>> GetAsync(CancellationToken ct);

    Task SaveAsync(IEnumerable<ModifiableApplication> modifiableApplications, CancellationToken ct);
}
