/*
 * Sets a plugin's in-progress flag when removal begins, through the UI dispatcher, and the removed
 * handler clears it again. Only the flag changes here; the installation state is refreshed once
 * removal completes.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Remove;
using TorleTix.UI.Common.Enums;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginRemovingNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginRemovingNotification>
{
    public Task Handle(PluginRemovingNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            pluginList.SetPluginOperationInProgress(notification.Key, true);
        });

        return Task.CompletedTask;
    }
}
