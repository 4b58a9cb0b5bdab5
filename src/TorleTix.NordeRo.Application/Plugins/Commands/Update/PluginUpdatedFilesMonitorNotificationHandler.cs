using System.Threading;
using System.Threading.Tasks;

using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Update;

/// <summary>
/// Notifies <see cref="IPluginFilesMonitor"/> of the files and folders installed by a completed update,
/// unless the installation was deferred.
/// </summary>
internal sealed class PluginUpdatedFilesMonitorNotificationHandler : INotificationHandler<PluginUpdatedNotification>
{
    private readonly IPluginFilesMonitor pluginFilesMonitor;

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginUpdatedFilesMonitorNotificationHandler"/> class.
    /// </summary>
    /// <param name="pluginFilesMonitor">Monitor coordinator.</param>
    public PluginUpdatedFilesMonitorNotificationHandler(IPluginFilesMonitor pluginFilesMonitor)
    {
        this.pluginFilesMonitor = pluginFilesMonitor;
    }

    /// <inheritdoc />
    public Task Handle(PluginUpdatedNotification notification, CancellationToken cancellationToken)
    {
        // A deferred install has not yet placed its files, so replacing the tracked set now would
        // point the monitor at paths that may not exist; tracking stays on the previous set.
        if (notification.InstallationStatus is InstallationStatus.Deferred)
        {
            return Task.CompletedTask;
        }

        // Replace swaps the whole tracked set for this key, so files dropped by the update stop
        // being watched in the same call.
        this.pluginFilesMonitor.Replace(
            notification.Key,
            notification.InstalledFiles,
            notification.InstalledFolders);

        return Task.CompletedTask;
    }
}
