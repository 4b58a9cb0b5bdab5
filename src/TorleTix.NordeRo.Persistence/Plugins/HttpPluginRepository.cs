/*
 * Reads plugin data from the remote API: one plugin by id, or the plugins for a set of application
 * groups with their last active version. Both calls use PluginEndpoint without BaseAddress, so it
 * must be absolute or resolve against the HttpClient's own base address. HTTP failures reach the
 * caller as HttpRequestException and are not wrapped.
 */
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using System.Text.Json;
using TorleTix.NordeRo.Application.Plugins;
using TorleTix.NordeRo.Application.Plugins.Dtos;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Persistence.Plugins;

public class HttpPluginRepository : IRemotePluginRepository
{
    private readonly HttpClient httpClient;
    private readonly IOptions<ApiEndpoints> options;

    public HttpPluginRepository(HttpClient httpClient, IOptions<ApiEndpoints> options)
    {
        this.httpClient = httpClient;
        this.options = options;
    }

    private ApiEndpoints ApiEndpoints => this.options.Value;

    public async Task<RemotePluginDto> GetAsync(PluginId id, CancellationToken cancellationToken = default)
    {
        // Trailing slashes are trimmed so exactly one slash separates the endpoint from the id's
        // string form.
        string url = $"{this.ApiEndpoints.PluginEndpoint.TrimEnd('/')}/{id}";
        using HttpResponseMessage response = await this.httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);

        string json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            string errorMessage = $"Failed to get plugin. Status code: {(int)response.StatusCode} ({response.StatusCode}). Response: {json}";
            throw new HttpRequestException(errorMessage);
        }

        var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        // Unlike the list call, a null body is an error here, since there is no empty default for
        // a single plugin.
        return JsonSerializer.Deserialize<RemotePluginDto>(json, jsonOptions)  
               ?? throw new JsonException("Plugin response was empty or could not be deserialized.");
    }

    public async Task<List<RemotePluginWithLastActiveVersionDto>> GetAsync(
        List<ModifiableApplicationGroupId> applicationGroupIds, 
        CancellationToken cancellationToken)
    {
        // Each group id becomes a repeated ApplicationGroupIds query parameter, so two ids give
        // "?ApplicationGroupIds=x&ApplicationGroupIds=y"; the lazy sequence is enumerated by
        // AddQueryString.
        var queryParameters = applicationGroupIds
            .Select(id => new KeyValuePair<string, string>("ApplicationGroupIds", id.ToString()));

        // AddQueryString URL-encodes the values and appends with "&" if the endpoint already has a
        // query string.
        string url = QueryHelpers.AddQueryString(this.ApiEndpoints.PluginEndpoint, queryParameters);
        using HttpResponseMessage response = await this.httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);  
        string json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        
        if (!response.IsSuccessStatusCode)
        {
            string errorMessage = $"Failed to get applications. Status code: {(int)response.StatusCode} ({response.StatusCode}). Response: {json}";
            throw new HttpRequestException(errorMessage);
        }

        var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        // A null JSON body yields an empty list rather than null.
        return JsonSerializer.Deserialize<List<RemotePluginWithLastActiveVersionDto>>(json, jsonOptions) ?? new List<RemotePluginWithLastActiveVersionDto>();
    }
}
