using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.ProductGroups;
using MediatR;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

/// <summary>
/// Hands a fresh licence snapshot to the plugin list on the UI thread; the list ignores snapshots
/// of another session.
/// </summary>
public sealed class ProductAccessRefreshedNotificationHandler(
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList)
    : INotificationHandler<ProductAccessRefreshedNotification>
{
    public Task Handle(ProductAccessRefreshedNotification notification, CancellationToken cancellationToken)
    {
        uiDispatcher.Invoke(() =>
        {
            pluginList.ApplyProductAccess(notification.Snapshot);
        });

        return Task.CompletedTask;
    }
}
