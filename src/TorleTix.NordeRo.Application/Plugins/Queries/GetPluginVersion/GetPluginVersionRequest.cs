/*
 * A MediatR request for one PluginVersion, identified by both plugin and version identifiers.
 */
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Queries.GetPluginVersion;

public sealed record GetPluginVersionRequest(
    PluginId PluginId,
    PluginVersionId PluginVersionId)
    : IRequest<PluginVersion>;
