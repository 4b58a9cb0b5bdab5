using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Dtos;

/// <summary>
/// An application group as the remote endpoint returns it, listing its applications by id.
/// </summary>
public class RemoteModifiableApplicationGroupDto
{
    public required ModifiableApplicationGroupId Id { get; init; }
    public required string Name { get; init; }
    public string? Description { get; init; }
    public required List<ModifiableApplicationId> ModifiableApplicationIds { get; init; }
}
