/*
 * Hands an installed add-on's recorded files and folders to the file monitor under its key, unless
 * the install was deferred.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Install;

/// <summary>
/// Starts watching an add-on's files once its install has finished, in place of any earlier version's.
/// </summary>
internal sealed class PluginInstalledFilesMonitorNotificationHandler : INotificationHandler<PluginInstalledNotification>
{
    private readonly IPluginFilesMonitor _pluginFilesMonitor;

    public PluginInstalledFilesMonitorNotificationHandler(IPluginFilesMonitor pluginFilesMonitor)
    {
        _pluginFilesMonitor = pluginFilesMonitor;
    }

    public Task Handle(PluginInstalledNotification notification, CancellationToken cancellationToken)
    {
        // For a deferred install, the monitor is not called at all.
        if (notification.InstallationStatus == InstallationStatus.Deferred)
        {
            return Task.CompletedTask;
        }

        // Replace is called synchronously, so the handler returns an already completed task.
        _pluginFilesMonitor.Replace(
            notification.Key,
            notification.InstalledFiles,
            notification.InstalledFolders);
        return Task.CompletedTask;
    }
}
