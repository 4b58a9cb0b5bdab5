using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.Desktop;

public interface IProcessMonitor
{
    /// <summary>
    /// Keeps IsRunning of these applications up to date by their process name.
    /// </summary>
    void Track(IEnumerable<ApplicationInfo?> applications);

    /// <summary>
    /// Raised after running states were refreshed, possibly off the UI thread.
    /// </summary>
    event EventHandler ProcessStatesUpdated;
}
