using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.ModifiableApplications;

/// <summary>
/// Revit settings saved per application group.
/// </summary>
public interface IApplicationSettingsStore
{
    Task<RevitSettings> LoadAsync(ModifiableApplicationGroupId groupId, CancellationToken ct);

    Task SaveAsync(ModifiableApplicationGroupId groupId, RevitSettings settings, CancellationToken ct);
}
