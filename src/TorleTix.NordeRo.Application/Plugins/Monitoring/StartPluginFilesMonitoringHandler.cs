/*
 * Starts file monitoring for the locally installed plugins of each application group when the
 * groups are received. The local repository is queried once per group, and each plugin's installed
 * files and folders are handed to the monitor under a key made from the group id and plugin id.
 */
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplicationGroups;

using MediatR;

namespace TorleTix.NordeRo.Application.Plugins.Monitoring;

internal sealed class StartPluginFilesMonitoringHandler
    : INotificationHandler<ApplicationGroupsReceivedNotification>
{
    private readonly ILocalPluginRepository localPluginRepository;
    private readonly IPluginFilesMonitor pluginFilesMonitor;

    public StartPluginFilesMonitoringHandler(
        ILocalPluginRepository localPluginRepository,
        IPluginFilesMonitor pluginFilesMonitor)
    {
        this.localPluginRepository = localPluginRepository;
        this.pluginFilesMonitor = pluginFilesMonitor;
    }

    public async Task Handle(ApplicationGroupsReceivedNotification notification, CancellationToken cancellationToken)
    {
        // An empty group list returns at once, so neither the repository nor the monitor is
        // called.
        if (notification.ApplicationGroupIds.Count == 0)
        {
            return;
        }

        foreach (var applicationGroupId in notification.ApplicationGroupIds)
        {
            // Passing a one-element list keeps the current group id in hand, so each returned
            // plugin is keyed to the group it was loaded for; one combined query could not tell
            // the groups apart.
            var plugins = await localPluginRepository
                .GetAsync([applicationGroupId], cancellationToken)
                .ConfigureAwait(false);

            foreach (var plugin in plugins)
            {
                pluginFilesMonitor.Track(
                    new PluginInstallationKey(applicationGroupId, plugin.Id),
                    plugin.InstalledFiles,
                    plugin.InstalledFolders);
            }
        }
    }
}
