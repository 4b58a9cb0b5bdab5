/*
 * Exercises the authentication service against a stub server and an in-memory session store. It
 * covers sign-in, restoring a stored session, refreshing near expiry, sign-out, refusals, and
 * licence queries sent through the authenticating message handler. xUnit makes a new instance for
 * each test, so the store, the adjustable clock and the service built in the constructor are
 * shared only within one test. Tests that need a second service build it over the same store to
 * see what survives. Time is read through a delegate over a field, so a test moves the clock by
 * assigning that field.
 */
using System.Net;
using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.Http;
using TorleTix.NordeRo.Licensing.Licenses;
using TorleTix.NordeRo.Licensing.Sessions;

namespace TorleTix.NordeRo.Tests;

public class LicensingTests
{
    private readonly InMemorySessionStore _store = new();
    /// <summary>
    /// The clock delegate reads this field on every call, so assigning it later in a test shifts
    /// what the service takes as now.
    /// </summary>
    private DateTimeOffset _now = DateTimeOffset.UtcNow;
    private readonly AuthenticationService _service;

    public LicensingTests()
    {
        // Reading a static member makes the runtime initialise the StubServer type before the
        // service is built; the value itself is discarded.
        _ = StubServer.Address;
        // The clock is passed as a lambda over the field rather than a fixed value, so expiry
        // checks follow later assignments to it.
        _service = new AuthenticationService(new HttpClient(), _store, () => _now);
    }

    /// <summary>
    /// Puts the authenticating handler in front of a plain HttpClientHandler, which does the actual
    /// sending. Tokens come from this test's service, so licence calls see whatever session that
    /// service holds at the time.
    /// </summary>
    private LicenseService CreateLicenseService()
        => new(new HttpClient(new AuthenticatedHttpMessageHandler(_service) { InnerHandler = new HttpClientHandler() }));

