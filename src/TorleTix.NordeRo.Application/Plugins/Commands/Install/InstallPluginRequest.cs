/*
 * MediatR request, returning no value, that names the application group, plugin and exact version
 * to install.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Install;

public record InstallPluginRequest : IRequest
{
    public required ModifiableApplicationGroupId ApplicationGroupId { get; init; }
    public required PluginId PluginId { get; init; }
    public required PluginVersionId VersionId { get; init; }

    /// <summary>
    /// Optional, so it stays false unless the caller sets it.
    /// </summary>
    public bool IsAutoInstall { get; init; }
}
