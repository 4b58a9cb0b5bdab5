using System.Text.RegularExpressions;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using Microsoft.Win32;

namespace TorleTix.NordeRo.Infrastructure.Applications;

/// <summary>
/// Reads the programs listed under the Uninstall keys of the machine and of the current user, in
/// the 64-bit and the 32-bit registry view. Windows only.
/// </summary>
internal sealed class InstalledAppReader : IInstalledAppReader
{
    private const string UninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

    public IEnumerable<ApplicationInfo> GetInstalledApps()
    {
        var applications = new List<ApplicationInfo>();
        foreach (var (hive, scope) in new[] { (RegistryHive.LocalMachine, "HKLM"), (RegistryHive.CurrentUser, "HKCU") })
        {
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using var baseKey = RegistryKey.OpenBaseKey(hive, view);
                using var uninstallKey = baseKey.OpenSubKey(UninstallKeyPath);
                foreach (var name in uninstallKey?.GetSubKeyNames() ?? [])
                {
                    using var key = uninstallKey!.OpenSubKey(name);
                    // Entries without a display name are updates and components, not programs.
                    if (key?.GetValue("DisplayName") is not string displayName || string.IsNullOrWhiteSpace(displayName))
                    {
                        continue;
                    }

                    var executablePath = GetExecutablePath(key.GetValue("DisplayIcon") as string);
                    applications.Add(new ApplicationInfo
                    {
                        Name = displayName.Trim(),
                        Version = key.GetValue("DisplayVersion") as string ?? string.Empty,
                        Publisher = key.GetValue("Publisher") as string ?? string.Empty,
                        InstallLocation = key.GetValue("InstallLocation") as string ?? string.Empty,
                        Scope = scope,
                        RegistryView = view.ToString(),
                        ExecutablePath = executablePath,
                        ProcessName = executablePath.Length > 0 ? Path.GetFileNameWithoutExtension(executablePath) : string.Empty
                    });
                }
            }
        }

        // The user's Uninstall key is not split by view (nor is anything on 32-bit Windows), so the
        // same entry read twice is kept once.
        return applications.DistinctBy(application => (application.Scope, application.Name, application.Version, application.InstallLocation));
    }

    /// <summary>
    /// DisplayIcon holds the program's exe, possibly quoted and followed by ",iconIndex"; an icon
    /// file or an uninstaller's icon gives no path.
    /// </summary>
    private static string GetExecutablePath(string? displayIcon)
    {
        var path = Regex.Replace(displayIcon ?? string.Empty, @",\s*-?\d+\s*$", string.Empty).Trim().Trim('"');
        return path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) &&
               !Path.GetFileName(path).Contains("unins", StringComparison.OrdinalIgnoreCase)
            ? path
            : string.Empty;
    }
}
