/*
 * Reports broken plugin installations, either by checking one key or by returning a snapshot
 * collection of keys.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;

namespace TorleTix.NordeRo.Application.Plugins.Monitoring;

public interface IPluginInstallationIntegrityState
{
    bool IsBroken(PluginInstallationKey key);

    IReadOnlyCollection<PluginInstallationKey> GetBrokenInstallationsSnapshot();
}
