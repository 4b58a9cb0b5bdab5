using System.Threading;
using System.Threading.Tasks;

using TorleTix.NordeRo.Application.Plugins.Monitoring;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Commands.Remove;

/// <summary>
/// Stops tracking the files of a removed plugin.
/// </summary>
internal sealed class PluginRemovedFilesMonitorNotificationHandler : INotificationHandler<PluginRemovedNotification>
{
    private readonly IPluginFilesMonitor pluginFilesMonitor;

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginRemovedFilesMonitorNotificationHandler"/> class.
    /// </summary>
    /// <param name="pluginFilesMonitor">Monitor coordinator.</param>
    public PluginRemovedFilesMonitorNotificationHandler(IPluginFilesMonitor pluginFilesMonitor)
    {
        this.pluginFilesMonitor = pluginFilesMonitor;
    }

    /// <inheritdoc />
    public Task Handle(PluginRemovedNotification notification, CancellationToken cancellationToken)
    {
        // Untrack drops every tracked path for the key at once; the handler does not check what
        // the removal actually deleted.
        this.pluginFilesMonitor.Untrack(notification.Key);
        // Work is synchronous, so a completed task is returned and publishing does not wait on
        // this handler.
        return Task.CompletedTask;
    }
}
