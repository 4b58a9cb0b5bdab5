/*
 * Fetches all applications from a remote HTTP endpoint and turns the JSON array into DTOs. The
 * request goes to BaseAddress plus "/" plus ApplicationEndpoint, with options read on each call. A
 * failed status is rethrown as HttpRequestException carrying the status and body, and that and any
 * send failure are wrapped in RemoteRepositoryUnavailable.
 */
using System.Text.Json;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Application.ModifiableApplications.Dtos;
using TorleTix.NordeRo.Application.ModifiableApplications.Exceptions;
using Microsoft.Extensions.Options;

namespace TorleTix.NordeRo.Persistence.ModifiableApplications;

public class HttpModifiableApplicationRepository : IRemoteModifiableApplicationRepository
{
    private readonly IOptions<ApiEndpoints> options;
    private readonly HttpClient httpClient;
    
    public HttpModifiableApplicationRepository(IOptions<ApiEndpoints> options, HttpClient httpClient)
    {
        this.options = options;
        this.httpClient = httpClient;
    }

    private ApiEndpoints ApiEndpoints => this.options.Value;

    public async Task<List<RemoteModifiableApplicationDto>> GetAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Joined without trimming, so slashes at the join are kept as configured.
            string url = this.ApiEndpoints.BaseAddress + "/" + this.ApiEndpoints.ApplicationEndpoint;

            using HttpResponseMessage response = await this.httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);
            // Read first so the body text is available for the error message below.
            string json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                string errorMessage = $"Failed to get applications. Status code: {(int)response.StatusCode} ({response.StatusCode}). Response: {json}";
                throw new HttpRequestException(errorMessage);
            }

            var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            // Property names match regardless of case; a null JSON body yields an empty list,
            // while invalid JSON escapes as JsonException.
            return JsonSerializer.Deserialize<List<RemoteModifiableApplicationDto>>(json, jsonOptions) ?? new List<RemoteModifiableApplicationDto>();
        }
        catch (HttpRequestException e)
        {
            throw new RemoteRepositoryUnavailable(e);
        }
    }
}
