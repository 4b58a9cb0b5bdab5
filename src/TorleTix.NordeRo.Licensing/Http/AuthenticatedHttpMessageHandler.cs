using System.Net.Http.Headers;
using TorleTix.NordeRo.Licensing.Authentication;

namespace TorleTix.NordeRo.Licensing.Http;

/// <summary>
/// Puts the signed-in user's bearer token on every request; without a token the request is not
/// sent.
/// </summary>
public sealed class AuthenticatedHttpMessageHandler : DelegatingHandler
{
    private readonly IAuthenticationService _authenticationService;

    public AuthenticatedHttpMessageHandler(IAuthenticationService authenticationService)
    {
        _authenticationService = authenticationService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var token = await _authenticationService.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false)
            ?? throw new AuthenticationRequiredException();
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }
}
