namespace TorleTix.NordeRo.Licensing.Authentication;

/// <summary>
/// The signed-in user as the authentication API returns it and as the session file stores it.
/// </summary>
public sealed class AuthenticatedUser
{
    public string Subject { get; init; } = "";
    public string? UserName { get; init; }
    public string? DisplayName { get; init; }
    public string? Email { get; init; }
}
