/*
 * Settings with defaults: a five-second reconciliation interval and a 64 KiB watcher buffer.
 */
namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

public sealed class PluginFilesMonitorOptions
{
    public TimeSpan ReconciliationInterval { get; set; } = TimeSpan.FromSeconds(5);

    public int WatcherBufferSize { get; set; } = 64 * 1024;
}
