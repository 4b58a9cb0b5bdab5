using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.CheckNewPlugins;

/// <summary>
/// Offers new plugins for automatic installation: only this plugin, or every plugin when null.
/// </summary>
public sealed record CheckNewPluginsRequest(PluginId? PluginId) : IRequest;
