using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.Desktop;

public interface IApplicationLauncher
{
    /// <summary>
    /// Starts the installed program; false when it could not be started.
    /// </summary>
    bool TryLaunch(ApplicationInfo application);
}
