/*
 * A MediatR request that returns a read-only list of plugins for the given application groups.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Queries.GetPlugins
{
    public record GetPluginsRequest
        : IRequest<IReadOnlyList<Plugin>>
    {
        /// <summary>
        /// Must be set in the object initializer, though the List itself can still be changed
        /// afterwards.
        /// </summary>
        public required List<ModifiableApplicationGroupId> ApplicationGroupIds { get; init; }
    }
}
