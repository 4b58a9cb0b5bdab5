/*
 * After a plugin is removed, refreshes its installation state in the list and then clears the
 * in-progress flag that the removing handler set. Both steps run inside one UI dispatcher
 * callback.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Remove;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginRemovedNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginRemovedNotification>
{
    public Task Handle(PluginRemovedNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            pluginList.RefreshPluginInstallationState(notification.Key);
            pluginList.SetPluginOperationInProgress(notification.Key, false);
        });

        return Task.CompletedTask;
    }
}
