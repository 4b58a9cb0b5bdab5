/*
 * Contract for monitoring plugin files and folders by installation key: paths can be tracked,
 * replaced or untracked, and BeginUpdate returns a disposable scope for one key.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;

namespace TorleTix.NordeRo.Application.Plugins.Monitoring;

public interface IPluginFilesMonitor
{
    IDisposable BeginUpdate(PluginInstallationKey key);

    void Track(
        PluginInstallationKey key,
        IEnumerable<string> filePaths,
        IEnumerable<string> folderPaths);

    void Untrack(PluginInstallationKey key);

    void Replace(
        PluginInstallationKey key,
        IEnumerable<string> filePaths,
        IEnumerable<string> folderPaths);
}
