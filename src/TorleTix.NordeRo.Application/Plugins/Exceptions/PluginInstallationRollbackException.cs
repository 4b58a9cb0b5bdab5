/*
 * Reports that a failed plugin installation could not be rolled back; one AggregateException is
 * the inner exception and holds the installation error first, the rollback error second.
 */
namespace TorleTix.NordeRo.Application.Plugins.Exceptions;

public sealed class PluginInstallationRollbackException : Exception
{
    public PluginInstallationRollbackException(
        Exception installationException,
        Exception rollbackException)
        : base(
            "Не удалось восстановить файлы после неудачной установки плагина.",
            new AggregateException(installationException, rollbackException))
    {
    }
}
