namespace TorleTix.NordeRo.Application.Plugins.Installation;

public interface IDeleteService
{
    /// <summary>
    /// Deletes a plugin's installed files, then its folders that are left empty.
    /// </summary>
    Task DeleteAsync(
        PluginInstallationKey key,
        IReadOnlyList<string> files,
        IReadOnlyList<string> folders,
        CancellationToken cancellationToken);
}
