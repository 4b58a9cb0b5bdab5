using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Domain.Plugins;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Update;

/// <summary>
/// Notification published after a plugin update is completed.
/// This allows other parts of the system to react to completed plugin updates.
/// </summary>
/// <param name="Key">The unique installation key containing GroupId and PluginId.</param>
/// <param name="PluginVersionId">The new version that was installed.</param>
/// <param name="InstalledFiles">The list of files installed during the update.</param>
/// <param name="InstalledFolders">The list of folders installed during the update.</param>
/// <param name="IsAutoUpdate">Whether this was an automatic update (true) or manual update (false).</param>
/// <param name="InstallationStatus">The installation status.</param>
public sealed record PluginUpdatedNotification(
    PluginInstallationKey Key,
    PluginVersionId PluginVersionId,
    List<string> InstalledFiles,
    List<string> InstalledFolders,
    bool IsAutoUpdate,
    InstallationStatus InstallationStatus
) : INotification;
