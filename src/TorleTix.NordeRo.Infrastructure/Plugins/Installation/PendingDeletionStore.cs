/*
 * Keeps a disk-backed queue of deletions. EnqueueAsync appends by rewriting the whole list, and
 * TakeAllAsync returns every entry and deletes the file, so each entry is handed out once. Both
 * hold one semaphore, so an append cannot land between a take's read and its delete and be lost.
 */
using System.Text.Json;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Installation;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

/// <summary>
/// Keeps deletions that could not run as a JSON list in "pending-deletions.json" under the data
/// folder.
/// </summary>
internal sealed class PendingDeletionStore(IAppPaths appPaths) : IPendingDeletionStore
{
    private readonly SemaphoreSlim semaphore = new(1, 1);

    private string StorePath => Path.Combine(appPaths.DataDirectory, "pending-deletions.json");

    public async Task EnqueueAsync(PendingDeletion pendingDeletion, CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            List<PendingDeletion> deletions = await ReadAsync(cancellationToken).ConfigureAwait(false);
            // Entries are not merged, so a key enqueued twice is kept twice.
            deletions.Add(pendingDeletion);
            await File.WriteAllTextAsync(StorePath, JsonSerializer.Serialize(deletions), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            semaphore.Release();
        }
    }

    public async Task<IReadOnlyList<PendingDeletion>> TakeAllAsync(CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            List<PendingDeletion> deletions = await ReadAsync(cancellationToken).ConfigureAwait(false);
            // The file goes before the caller acts on the entries, so a pass that fails midway
            // leaves none of them on disk. With no file, the read gives an empty list and the
            // delete does nothing.
            File.Delete(StorePath);
            return deletions;
        }
        finally
        {
            semaphore.Release();
        }
    }

    private async Task<List<PendingDeletion>> ReadAsync(CancellationToken cancellationToken) =>
        File.Exists(StorePath)
            ? JsonSerializer.Deserialize<List<PendingDeletion>>(await File.ReadAllTextAsync(StorePath, cancellationToken).ConfigureAwait(false)) ?? []
            : [];
}
