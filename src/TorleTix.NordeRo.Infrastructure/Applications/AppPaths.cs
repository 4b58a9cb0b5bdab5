using TorleTix.NordeRo.Application.Desktop;

namespace TorleTix.NordeRo.Infrastructure.Applications;
public class AppPaths : IAppPaths
{
    /// <summary>
    /// Roaming data, local cache and temp each get their own "NORDERO" folder, all created up
    /// front so callers can write to them without checking first.
    /// </summary>
    public AppPaths()
    {
        DataDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "NORDERO");

        CacheDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "NORDERO");

        TempDirectory = Path.Combine(
            Path.GetTempPath(),
            "NORDERO");

        Directory.CreateDirectory(DataDirectory);
        Directory.CreateDirectory(CacheDirectory);
        Directory.CreateDirectory(TempDirectory);
    }

    public string DataDirectory { get; }

    public string CacheDirectory { get; }

    public string TempDirectory { get; }
}
