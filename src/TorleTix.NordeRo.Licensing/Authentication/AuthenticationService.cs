/*
 * Keeps track of the signed-in user and their access token for the licensing API, and saves the
 * session through a lease taken from a session store. Every public operation runs inside
 * WithSessionAsync, which holds one lease for the whole read, network call and write, and
 * afterwards raises AuthenticationStateChanged if CurrentUser has changed. Sign-in and refresh
 * both go through RequestSessionAsync, which posts to the authentication endpoint and turns the
 * reply into a session with an absolute expiry time. An expired session is refreshed only when a
 * token is requested.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using TorleTix.NordeRo.Licensing.Http;
using TorleTix.NordeRo.Licensing.Sessions;

namespace TorleTix.NordeRo.Licensing.Authentication;

public sealed class AuthenticationService : IAuthenticationService
{
    private readonly HttpClient _httpClient;
    private readonly IAuthenticationSessionStore _store;
    private readonly Uri _authenticationBaseUri;
    /// <summary>
    /// Clock used for every expiry calculation. Callers can pass a fixed time; otherwise the system
    /// UTC clock is used.
    /// </summary>
    private readonly Func<DateTimeOffset> _utcNow;

    public AuthenticationService(
        HttpClient httpClient,
        IAuthenticationSessionStore store,
        Func<DateTimeOffset>? utcNow = null)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _authenticationBaseUri = LicensingEndpoints.Authentication;
        _utcNow = utcNow ?? (() => DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Changed only through SetUser while a lease is held. It mirrors the session last read or
    /// written, so it stays null until a restore, sign-in or token request finds a session.
    /// </summary>
    public AuthenticatedUser? CurrentUser { get; private set; }

    public event EventHandler? AuthenticationStateChanged;

    public Task<bool> TryRestoreSessionAsync(CancellationToken cancellationToken = default)
        => WithSessionAsync(lease =>
        {
            var session = lease.Read();
            // A session is dropped only if it expires within the next minute and has no refresh
            // token. An expired session that still has a refresh token is kept and true is
            // returned, leaving the refresh to GetAccessTokenAsync.
            if (session is not null
                && session.ExpiresAtUtc <= _utcNow().AddMinutes(1)
                && string.IsNullOrWhiteSpace(session.RefreshToken))
            {
                lease.Delete();
                session = null;
            }

            SetUser(session?.User);
            return Task.FromResult(session is not null);
        }, cancellationToken);

    public Task<AuthenticatedUser> SignInAsync(AuthenticationCredentials credentials, CancellationToken cancellationToken = default)
    {
        if (credentials is null)
        {
            throw new ArgumentNullException(nameof(credentials));
        }

        // Fields that are empty or only whitespace are rejected here, before any lease is taken or
        // request sent.
        if (string.IsNullOrWhiteSpace(credentials.UserName) || string.IsNullOrWhiteSpace(credentials.Password))
        {
            throw new ArgumentException("Введите логин и пароль.");
        }

        return WithSessionAsync(async lease =>
        {
            var session = await RequestSessionAsync(
                    "login",
                    new
                    {
                        username = credentials.UserName,
                        password = credentials.Password
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            // The session is written before CurrentUser is set, so the stored session and the user
            // seen by callers change together while the lease is held. A failed login throws from
            // RequestSessionAsync and leaves the stored session untouched.
            lease.Write(session);
            SetUser(session.User);
            return session.User;
        }, cancellationToken);
    }

    public Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        => WithSessionAsync(async lease =>
        {
            var storedSession = lease.Read();
            SetUser(storedSession?.User);

            if (storedSession is null)
            {
                return null;
            }

            // Tokens are treated as expired one minute early. Example: ExpiresIn of 3600 received
            // at 12:00 gives an expiry of 13:00; the stored token is returned until just before
            // 12:59, and from then on a refresh is attempted.
            if (storedSession.ExpiresAtUtc > _utcNow().AddMinutes(1))
            {
                return storedSession.AccessToken;
            }

            if (string.IsNullOrWhiteSpace(storedSession.RefreshToken))
            {
                lease.Delete();
                SetUser(null);
                return null;
            }

            // Only a rejected refresh (AuthenticationRequiredException) discards the session.
            // Network errors and other failing statuses propagate and keep the stored session for
            // a later attempt.
            try
            {
                storedSession = await RequestSessionAsync(
                        "refresh",
                        new { refreshToken = storedSession.RefreshToken },
                        cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (AuthenticationRequiredException)
            {
                lease.Delete();
                SetUser(null);
                return null;
            }

            // The refreshed session replaces the old one. If the reply has no refresh token, the
            // next expiry deletes the session instead of refreshing it.
            lease.Write(storedSession);
            SetUser(storedSession.User);
            return storedSession.AccessToken;
        }, cancellationToken);

    public async Task SignOutAsync(CancellationToken cancellationToken = default)
    {
        await WithSessionAsync(async lease =>
        {
            // The local session and user are cleared before the logout call. If that request
            // throws or returns a failing status, the user stays signed out locally and the
            // exception still reaches the caller.
            var session = lease.Read();
            lease.Delete();
            SetUser(null);

            if (string.IsNullOrWhiteSpace(session?.RefreshToken))
            {
                // The bool result exists only to fit the generic signature of WithSessionAsync.
                return true;
            }

            using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(_authenticationBaseUri, "logout"));
            request.Content = JsonHttp.Content(new { refreshToken = session.RefreshToken });
            using var response = await _httpClient
                .SendAsync(request, cancellationToken)
                .ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            return true;
        }, cancellationToken).ConfigureAwait(false);
    }

    private async Task<AuthenticationSession> RequestSessionAsync<T>(
        string endpoint,
        T payload,
        CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(_authenticationBaseUri, endpoint));
        request.Content = JsonHttp.Content(payload);
        using var response = await _httpClient
            .SendAsync(request, cancellationToken)
            .ConfigureAwait(false);

        // Statuses 400, 401 and 403 are read as rejected credentials. For refresh this becomes
        // AuthenticationRequiredException, which GetAccessTokenAsync catches. For login it becomes
        // an InvalidOperationException that carries the status under the "HttpStatusCode" data
        // key.
        if (response.StatusCode is HttpStatusCode.BadRequest
            or HttpStatusCode.Unauthorized
            or HttpStatusCode.Forbidden)
        {
            if (endpoint == "refresh")
            {
                throw new AuthenticationRequiredException();
            }

            var loginException = new InvalidOperationException("Неверный логин или пароль.");
            loginException.Data["HttpStatusCode"] = response.StatusCode;
            throw loginException;
        }

        // Any other non-success status throws HttpRequestException here.
        response.EnsureSuccessStatusCode();

        var result = await JsonHttp.ReadAsync<AuthResponse>(response.Content, cancellationToken).ConfigureAwait(false);
        // A reply that lacks the access token, the user or the user's subject, or that gives a
        // lifetime of zero or less, is rejected rather than stored.
        if (string.IsNullOrWhiteSpace(result.AccessToken)
            || result.User is null
            || string.IsNullOrWhiteSpace(result.User.Subject)
            || result.ExpiresIn <= 0)
        {
            throw new InvalidOperationException("API вернул некорректную сессию.");
        }

        // ExpiresIn is a number of seconds from now. It is turned into an absolute time using the
        // injected clock at the moment the reply is received.
        return new AuthenticationSession
        {
            AccessToken = result.AccessToken,
            RefreshToken = result.RefreshToken,
            ExpiresAtUtc = _utcNow().AddSeconds(result.ExpiresIn),
            User = result.User
        };
    }

    private void SetUser(AuthenticatedUser? user)
        => CurrentUser = user;

    /// <summary>
    /// Runs session work while holding one store lease, and reports changes to the user. before is
    /// taken after the lease is acquired and after is taken in a finally block, so a change is
    /// detected even when the operation throws. The lease is disposed at the end of the inner
    /// scope, so it is already released when handlers run. If acquiring the lease fails, both stay
    /// null and no event fires.
    /// </summary>
    private async Task<T> WithSessionAsync<T>(
        Func<IAuthenticationSessionLease, Task<T>> operation,
        CancellationToken cancellationToken)
    {
        AuthenticatedUser? before = null;
        AuthenticatedUser? after = null;

        try
        {
            using var lease = await _store
                .AcquireAsync(cancellationToken)
                .ConfigureAwait(false);
            before = CurrentUser;
            try
            {
                return await operation(lease).ConfigureAwait(false);
            }
            finally
            {
                after = CurrentUser;
            }
        }
        finally
        {
            if (!SameUser(before, after))
            {
                AuthenticationStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Compares users field by field rather than by reference, so re-reading an unchanged session
    /// raises no event. Two nulls count as equal; a null and a user differ.
    /// </summary>
    private static bool SameUser(AuthenticatedUser? a, AuthenticatedUser? b)
        => a?.Subject == b?.Subject
            && a?.UserName == b?.UserName
            && a?.DisplayName == b?.DisplayName
            && a?.Email == b?.Email;

    private sealed class AuthResponse
    {
        /// <summary>
        /// Defaults to empty, so a reply without an access token fails the validation in
        /// RequestSessionAsync.
        /// </summary>
        public string AccessToken { get; set; } = "";
        public string? RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
        public AuthenticatedUser? User { get; set; }
    }
}
