/*
 * Handles a finished installation by refreshing the plugin's installation state and clearing its
 * in-progress flag, both inside one UI dispatcher callback.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginInstalledNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginInstalledNotification>
{
    public Task Handle(PluginInstalledNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            // The refresh runs before the flag is cleared, in the same order the reinstalled and
            // removed handlers use.
            pluginList.RefreshPluginInstallationState(notification.Key);
            pluginList.SetPluginOperationInProgress(notification.Key, false);
        });

        return Task.CompletedTask;
    }
}
