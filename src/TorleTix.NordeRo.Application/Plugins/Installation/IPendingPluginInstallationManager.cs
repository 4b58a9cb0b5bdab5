/*
 * Contract for cancelling a pending plugin installation identified by its installation key.
 */
namespace TorleTix.NordeRo.Application.Plugins.Installation;

public interface IPendingPluginInstallationManager
{
    Task CancelAsync(PluginInstallationKey key, CancellationToken cancellationToken);
}
