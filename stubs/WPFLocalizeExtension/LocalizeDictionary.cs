// Stand-in for WPFLocalizeExtension.Engine.LocalizeDictionary (the WPFLocalizeExtension package is
// not served here). Holds the process-wide culture and reads strings from the .resx resources
// embedded in an assembly.
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine;

/// <summary>
/// Process-wide localization state: the current culture and the lookup of localized objects.
/// </summary>
public class LocalizeDictionary
{
    private readonly ConcurrentDictionary<(string Assembly, string Dictionary), ResourceManager?> _managers = new();

    private LocalizeDictionary() { }

    /// <summary>
    /// The single instance.
    /// </summary>
    public static LocalizeDictionary Instance { get; } = new();

    /// <summary>
    /// The culture used for lookups; starts as the thread's UI culture.
    /// </summary>
    public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

    /// <summary>
    /// Reads <paramref name="key"/> from the dictionary <paramref name="dictionary"/> (the .resx file
    /// name, e.g. "Exception") embedded in the assembly named <paramref name="assemblyName"/>.
    /// Returns null when the assembly, the dictionary or the key is not found.
    /// </summary>
    public object? GetLocalizedObject(string? assemblyName, string dictionary, string key, CultureInfo? culture)
    {
        var manager = _managers.GetOrAdd((assemblyName ?? string.Empty, dictionary), static k => FindManager(k.Assembly, k.Dictionary));
        return manager?.GetObject(key, culture ?? Culture);
    }

    /// <summary>
    /// The .resx compiler names the neutral resources "{namespace path}.{Dictionary}.resources";
    /// the resource manager's base name is that name without ".resources".
    /// </summary>
    private static ResourceManager? FindManager(string assemblyName, string dictionary)
    {
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
        try
        {
            assembly ??= Assembly.Load(assemblyName);
        }
        catch (Exception e) when (e is IOException or ArgumentException)
        {
            return null;
        }

        var suffix = $".{dictionary}.resources";
        var resourceName = assembly.GetManifestResourceNames()
            .FirstOrDefault(name => name.EndsWith(suffix, StringComparison.Ordinal) || name == $"{dictionary}.resources");

        return resourceName is null ? null : new ResourceManager(resourceName[..^".resources".Length], assembly);
    }
}
