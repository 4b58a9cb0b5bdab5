/*
 * Contract for installing a plugin version's artifact into an application group, given the
 * previous install's files and folders and a conflict policy choosing rollback or deferral for
 * locked files.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins.Installation;

public interface IInstallService
{
    Task<InstallationResult> InstallAsync(
        string artifactFilePath,
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        PluginVersionId pluginVersionId,
        IReadOnlyList<string> previousInstalledFiles,
        IReadOnlyList<string> previousInstalledFolders,
        InstallationConflictPolicy conflictPolicy,
        CancellationToken cancellationToken);
}
