/*
 * A MediatR request for a plugin's version list, where callers must set Id when they create it.
 */
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Queries.GetPluginVersions;

public record GetPluginVersionsRequest 
    : IRequest<List<PluginVersion>>
{
    public required PluginId Id { get; init; }
}
