/*
 * Marks a plugin as busy when its installation starts, through the UI dispatcher. The installed
 * handler clears the flag again, and the installation state itself is left untouched here.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.UI.Common.Enums;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginInstallingNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginInstallingNotification>
{
    public Task Handle(PluginInstallingNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            pluginList.SetPluginOperationInProgress(notification.Key, true);
        });

        return Task.CompletedTask;
    }
}
