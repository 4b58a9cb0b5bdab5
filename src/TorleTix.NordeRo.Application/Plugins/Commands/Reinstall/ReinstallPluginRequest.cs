/*
 * MediatR request, returning no value, to reinstall a plugin in an application group; unlike the
 * install request, it names no version.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;

public record ReinstallPluginRequest : IRequest
{
    public required ModifiableApplicationGroupId ApplicationGroupId { get; init; }
    public required PluginId PluginId { get; init; }

    /// <summary>
    /// Neither this nor Trigger is required, so each takes its type's default value when omitted.
    /// </summary>
    public InstallationConflictPolicy ConflictPolicy { get; init; }

    public ReinstallTrigger Trigger { get; init; }
}
