/*
 * Records and looks up removed plugin ids, rereading the file on every call rather than caching
 * it. Both calls hold one semaphore, so a concurrent RecordAsync cannot overwrite another's
 * read-modify-write, as long as the callers share this instance.
 */
using System.Text.Json;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.AutomaticInstallation;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Infrastructure.Plugins.AutomaticInstallation;

/// <summary>
/// Keeps the ids of plugins the user removed as a JSON list in "removed-plugins.json" under the
/// data folder.
/// </summary>
internal sealed class RemovedPluginStore(IAppPaths appPaths) : IRemovedPluginStore
{
    private readonly SemaphoreSlim semaphore = new(1, 1);

    private string StorePath => Path.Combine(appPaths.DataDirectory, "removed-plugins.json");

    public async Task RecordAsync(PluginId pluginId, CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            HashSet<Guid> pluginIds = await ReadAsync(cancellationToken).ConfigureAwait(false);
            // Add returns false for an id already present, so recording it again skips the write.
            if (pluginIds.Add(pluginId.Value))
            {
                await File.WriteAllTextAsync(StorePath, JsonSerializer.Serialize(pluginIds), cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            semaphore.Release();
        }
    }

    public async Task<bool> ContainsAsync(PluginId pluginId, CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return (await ReadAsync(cancellationToken).ConfigureAwait(false)).Contains(pluginId.Value);
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// A missing file reads as empty, and so does a file holding "null"; malformed JSON throws to
    /// the caller.
    /// </summary>
    private async Task<HashSet<Guid>> ReadAsync(CancellationToken cancellationToken) =>
        File.Exists(StorePath)
            ? JsonSerializer.Deserialize<HashSet<Guid>>(await File.ReadAllTextAsync(StorePath, cancellationToken).ConfigureAwait(false)) ?? []
            : [];
}
