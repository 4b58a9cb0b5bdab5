/*
 * Store of pending deletions: each is enqueued singly, and all are fetched together as one
 * read-only list.
 */
namespace TorleTix.NordeRo.Application.Plugins.Installation;

public interface IPendingDeletionStore
{
    Task EnqueueAsync(PendingDeletion pendingDeletion, CancellationToken cancellationToken);

    Task<IReadOnlyList<PendingDeletion>> TakeAllAsync(CancellationToken cancellationToken);
}
