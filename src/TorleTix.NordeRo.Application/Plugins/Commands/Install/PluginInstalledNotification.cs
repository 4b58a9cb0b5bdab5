/*
 * MediatR notification describing a finished plugin installation, with its key, the installed
 * version, whether it was automatic, and its resulting status.
 */
using System.Collections.Generic;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Install;

public sealed record PluginInstalledNotification(
    PluginInstallationKey Key,
    PluginVersionId PluginVersionId,
    List<string> InstalledFiles,
    List<string> InstalledFolders,
    bool IsAutoInstall,
    InstallationStatus InstallationStatus
) : INotification;
