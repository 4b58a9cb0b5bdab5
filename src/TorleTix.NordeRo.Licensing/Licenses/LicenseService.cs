/*
 * Three public checks map to two GET paths under the licence endpoint: the product-group access
 * check and the expiry lookup share one path, and the plugin check uses another. Each goes through
 * GetAsync, which turns a 401 into AuthenticationRequiredException and other failure codes into
 * HttpRequestException, then reads the body as LicenseInfo.
 */
using System.Net;
using TorleTix.NordeRo.Domain.Licenses;
using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.Http;

namespace TorleTix.NordeRo.Licensing.Licenses;

/// <summary>
/// Asks the licence service what the signed-in user may use. The bearer token comes from
/// AuthenticatedHttpMessageHandler, which throws AuthenticationRequiredException when nobody is
/// signed in; a 401 answer means the same.
/// </summary>
public sealed class LicenseService : ILicenseService
{
    private readonly HttpClient _httpClient;

    public LicenseService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<bool> HasProductGroupAccessAsync(Guid productGroupId, CancellationToken cancellationToken = default)
        => (await GetAsync($"product-groups/{productGroupId}", cancellationToken).ConfigureAwait(false)).HasAccess;

    public async Task<bool> HasPluginAccessAsync(Guid pluginId, CancellationToken cancellationToken = default)
        => (await GetAsync($"plugins/{pluginId}", cancellationToken).ConfigureAwait(false)).HasAccess;

    public async Task<DateTimeOffset?> GetProductGroupExpireTimeAsync(Guid productGroupId, CancellationToken cancellationToken = default)
        => (await GetAsync($"product-groups/{productGroupId}", cancellationToken).ConfigureAwait(false)).ExpireTime;

    /// <summary>
    /// new Uri(base, path) keeps the base's last segment only because the endpoint ends in "/";
    /// without that slash, the last segment would be replaced by the relative path.
    /// </summary>
    private async Task<LicenseInfo> GetAsync(string path, CancellationToken cancellationToken)
    {
        using var response = await _httpClient
            .GetAsync(new Uri(LicensingEndpoints.License, path), cancellationToken)
            .ConfigureAwait(false);

        // This is checked before EnsureSuccessStatusCode so that a refused session raises the same
        // exception as having no token at all.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new AuthenticationRequiredException();
        }

        response.EnsureSuccessStatusCode();
        return await JsonHttp.ReadAsync<LicenseInfo>(response.Content, cancellationToken).ConfigureAwait(false);
    }
}
