/*
 * Clears a plugin's in-progress flag after a failed reinstallation, through the UI dispatcher.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;
using TorleTix.UI.Common.Enums;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginReinstallationFailedNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginReinstallationFailedNotification>
{
    public Task Handle(PluginReinstallationFailedNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            // Installation state is not refreshed here, unlike in the reinstalled handler, so the
            // list keeps whatever state it showed before the attempt.
            pluginList.SetPluginOperationInProgress(notification.Key, false);
        });

        return Task.CompletedTask;
    }
}
