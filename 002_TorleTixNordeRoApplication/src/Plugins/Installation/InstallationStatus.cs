namespace TorleTix.NordeRo.Application.Plugins.Installation;

/// <summary>
/// Outcome of a successful installation; the two values differ only in whether deferred cleanup was
/// persisted, and Deferred always requires a restart.
/// </summary>
public enum InstallationStatus
{
    /// <summary>
    /// Installation and pending-deletion enqueueing both completed.
    /// NordeRo/local CDP state conceptually succeeded; the plugin may still request a restart for extra safety or final cleanup.
    /// </summary>
    Completed = 0,

    /// <summary>
    /// Installation succeeded, but a deferred pending deletion could not be persisted; an operator must not assume the conflicting old files will later be cleaned up.
    /// The plugin <b>must</b> request an application restart.
    /// </summary>
    Deferred = 1
}
