/*
 * Keeps one shared Plugin instance per application group and plugin id, so repeated loads hand
 * back the same objects and later installation changes land on them. GetOrAdd stores plugins it
 * has not seen and, for known keys, copies the freshly loaded remote fields onto the held instance
 * instead of replacing it. The Record methods look an instance up by key and forward one
 * installation change to it. All dictionary access runs under a single lock, so loads and recorded
 * changes never interleave.
 */
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins;

internal sealed class PluginCatalog
{
    private readonly Lock _syncRoot = new();
    private readonly Dictionary<PluginInstallationKey, Plugin> _plugins = new();

    public IReadOnlyList<Plugin> GetOrAdd(IReadOnlyList<Plugin> plugins)
    {
        // Results keep input order; if one call contains the same key twice, the first is stored,
        // the second is synchronized onto it, and both positions hold that same instance.
        var result = new List<Plugin>(plugins.Count);

        lock (_syncRoot)
        {
            foreach (var plugin in plugins)
            {
                var pluginInstallationKey = new PluginInstallationKey(plugin.ApplicationGroupId, plugin.Id);

                if (!_plugins.TryGetValue(pluginInstallationKey, out var catalogPlugin))
                {
                    catalogPlugin = plugin;
                    _plugins.Add(pluginInstallationKey, plugin);
                }
                else
                {
                    // The held instance wins, so callers keep the object other code may already
                    // reference.
                    Synchronize(catalogPlugin, plugin);
                }

                result.Add(catalogPlugin);
            }
        }

        return result;
    }

    public void RecordInstallation(PluginInstallationKey key, PluginVersion version)
    {
        lock (_syncRoot)
        {
            if (!_plugins.TryGetValue(key, out var plugin))
            {
                // A key not yet loaded through GetOrAdd is ignored silently, so the change is lost
                // rather than queued.
                return;
            }

            plugin.Install(version);
        }
    }

    public void RecordRemoval(PluginInstallationKey key)
    {
        lock (_syncRoot)
        {
            if (!_plugins.TryGetValue(key, out var plugin))
            {
                return;
            }

            plugin.Uninstall();
        }
    }

    public void RecordInstallationBroken(PluginInstallationKey key)
    {
        lock (_syncRoot)
        {
            if (!_plugins.TryGetValue(key, out var plugin))
            {
                return;
            }

            plugin.MarkInstallationAsBroken();
        }
    }
    
    public void RecordInstallationRecovered(PluginInstallationKey key)
    {
        lock (_syncRoot)
        {
            if (!_plugins.TryGetValue(key, out var plugin))
            {
                return;
            }

            plugin.RestoreInstallationIntegrity();
        }
    }
    
    /// <summary>
    /// Only remote-sourced fields are copied; the loaded instance's installed version and broken
    /// flag are discarded, so the held instance keeps the installation state recorded through the
    /// Record methods.
    /// </summary>
    private static void Synchronize(Plugin catalogPlugin, Plugin loadedPlugin)
    {
        catalogPlugin.ApplyRemoteState(
            loadedPlugin.ApplicationGroupId,
            loadedPlugin.Name,
            loadedPlugin.Description,
            loadedPlugin.InstructionUrl,
            loadedPlugin.Icon,
            loadedPlugin.IsFree,
            loadedPlugin.IsRequired,
            loadedPlugin.IsNew,
            loadedPlugin.LastAvailableVersion);
    }
}
