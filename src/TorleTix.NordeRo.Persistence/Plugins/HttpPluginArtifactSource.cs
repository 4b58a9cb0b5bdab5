/*
 * Builds the download URI for one plugin version without sending a request. Slashes at the joins
 * are trimmed, so base "a/" and artefact path "/b/" give
 * "a/b/packages/{plugin}/versions/{version}".
 */
using Microsoft.Extensions.Options;
using TorleTix.NordeRo.Application.Plugins.Download;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Persistence.Plugins;

public sealed class HttpPluginArtifactSource : IPluginArtifactSource
{
    private readonly IOptions<ApiEndpoints> apiEndpoints;

    public HttpPluginArtifactSource(IOptions<ApiEndpoints> options)
    {
        apiEndpoints = options;
    }

    public Uri GetDownloadUri(PluginId pluginId, PluginVersionId pluginVersionId)
    {
        ApiEndpoints endpointValues = apiEndpoints.Value;
        // The Uri constructor throws if the combined text is not a valid absolute URI.
        return new Uri(
            $"{endpointValues.BaseAddress.TrimEnd('/')}/{endpointValues.ArtefactEndpoint.Trim('/')}/packages/{pluginId.Value}/versions/{pluginVersionId.Value}");
    }
}
