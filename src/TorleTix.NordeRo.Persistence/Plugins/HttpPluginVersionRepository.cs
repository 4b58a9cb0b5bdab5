/*
 * Retrieves one version or all versions of a plugin from the remote API, deserializing directly
 * from the response stream with injected serializer options. URLs are PluginEndpoint, the plugin
 * id, "versions" and optionally the version id, joined without slash trimming. On a non-success
 * status CreateExceptionAsync reads the body as text and builds an HttpRequestException, which the
 * public method throws.
 */
using TorleTix.NordeRo.Application.Plugins;
using TorleTix.NordeRo.Domain.Plugins;
using Microsoft.Extensions.Options;
using System.Net.Http;
using System.Text.Json;

namespace TorleTix.NordeRo.Persistence.Plugins;

public class HttpPluginVersionRepository : IRemotePluginVersionRepository
{
    private readonly HttpClient httpClient;
    private readonly IOptions<ApiEndpoints> options;
    private readonly JsonSerializerOptions jsonSerializerOptions;

    public HttpPluginVersionRepository(HttpClient httpClient, IOptions<ApiEndpoints> options, JsonSerializerOptions jsonSerializerOptions)
    {
        this.httpClient = httpClient;
        this.options = options;
        this.jsonSerializerOptions = jsonSerializerOptions;
    }

    private ApiEndpoints ApiEndpoints => this.options.Value;

    public async Task<PluginVersion> GetAsync(PluginId pluginId, PluginVersionId pluginVersionId, CancellationToken cancellationToken = default)
    {
        string url = $"{this.ApiEndpoints.PluginEndpoint}/{pluginId}/versions/{pluginVersionId}";
        using HttpResponseMessage response = await this.httpClient.GetAsync(url, cancellationToken);

        // The status is checked before the stream is opened, so an error body is consumed only as
        // text.
        if (!response.IsSuccessStatusCode)
        {
            throw await CreateExceptionAsync(response, cancellationToken);
        }

        // The stream belongs to the response content, which the using declaration disposes after
        // deserialization finishes.
        Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken);

        // A null JSON body throws InvalidOperationException here, whereas GetAllAsync returns an
        // empty list for the same case.
        return await JsonSerializer.DeserializeAsync<PluginVersion>(
                   stream,
                   this.jsonSerializerOptions,
                   cancellationToken)
               ?? throw new InvalidOperationException("Plugin version response was empty or could not be deserialized.");
    }

    public async Task<List<PluginVersion>> GetAllAsync(PluginId id, CancellationToken cancellationToken = default)
    {
        string url = $"{this.ApiEndpoints.PluginEndpoint}/{id}/versions";
        using HttpResponseMessage response = await this.httpClient.GetAsync(url, cancellationToken);
        Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            throw await CreateExceptionAsync(response, cancellationToken);
        }

        // Deserializes the whole array from the stream; a JSON null gives an empty list.
        return await JsonSerializer.DeserializeAsync<List<PluginVersion>>
                       (stream,
                           this.jsonSerializerOptions,
                           cancellationToken)
                   ?? new List<PluginVersion>();
    }

    /// <summary>
    /// Returns the exception instead of throwing it, so callers write "throw await". The message
    /// carries the numeric and named status plus the raw body, e.g. "Status code: 404 (NotFound)."
    /// </summary>
    private async Task<Exception> CreateExceptionAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        string error = await response.Content.ReadAsStringAsync(cancellationToken);

        return new HttpRequestException("Failed to get plugin version. " +
                                        $"Status code: {(int)response.StatusCode} ({response.StatusCode}). " +
                                        $"Response: {error}");
    }
}
