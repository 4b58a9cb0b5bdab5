/*
 * Handles a completed reinstallation the same way as a completed installation: it refreshes the
 * plugin's installation state, then clears its in-progress flag, both in one UI dispatcher
 * callback.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;
using TorleTix.UI.Common.Enums;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginReinstalledNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginReinstalledNotification>
{
    public Task Handle(PluginReinstalledNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            pluginList.RefreshPluginInstallationState(notification.Key);
            // Clearing the flag last undoes the true value that the reinstalling handler set.
            pluginList.SetPluginOperationInProgress(notification.Key, false);
        });

        return Task.CompletedTask;
    }
}
