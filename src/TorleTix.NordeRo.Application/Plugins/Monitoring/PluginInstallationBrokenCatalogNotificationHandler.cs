/*
 * Marks an installation as broken in the shared PluginCatalog when the broken-installation
 * notification arrives, using the notification's key.
 */
using TorleTix.NordeRo.Application.Plugins.Commands.Install;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Monitoring;

internal sealed class PluginInstallationBrokenCatalogNotificationHandler
    : INotificationHandler<PluginInstallationBrokenNotification>
{
    private readonly PluginCatalog pluginCatalog;

    public PluginInstallationBrokenCatalogNotificationHandler(PluginCatalog pluginCatalog)
    {
        this.pluginCatalog = pluginCatalog;
    }

    public Task Handle(PluginInstallationBrokenNotification notification, CancellationToken cancellationToken)
    {
        pluginCatalog.RecordInstallationBroken(notification.Key);

        // Nothing is awaited, so an already completed task is returned and the cancellation token
        // goes unused.
        return Task.CompletedTask;
    }
}
