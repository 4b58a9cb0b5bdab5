using TorleTix.NordeRo.Licensing.Sessions;

namespace TorleTix.NordeRo.Tests;

/// <summary>
/// Test double for the DPAPI session store (Windows only): the same one-lease-at-a-time rule, the
/// session kept in memory.
/// </summary>
public sealed class InMemorySessionStore : IAuthenticationSessionStore
{
    private readonly SemaphoreSlim _gate = new(1, 1);

    public AuthenticationSession? Session { get; set; }

    public async Task<IAuthenticationSessionLease> AcquireAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        return new Lease(this);
    }

    private sealed class Lease(InMemorySessionStore store) : IAuthenticationSessionLease
    {
        public AuthenticationSession? Read() => store.Session;
        public void Write(AuthenticationSession session) => store.Session = session;
        public void Delete() => store.Session = null;
        public void Dispose() => store._gate.Release();
    }
}
