/*
 * Clears the broken mark on a plugin's list entry when its installation is reported recovered,
 * making the change through the UI dispatcher. Unlike the broken handler, it posts no notification
 * and does not check the integrity state.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using TorleTix.UI.Common.Enums;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginInstallationRecoveredNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginInstallationRecoveredNotification>
{
    public Task Handle(PluginInstallationRecoveredNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            pluginList.RestorePluginInstallationIntegrity(notification.Key);
        });

        return Task.CompletedTask;
    }
}
