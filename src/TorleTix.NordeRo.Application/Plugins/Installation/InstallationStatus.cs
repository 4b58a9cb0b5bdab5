namespace TorleTix.NordeRo.Application.Plugins.Installation;

/// <summary>
/// Outcome of a successful installation; the two values differ in whether the files are in place
/// yet.
/// </summary>
public enum InstallationStatus
{
    /// <summary>
    /// The new files are in place and the previous install's leftovers are deleted.
    /// </summary>
    Completed = 0,

    /// <summary>
    /// Files were locked, so the installation is queued and applied once they are free; until then the
    /// previous files stay on disk.
    /// </summary>
    Deferred = 1
}
