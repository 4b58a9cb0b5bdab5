/*
 * MediatR notification for a completed reinstallation, carrying the installation key, the plugin
 * version, the installed files and folders, and the resulting status.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;

public sealed record PluginReinstalledNotification(
	PluginInstallationKey Key,
	PluginVersionId PluginVersionId,
	List<string> InstalledFiles,
	List<string> InstalledFolders,
	InstallationStatus InstallationStatus
) : INotification;
