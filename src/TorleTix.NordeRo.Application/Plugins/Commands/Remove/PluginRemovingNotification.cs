/*
 * MediatR notification that carries the installation key of a plugin about to be removed.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Remove;

public sealed record PluginRemovingNotification(PluginInstallationKey Key) : INotification;
