using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

/// <summary>
/// Only clears the busy flag that the start notice set; installation state is left as it was.
/// </summary>
public sealed class PluginInstallationFailedNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginInstallationFailedNotification>
{
    public Task Handle(PluginInstallationFailedNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            pluginList.SetPluginOperationInProgress(notification.Key, false);
        });

        return Task.CompletedTask;
    }
}
