/*
 * Sets a plugin's in-progress flag when reinstallation starts, via the UI dispatcher. Either the
 * reinstalled or the reinstallation-failed handler clears it afterwards, and no installation state
 * is refreshed at this point.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;
using TorleTix.UI.Common.Enums;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginReinstallingNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginReinstallingNotification>
{
    public Task Handle(PluginReinstallingNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            pluginList.SetPluginOperationInProgress(notification.Key, true);
        });

        return Task.CompletedTask;
    }
}
