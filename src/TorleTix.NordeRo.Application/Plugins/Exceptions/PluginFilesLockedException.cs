/*
 * Signals that plugin files could not be updated because they were in use, keeping their paths and
 * the original cause.
 */
namespace TorleTix.NordeRo.Application.Plugins.Exceptions;

public sealed class PluginFilesLockedException : Exception
{
    public PluginFilesLockedException(
        IReadOnlyList<string> lockedFiles,
        Exception innerException)
        : base("Не удалось обновить занятые файлы плагина.", innerException)
    {
        LockedFiles = lockedFiles;
    }

    public IReadOnlyList<string> LockedFiles { get; }
}