    [Fact]
    public async Task SignIn_stores_the_session_and_raises_the_state_change()
    {
        var raised = 0;
        // Counting the events proves that one successful sign-in raises exactly one state change.
        _service.AuthenticationStateChanged += (_, _) => raised++;

        var user = await _service.SignInAsync(new AuthenticationCredentials("anna", "anna-password"));

        Assert.Equal("f0000000-0000-0000-0000-000000000001", user.Subject);
        Assert.Same(user, _service.CurrentUser);
        Assert.NotNull(_store.Session?.RefreshToken);
        Assert.Equal(1, raised);

        // A wrong password must surface as an InvalidOperationException with a fixed message and
        // the HTTP status stored in its Data under the HttpStatusCode key.
        var wrong = await Assert.ThrowsAsync<InvalidOperationException>(
            () => _service.SignInAsync(new AuthenticationCredentials("anna", "nope")));
        Assert.Equal("Неверный логин или пароль.", wrong.Message);
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.Data["HttpStatusCode"]);
    }

    [Fact]
    public async Task A_stored_session_is_restored_and_refreshed_once_within_a_minute_of_expiry()
    {
        await _service.SignInAsync(new AuthenticationCredentials("boris", "boris-password"));
        var first = _store.Session!;
        // A second service over the same store starts with no user, so restoring must rebuild the
        // user from what the first service saved.
        var restored = new AuthenticationService(new HttpClient(), _store, () => _now);

        Assert.True(await restored.TryRestoreSessionAsync());
        Assert.Equal("boris", restored.CurrentUser?.UserName);
        // More than a minute left: the stored token is used as it is.
        Assert.Equal(first.AccessToken, await restored.GetAccessTokenAsync());

        // Thirty seconds left: the one-minute margin makes it refresh through the server.
        _now = first.ExpiresAtUtc.AddSeconds(-30);
        var refreshed = await restored.GetAccessTokenAsync();
        Assert.NotEqual(first.AccessToken, refreshed);
        // The refresh also replaces the refresh token, and the new one is written back to the
        // store.
        Assert.NotEqual(first.RefreshToken, _store.Session!.RefreshToken);
    }

    [Fact]
    public async Task A_refused_refresh_signs_the_user_out()
    {
        await _service.SignInAsync(new AuthenticationCredentials("anna", "anna-password"));
        var session = _store.Session!;
        // Swaps in a session that is already expired at the test clock and carries a refresh token
        // the server refuses, so the next token request must refresh and fail.
        _store.Session = new AuthenticationSession
        {
            AccessToken = session.AccessToken,
            RefreshToken = "revoked",
            ExpiresAtUtc = _now,
            User = session.User
        };

        // The failed refresh yields no token and clears both the current user and the stored
        // session.
        Assert.Null(await _service.GetAccessTokenAsync());
        Assert.Null(_service.CurrentUser);
        Assert.Null(_store.Session);
    }

    [Fact]
    public async Task An_expired_session_without_refresh_token_is_not_restored()
    {
        // With no refresh token and only thirty seconds left, this session falls inside the
        // one-minute margin and cannot be renewed.
        _store.Session = new AuthenticationSession
        {
            AccessToken = "old",
            ExpiresAtUtc = _now.AddSeconds(30),
            User = new AuthenticatedUser { Subject = "x" }
        };

        Assert.False(await _service.TryRestoreSessionAsync());
        // A session that cannot be restored is also deleted from the store.
        Assert.Null(_store.Session);
    }

    [Fact]
    public async Task SignOut_deletes_the_session_and_revokes_it_on_the_server()
    {
        await _service.SignInAsync(new AuthenticationCredentials("anna", "anna-password"));
        // Kept so the same token can be replayed after sign-out to check that the server no longer
        // accepts it.
        var refreshToken = _store.Session!.RefreshToken;

        await _service.SignOutAsync();

        Assert.Null(_store.Session);
        Assert.Null(_service.CurrentUser);
        // The server no longer accepts the refresh token that logout sent.
        _store.Session = new AuthenticationSession
        {
            AccessToken = "x", RefreshToken = refreshToken, ExpiresAtUtc = _now, User = new AuthenticatedUser { Subject = "s" }
        };
        // The replayed session is expired at the test clock, so the service has to refresh with
        // the old token, and the refusal returns null.
        Assert.Null(await _service.GetAccessTokenAsync());
    }

    [Fact]
    public async Task Licence_queries_are_refused_for_a_signed_in_user_and_need_a_sign_in()
    {
        var licenses = CreateLicenseService();
        var group = Guid.Parse("e0000000-0000-0000-0000-000000000001");

        // With no session, the query throws instead of returning an answer.
        await Assert.ThrowsAsync<AuthenticationRequiredException>(() => licenses.HasProductGroupAccessAsync(group));

        await _service.SignInAsync(new AuthenticationCredentials("anna", "anna-password"));
        // Once signed in, every answer for this user is negative: no group access, no plugin
        // access and no expiry time.
        Assert.False(await licenses.HasProductGroupAccessAsync(group));
        Assert.False(await licenses.HasPluginAccessAsync(Guid.Parse("c0000000-0000-0000-0000-000000000003")));
        Assert.Null(await licenses.GetProductGroupExpireTimeAsync(group));
    }

    [Fact]
    public async Task An_invalid_session_response_is_rejected_before_it_is_stored()
    {
        // An expiry of zero with no refresh token makes this response invalid, and the handler
        // returns it for every request.
        var handler = new StaticHandler("""{"accessToken":"t","expiresIn":0,"user":{"subject":"s"}}""");
        var service = new AuthenticationService(new HttpClient(handler), _store);

        var error = await Assert.ThrowsAsync<InvalidOperationException>(
            () => service.SignInAsync(new AuthenticationCredentials("anna", "anna-password")));

        Assert.Equal("API вернул некорректную сессию.", error.Message);
        // The response is validated before anything is written, so the store stays empty.
        Assert.Null(_store.Session);
    }

    /// <summary>
    /// Answers every request with 200 and the same JSON body, ignoring the request's address and
    /// content.
    /// </summary>
    private sealed class StaticHandler(string json) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json) });
    }
}
