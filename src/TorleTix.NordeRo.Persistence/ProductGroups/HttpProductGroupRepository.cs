/*
 * Fetches product groups from the remote API, using ProductGroupEndpoint as configured with no
 * BaseAddress prefix. Failures are handled as in the application repositories: a failed status or
 * a send error becomes RemoteRepositoryUnavailable. Here, though, the status code is attached to
 * the inner HttpRequestException and the response body is left out of the message.
 */
using System.Text.Json;
using TorleTix.NordeRo.Application.ModifiableApplications.Exceptions;
using TorleTix.NordeRo.Application.ProductGroups;
using TorleTix.NordeRo.Application.ProductGroups.Dtos;
using Microsoft.Extensions.Options;

namespace TorleTix.NordeRo.Persistence.ProductGroups;

public class HttpProductGroupRepository: IRemoteProductGroupRepository
{
    private readonly IOptions<ApiEndpoints> options;
    private readonly HttpClient httpClient;
    
    public HttpProductGroupRepository(IOptions<ApiEndpoints> options, HttpClient httpClient)
    {
        this.options = options;
        this.httpClient = httpClient;
    }

    private ApiEndpoints ApiEndpoints => this.options.Value;

    public async Task<List<RemoteProductGroupDto>> GetAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Used as is, so it must be absolute or resolve against the HttpClient's base address.
            string url = this.ApiEndpoints.ProductGroupEndpoint;

            using HttpResponseMessage response = await this.httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);  
            string json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                string errorMessage = $"Failed to get product groups. Status code: {(int)response.StatusCode} ({response.StatusCode}).";
                // Passing response.StatusCode fills HttpRequestException.StatusCode, so code
                // handling the wrapped exception can read the status without parsing text.
                throw new HttpRequestException(errorMessage, null, response.StatusCode);
            }

            var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            // A null JSON body gives an empty list; invalid JSON throws JsonException, which the
            // catch below does not wrap.
            return JsonSerializer.Deserialize<List<RemoteProductGroupDto>>(json, jsonOptions) ?? new List<RemoteProductGroupDto>();
        }
        catch (HttpRequestException e)
        {
            throw new RemoteRepositoryUnavailable(e);
        }
    }
}
