/*
 * Returns an async-disposable handle for an installation key, which callers release by disposing
 * it.
 */
namespace TorleTix.NordeRo.Application.Plugins.Installation;

public interface IPluginOperationCoordinator
{
    ValueTask<IAsyncDisposable> AcquireAsync(
        PluginInstallationKey key,
        CancellationToken cancellationToken);
}
