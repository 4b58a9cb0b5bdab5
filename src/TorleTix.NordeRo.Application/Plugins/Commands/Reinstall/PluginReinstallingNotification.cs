/*
 * MediatR notification that a reinstallation of the given installation key with the given plugin
 * version is starting.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;

public sealed record PluginReinstallingNotification(
	PluginInstallationKey Key,
	PluginVersionId PluginVersionId
) : INotification;
