/*
 * MediatR notification that carries only the installation key of a plugin whose reinstallation
 * failed.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;

public sealed record PluginReinstallationFailedNotification(PluginInstallationKey Key)
: INotification;
