/*
 * Carries the user name and password sent for sign-in.
 */
namespace TorleTix.NordeRo.Licensing.Authentication;

public sealed record AuthenticationCredentials(string UserName, string Password);
