/*
 * Turns launch at Windows sign-in on or off by writing or deleting one value under the current
 * user's Run registry key. The value holds a quoted command. When Velopack has installed the app,
 * the command is Velopack's update executable with "start". Otherwise it is the running
 * executable, which must be named TorleTix.NordeRo.exe. The internal constructor lets the key path
 * and the command source be replaced.
 */
using System.IO;
using TorleTix.NordeRo.Application.Desktop;
using Microsoft.Win32;
using Velopack.Locators;

namespace TorleTix.NordeRo.Infrastructure.Applications;

public sealed class WindowsStartupService : IWindowsStartupService
{
    private const string RUN_KEY_PATH = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string VALUE_NAME = "TorleTix.NordeRo";

    private readonly string _runKeyPath;
    private readonly Func<string> _getStartupCommand;

    public WindowsStartupService() : this(RUN_KEY_PATH, GetStartupCommand)
    {
    }

    internal WindowsStartupService(string runKeyPath, Func<string> getStartupCommand)
    {
        _runKeyPath = runKeyPath;
        _getStartupCommand = getStartupCommand;
    }

    public bool IsEnabled
    {
        get
        {
            using var key = Registry.CurrentUser.OpenSubKey(_runKeyPath);
            // Reads as enabled only when the stored command matches the current one, ignoring
            // case, so a value written from another install location reads as off. Computing the
            // current command can throw.
            return string.Equals(key?.GetValue(VALUE_NAME) as string, _getStartupCommand(), StringComparison.OrdinalIgnoreCase);
        }
    }

    public void SetEnabled(bool enabled)
    {
        if (!enabled)
        {
            using var disabledKey = Registry.CurrentUser.OpenSubKey(_runKeyPath, writable: true);
            // Passing false makes a missing value a no-op, and a missing key yields null, so
            // disabling never fails for lack of an entry.
            disabledKey?.DeleteValue(VALUE_NAME, false);

            return;
        }

        var startupCommand = _getStartupCommand();
        using var key = Registry.CurrentUser.CreateSubKey(_runKeyPath, writable: true);
        key.SetValue(VALUE_NAME, startupCommand, RegistryValueKind.String);
    }

    private static string GetStartupCommand()
    {
        var locator = VelopackLocator.Current;
        if (locator.CurrentlyInstalledVersion is not null)
        {
            return $"\"{locator.UpdateExePath}\" start";
        }

        var processPath = Environment.ProcessPath;
        // Any other executable name, or an unknown process path, throws rather than registering a
        // command that would not start the app.
        if (string.IsNullOrWhiteSpace(processPath) ||
            !string.Equals(Path.GetFileName(processPath), "TorleTix.NordeRo.exe", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Не удалось определить путь запуска NordeRo.");
        }

        return $"\"{processPath}\"";
    }
}
