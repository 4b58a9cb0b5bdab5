/*
 * Marks an installation as recovered in the shared PluginCatalog when the recovered-installation
 * notification arrives, using the notification's key.
 */
using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Monitoring;

internal sealed class PluginInstallationRecoveredCatalogNotificationHandler
    : INotificationHandler<PluginInstallationRecoveredNotification>
{
    private readonly PluginCatalog pluginCatalog;

    public PluginInstallationRecoveredCatalogNotificationHandler(PluginCatalog pluginCatalog)
    {
        this.pluginCatalog = pluginCatalog;
    }

    public Task Handle(PluginInstallationRecoveredNotification notification, CancellationToken cancellationToken)
    {
        pluginCatalog.RecordInstallationRecovered(notification.Key);

        // The catalog update runs synchronously, so a completed task is returned and cancellation
        // is not checked.
        return Task.CompletedTask;
    }
}
