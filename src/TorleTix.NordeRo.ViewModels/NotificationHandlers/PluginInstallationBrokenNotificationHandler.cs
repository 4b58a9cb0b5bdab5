/*
 * Reacts to a broken-installation notification in three steps: it resolves the plugin's display
 * name, rechecks the shared integrity state, and then, on the UI thread, marks the plugin in the
 * list and posts an error to the notification center. A failed name lookup or a failed UI update
 * is logged as a warning and does not propagate.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using TorleTix.NordeRo.Application.Plugins.Queries.GetPlugin;
using TorleTix.UI.Common.Args.Message;
using TorleTix.UI.Common.Enums;
using MediatR;
using Microsoft.Extensions.Logging;

namespace TorleTix.NordeRo.ViewModels.NotificationHandlers;

public sealed class PluginInstallationBrokenNotificationHandler(
    ISender sender,
    IUiDispatcher uiDispatcher,
    PluginListViewModel pluginList,
    NotificationCenterViewModel notificationCenter,
    IPluginInstallationIntegrityState integrityState,
    ILogger<PluginInstallationBrokenNotificationHandler> logger)
    : INotificationHandler<PluginInstallationBrokenNotification>
{
    public async Task Handle(PluginInstallationBrokenNotification notification, CancellationToken cancellationToken)
    {
        string pluginName;

        try
        {
            var plugin = await sender.Send(new GetPluginRequest(notification.Key.PluginId), cancellationToken);
            pluginName = plugin.Name;
        }
        catch (Exception exception)
        {
            logger.LogWarning(
                exception,
                "Unable to load the damaged plugin name.");

            // Falls back to the raw plugin id value so that the error message still identifies the
            // plugin.
            pluginName = notification.Key.PluginId.Value.ToString();
        }

        // The integrity state is read after the awaited lookup, so a key that is no longer
        // reported broken by then gets no marking and no message.
        if (!integrityState.IsBroken(notification.Key))
        {
            return;
        }

        try
        {
            uiDispatcher.Invoke(() =>
            {
                pluginList.MarkPluginInstallationAsBroken(notification.Key);

                notificationCenter.AddNotification(new MessageArgs
                {
                    MessageType = MessageType.Error,
                    Text = $"Упс-с, кто-то сломал \"{pluginName}\""
                });
            });
        }
        catch (Exception exception)
        {
            logger.LogWarning(
                exception,
                "Unable to display the damaged plugin notification.");
        }
    }
}
