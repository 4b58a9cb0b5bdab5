using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.Desktop;

public interface IInstalledAppReader
{
    /// <summary>
    /// Programs installed on this computer.
    /// </summary>
    IEnumerable<ApplicationInfo> GetInstalledApps();
}
