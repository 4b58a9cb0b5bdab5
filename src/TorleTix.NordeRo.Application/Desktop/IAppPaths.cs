namespace TorleTix.NordeRo.Application.Desktop;

/// <summary>
/// Per-user folders for stored data, cache and temporary files.
/// </summary>
public interface IAppPaths
{
    string DataDirectory { get; }

    string CacheDirectory { get; }

    string TempDirectory { get; }
}
