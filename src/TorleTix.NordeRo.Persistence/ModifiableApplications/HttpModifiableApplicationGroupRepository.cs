/*
 * Fetches the list of application groups from a remote HTTP endpoint and deserializes the JSON
 * body into DTOs. The URL is the configured base address and application-group path joined by a
 * slash, read from options on each call. A non-success status and any HttpRequestException raised
 * while sending both end up as RemoteRepositoryUnavailable, so callers see one exception type for
 * network and server failures.
 */
using System.Text.Json;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Application.ModifiableApplications.Dtos;
using TorleTix.NordeRo.Application.ModifiableApplications.Exceptions;
using Microsoft.Extensions.Options;

namespace TorleTix.NordeRo.Persistence.ModifiableApplications;

public class HttpModifiableApplicationGroupRepository : IRemoteModifiableApplicationGroupRepository
{
    private readonly IOptions<ApiEndpoints> options;
    private readonly HttpClient httpClient;
    
    public HttpModifiableApplicationGroupRepository(IOptions<ApiEndpoints> options, HttpClient httpClient)
    {
        this.options = options;
        this.httpClient = httpClient;
    }

    private ApiEndpoints ApiEndpoints => this.options.Value;

    public async Task<List<RemoteModifiableApplicationGroupDto>> GetAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Nothing is trimmed, so a trailing slash on BaseAddress or a leading slash on the
            // path gives a double slash.
            string url = this.ApiEndpoints.BaseAddress + "/" + this.ApiEndpoints.ApplicationGroupEndpoint;

            using HttpResponseMessage response = await this.httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);
            // The body is read before the status check so the error message can include the
            // server's response text.
            string json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                string errorMessage = $"Failed to get application groups. Status code: {(int)response.StatusCode} ({response.StatusCode}). Response: {json}";
                throw new HttpRequestException(errorMessage);
            }

            var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            // A JSON literal null becomes an empty list; malformed JSON throws JsonException,
            // which this catch does not convert.
            return JsonSerializer.Deserialize<List<RemoteModifiableApplicationGroupDto>>(json, jsonOptions) ?? new List<RemoteModifiableApplicationGroupDto>();
        }
        catch (HttpRequestException e)
        {
            throw new RemoteRepositoryUnavailable(e);
        }
    }
}
