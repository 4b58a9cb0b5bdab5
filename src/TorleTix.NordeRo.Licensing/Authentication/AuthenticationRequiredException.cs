namespace TorleTix.NordeRo.Licensing.Authentication;

/// <summary>
/// Thrown when a call needs a signed-in user and there is none, or the session was refused.
/// </summary>
public sealed class AuthenticationRequiredException : Exception
{
    public AuthenticationRequiredException()
        : base("Требуется вход в систему.")
    {
    }
}
