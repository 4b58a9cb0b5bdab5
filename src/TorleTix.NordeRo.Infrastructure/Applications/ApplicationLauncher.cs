/*
 * Starts an application's executable through the shell. It reports success only if the application
 * allows launching and its file exists. Any exception from starting the process is turned into
 * false instead of being thrown.
 */
using System.Diagnostics;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Infrastructure.Applications;

internal sealed class ApplicationLauncher : IApplicationLauncher
{
    public bool TryLaunch(ApplicationInfo application)
    {
        if (!application.CanLaunch || !File.Exists(application.ExecutablePath))
        {
            return false;
        }

        try
        {
            // The working directory is set to the executable's folder so relative paths resolve
            // next to it.
            Process.Start(new ProcessStartInfo
            {
                FileName = application.ExecutablePath,
                WorkingDirectory = Path.GetDirectoryName(application.ExecutablePath) ?? string.Empty,
                UseShellExecute = true
            });
            return true;
        }
        catch
        {
            return false;
        }
    }
}
