/*
 * Holds the token pair, its expiry time and the user, which the DPAPI session store serializes to
 * JSON and reads back.
 */
using TorleTix.NordeRo.Licensing.Authentication;

namespace TorleTix.NordeRo.Licensing.Sessions;

public sealed class AuthenticationSession
{
    public required string AccessToken { get; init; }
    public string? RefreshToken { get; init; }
    public required DateTimeOffset ExpiresAtUtc { get; init; }
    public required AuthenticatedUser User { get; init; }
}
