namespace TorleTix.NordeRo.Infrastructure.Applications;

/// <summary>
/// Run by the installer hook: writes the built-in settings to "NORDERO\RootSourceSettings.json"
/// under the given folder. A file already there, possibly edited by the user, is kept.
/// </summary>
public static class RootSourceSettingsInitializer
{
    private const string FileName = "RootSourceSettings.json";

    public static void Initialize(string appDataDir)
    {
        var directory = Path.Combine(appDataDir, "NORDERO");
        Directory.CreateDirectory(directory);
        try
        {
            // CreateNew fails instead of overwriting, also when another install races this one.
            using var stream = new FileStream(Path.Combine(directory, FileName), FileMode.CreateNew);
            using var writer = new StreamWriter(stream);
            writer.Write(ResourceSettings.Json);
        }
        catch (IOException) when (File.Exists(Path.Combine(directory, FileName)))
        {
        }
    }
}
