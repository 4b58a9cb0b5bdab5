using System.Security.Cryptography;
using System.Text.Json;

namespace TorleTix.NordeRo.Licensing.Sessions;

/// <summary>
/// Keeps the session as JSON in a per-user file protected with DPAPI (Windows only). One lease at a
/// time: a second caller waits until the first lease is disposed.
/// </summary>
public sealed class DpapiAuthenticationSessionStore : IAuthenticationSessionStore
{
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NORDERO", "session.dat");

    public async Task<IAuthenticationSessionLease> AcquireAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new Lease(this);
    }

    private sealed class Lease(DpapiAuthenticationSessionStore store) : IAuthenticationSessionLease
    {
        private int _disposed;

        public AuthenticationSession? Read()
        {
            if (!File.Exists(store._path))
            {
                return null;
            }

            try
            {
                var json = ProtectedData.Unprotect(File.ReadAllBytes(store._path), null, DataProtectionScope.CurrentUser);
                return JsonSerializer.Deserialize<AuthenticationSession>(json);
            }
            catch (Exception exception) when (exception is CryptographicException or JsonException)
            {
                // A file that can no longer be decrypted or read is treated as no session.
                return null;
            }
        }

        public void Write(AuthenticationSession session)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(store._path)!);
            var json = JsonSerializer.SerializeToUtf8Bytes(session);
            File.WriteAllBytes(store._path, ProtectedData.Protect(json, null, DataProtectionScope.CurrentUser));
        }

        public void Delete() => File.Delete(store._path);

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                store._gate.Release();
            }
        }
    }
}
