using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Update;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

/// <summary>
/// Marks the plugin busy on the UI thread while the update runs; the updated notification clears
/// it.
/// </summary>
public sealed class PluginUpdatingNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<PluginUpdatingNotification>
{
    public Task Handle(PluginUpdatingNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            pluginList.SetPluginOperationInProgress(notification.Key, true);
        });

        return Task.CompletedTask;
    }
}
