/*
 * MediatR notification that a plugin installation was removed, with read-only lists of its
 * installed files and folders.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Remove;

public sealed record PluginRemovedNotification(
	PluginInstallationKey Key,
	IReadOnlyList<string> InstalledFiles,
	IReadOnlyList<string> InstalledFolders
) : INotification;
