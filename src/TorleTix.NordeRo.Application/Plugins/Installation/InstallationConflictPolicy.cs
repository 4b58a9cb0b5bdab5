namespace TorleTix.NordeRo.Application.Plugins.Installation;

/// <summary>
/// Defines how installation should handle a conflict with a plugin file/folder
/// that is currently loaded or otherwise locked (e.g. the plugin is currently available in a Blender tab and its DLL is loaded by Blender's process).
/// </summary>
public enum InstallationConflictPolicy
{
    /// <summary>
    /// The installation fails; every file restored / folder recreated during the already-performed work is rolled back before the exception is thrown.
    /// </summary>
    RollbackAndThrow = 0,

    /// <summary>
    /// Nothing is applied yet: the staged installation is queued whole and applied once its files are free, and the result is <see cref="InstallationStatus.Deferred"/>.
    /// </summary>
    Defer = 1
}
