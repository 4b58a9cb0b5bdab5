using System.Collections.Concurrent;
using TorleTix.NordeRo.Application.Plugins.Installation;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

/// <summary>
/// One async lock per installation key, kept for the life of the process; the keys are bounded by
/// the catalogue.
/// </summary>
internal sealed class PluginOperationCoordinator : IPluginOperationCoordinator
{
    private readonly ConcurrentDictionary<PluginInstallationKey, SemaphoreSlim> semaphores = new();

    public async ValueTask<IAsyncDisposable> AcquireAsync(PluginInstallationKey key, CancellationToken cancellationToken)
    {
        SemaphoreSlim semaphore = semaphores.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new Lease(semaphore);
    }

    /// <summary>
    /// Releases once, however often it is disposed.
    /// </summary>
    private sealed class Lease(SemaphoreSlim semaphore) : IAsyncDisposable
    {
        private int released;

        public ValueTask DisposeAsync()
        {
            if (Interlocked.Exchange(ref released, 1) == 0)
            {
                semaphore.Release();
            }

            return ValueTask.CompletedTask;
        }
    }
}
