using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.ModifiableApplications.Dtos;

/// <summary>
/// An application as the remote endpoint returns it.
/// </summary>
public class RemoteModifiableApplicationDto
{
    public required ModifiableApplicationId Id { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// Folder the application loads plugins from; optional.
    /// </summary>
    public string? PluginPath { get; init; }
}
