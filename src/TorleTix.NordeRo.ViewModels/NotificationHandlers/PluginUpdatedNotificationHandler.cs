/*
 * When an update finishes, re-reads the plugin's installation state and then clears its busy flag,
 * both through the UI dispatcher.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Update;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginUpdatedNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginUpdatedNotification>
{
    public Task Handle(PluginUpdatedNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            // The state is refreshed first, so the flag is cleared only once the new state is in
            // place.
            pluginList.RefreshPluginInstallationState(notification.Key);
            pluginList.SetPluginOperationInProgress(notification.Key, false);
        });

        return Task.CompletedTask;
    }
}
