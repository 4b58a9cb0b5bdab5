/*
 * A MediatR request that one handler answers with a RemotePluginDto for the given plugin
 * identifier.
 */
using TorleTix.NordeRo.Application.Plugins.Dtos;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Queries.GetPlugin;

public sealed record GetPluginRequest(
    PluginId PluginId)
    : IRequest<RemotePluginDto>;
