/*
 * Contract for signing in and out and for getting an access token. CurrentUser and
 * AuthenticationStateChanged let callers see which user, if any, is signed in.
 */
namespace TorleTix.NordeRo.Licensing.Authentication;

public interface IAuthenticationService
{
    AuthenticatedUser? CurrentUser { get; }

    event EventHandler? AuthenticationStateChanged;

    Task<AuthenticatedUser> SignInAsync(AuthenticationCredentials credentials, CancellationToken cancellationToken = default);
    Task<bool> TryRestoreSessionAsync(CancellationToken cancellationToken = default);
    Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default);
    Task SignOutAsync(CancellationToken cancellationToken = default);
}
