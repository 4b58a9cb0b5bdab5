using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins.Download;

public interface IDownloadService
{
    /// <summary>
    /// Downloads the package of one plugin version and returns the path of the saved package file.
    /// Failures are thrown as DownloadFailedException.
    /// </summary>
    Task<string> DownloadPluginAsync(PluginId pluginId, PluginVersionId pluginVersionId, CancellationToken cancellationToken);
}
