/*
 * MediatR notification reporting a broken plugin installation, identified only by its installation
 * key.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Install;

public sealed record PluginInstallationBrokenNotification(
    PluginInstallationKey Key
) : INotification;
