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
    /// The installation succeeds but the conflicting items were not applied and a <see cref="PendingDeletion"/> was persisted for later cleanup.
    /// </summary>
    Defer = 1
}
