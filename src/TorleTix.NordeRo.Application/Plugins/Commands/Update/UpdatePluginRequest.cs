using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Update;

/// <summary>
/// Request to update an installed plugin to a new version.
/// </summary>
public record UpdatePluginRequest : IRequest
{
    /// <summary>
    /// The ID of the installed plugin group.
    /// </summary>
    public required ModifiableApplicationGroupId ApplicationGroupId { get; init; }

    /// <summary>
    /// The ID of the plugin to update.
    /// </summary>
    public required PluginId PluginId { get; init; }

    /// <summary>
    /// The new version ID to install.
    /// </summary>
    public required PluginVersionId VersionId { get; init; }

    /// <summary>
    /// Whether this is an automatic update (true) or manual update (false).
    /// </summary>
    public bool IsAutoUpdate { get; init; } = false;
}
