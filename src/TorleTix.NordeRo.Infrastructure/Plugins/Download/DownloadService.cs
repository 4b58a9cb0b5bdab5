using System.Net;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Download;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Download;

/// <summary>
/// Fetches a plugin version's package with the authenticated API client and keeps it as
/// "packages\&lt;pluginId&gt;_&lt;versionId&gt;.zip" under the cache folder; a later download of the
/// same version overwrites it.
/// </summary>
internal sealed class DownloadService(
    HttpClient httpClient,
    IPluginArtifactSource artifactSource,
    IAppPaths appPaths) : IDownloadService
{
    public async Task<string> DownloadPluginAsync(PluginId pluginId, PluginVersionId pluginVersionId, CancellationToken cancellationToken)
    {
        Uri uri = artifactSource.GetDownloadUri(pluginId, pluginVersionId);
        string filePath = Path.Combine(appPaths.CacheDirectory, "packages", $"{pluginId}_{pluginVersionId}.zip");
        try
        {
            using HttpResponseMessage response = await httpClient
                .GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new DownloadFailedException(
                    $"The package of plugin '{pluginId}' version '{pluginVersionId}' could not be downloaded: {(int)response.StatusCode} ({response.StatusCode}).",
                    response.StatusCode switch
                    {
                        HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => DownloadFailureReason.AccessDenied,
                        HttpStatusCode.NotFound => DownloadFailureReason.NotFound,
                        _ => DownloadFailureReason.ServerError
                    },
                    response.StatusCode);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
            await using FileStream file = File.Create(filePath);
            await response.Content.CopyToAsync(file, cancellationToken).ConfigureAwait(false);
            return filePath;
        }
        // The body breaking off mid-transfer is an IOException too, so it is told apart from
        // the file itself failing.
        catch (Exception exception) when (exception is HttpRequestException or HttpIOException)
        {
            throw new DownloadFailedException(exception.Message, DownloadFailureReason.Network, (exception as HttpRequestException)?.StatusCode, exception);
        }
        // The client's own timeout surfaces as a cancellation the caller did not ask for.
        catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested)
        {
            throw new DownloadFailedException(exception.Message, DownloadFailureReason.Timeout, exception);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            throw new DownloadFailedException(exception.Message, DownloadFailureReason.Storage, exception);
        }
    }
}
