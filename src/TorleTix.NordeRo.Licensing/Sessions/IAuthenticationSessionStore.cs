/*
 * Stored sessions are read, written and deleted through a lease that is obtained asynchronously
 * and released by disposal.
 */
namespace TorleTix.NordeRo.Licensing.Sessions;

public interface IAuthenticationSessionStore
{
    Task<IAuthenticationSessionLease> AcquireAsync(CancellationToken cancellationToken = default);
}

public interface IAuthenticationSessionLease : IDisposable
{
    AuthenticationSession? Read();
    void Write(AuthenticationSession session);
    void Delete();
}
