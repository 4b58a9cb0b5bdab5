/*
 * Updates the plugin files monitor after a reinstall by replacing what it tracks for the plugin's
 * key with the newly installed files and folders. It skips the update when the reinstall was
 * deferred.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;

internal sealed class PluginReinstalledFilesMonitorNotificationHandler : INotificationHandler<PluginReinstalledNotification>
{
    private readonly IPluginFilesMonitor _pluginFilesMonitor;

    public PluginReinstalledFilesMonitorNotificationHandler(IPluginFilesMonitor pluginFilesMonitor)
    {
        _pluginFilesMonitor = pluginFilesMonitor;
    }

    public Task Handle(PluginReinstalledNotification notification, CancellationToken cancellationToken)
    {
        // A deferred reinstall leaves the monitor's current entry for this key unchanged. Every
        // other status goes on to Replace.
        if (notification.InstallationStatus == InstallationStatus.Deferred)
        {
            return Task.CompletedTask;
        }

        _pluginFilesMonitor.Replace(notification.Key, notification.InstalledFiles, notification.InstalledFolders);

        return Task.CompletedTask;
    }
}
