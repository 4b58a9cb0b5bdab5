/*
 * MediatR command with no response value, naming a plugin and the application group to remove it
 * from.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Remove;

public record RemovePluginRequest : IRequest
{
	/// <summary>
	/// Both ids are required, so an object initializer that omits either one does not compile.
	/// </summary>
	public required ModifiableApplicationGroupId ApplicationGroupId { get; init; }

	public required PluginId PluginId { get; init; }
}
