/*
 * MediatR notification announcing that a plugin version is being installed under a key, and
 * whether this is an automatic install.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Install;

public sealed record PluginInstallingNotification(
    PluginInstallationKey Key,
    PluginVersionId PluginVersionId,
    bool IsAutoInstall
) : INotification;
