// Stand-in for the remote NordeRo API, its sign-in service and its licence service.
// The data files as the server keeps them, the in-memory sign-in sessions, and the JSON shapes
// the hub's clients parse.
using System.Security.Cryptography;
using System.Text.Json;

namespace TorleTix.NordeRo.Stubs.ApiServer;

/// <summary>
/// Reads the JSON files under data/ on every request, so edits show without a restart.
/// </summary>
internal sealed class DataFiles(string directory)
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public string Directory { get; } = directory;

    public List<UserData> Users() => Read<UserData>("users.json");
    public List<GroupData> Groups() => Read<GroupData>("groups.json");
    public List<ApplicationData> Applications() => Read<ApplicationData>("applications.json");
    public List<PluginData> Plugins() => Read<PluginData>("plugins.json");
    public List<ProductGroupData> ProductGroups() => Read<ProductGroupData>("product-groups.json");

    public PluginData? Plugin(Guid id) => Plugins().FirstOrDefault(p => p.Id == id);

    private List<T> Read<T>(string fileName)
        => JsonSerializer.Deserialize<List<T>>(File.ReadAllText(Path.Combine(Directory, fileName)), Options) ?? [];
}

/// <summary>
/// Random tokens kept in memory. A refresh hands out a new pair and revokes the old one; logout
/// revokes the refresh token and the access token issued with it.
/// </summary>
internal sealed class SessionStore(TimeSpan accessTokenLifetime)
{
    private static readonly TimeSpan RefreshTokenLifetime = TimeSpan.FromDays(30);

    private readonly Lock _gate = new();
    private readonly Dictionary<string, Session> _byAccessToken = [];
    private readonly Dictionary<string, Session> _byRefreshToken = [];

    public AuthResponse Issue(UserData user)
    {
        var now = DateTimeOffset.UtcNow;
        var session = new Session(NewToken(), NewToken(), now + accessTokenLifetime, now + RefreshTokenLifetime, user);
        lock (_gate)
        {
            _byAccessToken[session.AccessToken] = session;
            _byRefreshToken[session.RefreshToken] = session;
        }

        return new AuthResponse(session.AccessToken, session.RefreshToken, (int)accessTokenLifetime.TotalSeconds,
            new UserDto(user.Subject, user.UserName, user.DisplayName, user.Email));
    }

    public AuthResponse? Rotate(string? refreshToken)
    {
        lock (_gate)
        {
            if (refreshToken is null
                || !_byRefreshToken.TryGetValue(refreshToken, out var session)
                || session.RefreshExpiresAt <= DateTimeOffset.UtcNow)
            {
                return null;
            }

            Remove(session);
            return Issue(session.User);
        }
    }

    public void Revoke(string? refreshToken)
    {
        lock (_gate)
        {
            if (refreshToken is not null && _byRefreshToken.TryGetValue(refreshToken, out var session))
            {
                Remove(session);
            }
        }
    }

    public bool IsValid(string? accessToken)
    {
        lock (_gate)
        {
            return accessToken is not null
                && _byAccessToken.TryGetValue(accessToken, out var session)
                && session.AccessExpiresAt > DateTimeOffset.UtcNow;
        }
    }

    private void Remove(Session session)
    {
        _byAccessToken.Remove(session.AccessToken);
        _byRefreshToken.Remove(session.RefreshToken);
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    private sealed record Session(
        string AccessToken, string RefreshToken, DateTimeOffset AccessExpiresAt, DateTimeOffset RefreshExpiresAt, UserData User);
}

// Data files.
internal sealed record UserData(string UserName, string Password, string Subject, string? DisplayName, string? Email);
internal sealed record GroupData(Guid Id, string Name, string? Description, List<Guid> ApplicationIds);
internal sealed record ApplicationData(Guid Id, string Name, string? PluginPath);
internal sealed record VersionData(Guid Id, string Name, DateTimeOffset UploadTime, bool IsLocked);
internal sealed record PluginData(
    Guid Id, Guid GroupId, string Name, string Description, string? InstructionUrl, byte[] Icon,
    bool IsFree, bool IsRequired, bool IsNew, List<VersionData> Versions);
internal sealed record ProductGroupData(
    Guid Id, string Name, string Description, decimal Price, string CurrencyCode, string PurchaseUrl, List<Guid> PluginIds);

// Requests.
internal sealed record LoginRequest(string? Username, string? Password);
internal sealed record RefreshRequest(string? RefreshToken);

// Responses, written camelCase. The hub's ids are value objects read without converters, so each
// id goes out as {"value": "<guid>"}.
internal sealed record Id(Guid Value);
internal sealed record UserDto(string Subject, string UserName, string? DisplayName, string? Email);
internal sealed record AuthResponse(string AccessToken, string RefreshToken, int ExpiresIn, UserDto User);
internal sealed record GroupDto(Id Id, string Name, string? Description, List<Id> ModifiableApplicationIds);
internal sealed record ApplicationDto(Id Id, string Name, string? PluginPath);
internal sealed record PluginVersionDto(Id Id, string Name, DateTimeOffset UploadTime, bool IsLocked);
internal sealed record PluginDto(
    Id ApplicationGroupId, Id Id, string Name, string Description, bool IsFree, bool IsRequired, string? InstructionUrl, bool IsNew);
internal sealed record PluginWithLastActiveVersionDto(
    Id Id, Id ApplicationGroupId, string Name, string Description, string? InstructionUrl, byte[] Icon,
    bool IsFree, bool IsRequired, bool IsNew, PluginVersionDto LastActiveVersion);
internal sealed record ProductGroupLicenseDto(bool IsPaid, DateTimeOffset? ExpireTime);
internal sealed record ProductGroupDto(
    Id Id, string Name, decimal Price, string CurrencyCode, string PurchaseUrl, string Description, List<Id> PluginIds,
    ProductGroupLicenseDto License);
internal sealed record LicenseInfoDto(bool IsFree, bool HasAccess, DateTimeOffset? ExpireTime)
{
    public static readonly LicenseInfoDto Refused = new(IsFree: false, HasAccess: false, ExpireTime: null);
}
