using System.IO.Compression;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Application.Plugins.Exceptions;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

/// <summary>
/// Extracts a package into the plugin folder of every application of the group. Each entry is
/// staged first; one apply then places them all and deletes what the previous install had and this
/// one lacks, rolling everything back if any step fails.
/// </summary>
internal sealed class InstallService(
    IRemoteModifiableApplicationGroupRepository applicationGroupRepository,
    IRemoteModifiableApplicationRepository applicationRepository,
    PendingPluginInstallationStore pendingInstallationStore) : IInstallService
{
    public async Task<InstallationResult> InstallAsync(
        string artifactFilePath,
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        PluginVersionId pluginVersionId,
        IReadOnlyList<string> previousInstalledFiles,
        IReadOnlyList<string> previousInstalledFolders,
        InstallationConflictPolicy conflictPolicy,
        CancellationToken cancellationToken)
    {
        var applicationGroup = (await applicationGroupRepository.GetAsync(cancellationToken).ConfigureAwait(false))
            .FirstOrDefault(group => group.Id == applicationGroupId)
            ?? throw new InvalidOperationException($"Application group '{applicationGroupId}' does not exist.");
        // The folder setting may name environment variables, such as %APPDATA%.
        string[] pluginPaths = [.. (await applicationRepository.GetAsync(cancellationToken).ConfigureAwait(false))
            .Where(application => applicationGroup.ModifiableApplicationIds.Contains(application.Id) &&
                                  !string.IsNullOrWhiteSpace(application.PluginPath))
            .Select(application => Path.TrimEndingDirectorySeparator(Path.GetFullPath(Environment.ExpandEnvironmentVariables(application.PluginPath!))))];

        string operationId = Guid.NewGuid().ToString("N");
        List<PendingPluginFileReplacement> files = [];
        HashSet<string> folders = new(StringComparer.OrdinalIgnoreCase);
        PendingPluginInstallation? installation = null;
        try
        {
            using (ZipArchive archive = ZipFile.OpenRead(artifactFilePath))
            {
                foreach (string pluginPath in pluginPaths)
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string destinationPath = Path.GetFullPath(Path.Combine(pluginPath, entry.FullName));
                        // An entry such as "..\x" or an absolute name would land outside the
                        // plugin folder ("zip slip"), so the whole package is refused.
                        if (!destinationPath.StartsWith(pluginPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException($"Package entry '{entry.FullName}' lies outside the plugin folder.");
                        }

                        // Every folder between the entry and the plugin folder belongs to the
                        // install; the plugin folder itself does not.
                        for (string? folder = Path.GetDirectoryName(destinationPath);
                             folder is not null && folder.Length > pluginPath.Length;
                             folder = Path.GetDirectoryName(folder))
                        {
                            folders.Add(folder);
                        }

                        // Folder entries end with a separator and have no content to place.
                        if (entry.FullName.EndsWith('/') || entry.FullName.EndsWith('\\'))
                        {
                            continue;
                        }

                        await using Stream content = entry.Open();
                        files.Add(await pendingInstallationStore
                            .StageAsync(operationId, content, destinationPath, cancellationToken)
                            .ConfigureAwait(false));
                    }
                }
            }

            string[] installedFiles = [.. files.Select(file => file.DestinationPath)];
            installation = new PendingPluginInstallation
            {
                Id = operationId,
                Key = new PluginInstallationKey(applicationGroupId, pluginId),
                Files = files,
                FilesToDelete = [.. previousInstalledFiles.Except(installedFiles, StringComparer.OrdinalIgnoreCase)],
                FoldersToDelete = [.. previousInstalledFolders.Except(folders, StringComparer.OrdinalIgnoreCase)]
            };
            await pendingInstallationStore.ApplyAsync(installation, cancellationToken).ConfigureAwait(false);
            await pendingInstallationStore.CompleteAsync(operationId, cancellationToken).ConfigureAwait(false);
            // An older install of this plugin still waiting in the queue would put its files back
            // over these.
            await pendingInstallationStore.CancelAsync(installation.Key, cancellationToken).ConfigureAwait(false);
            return new InstallationResult(installedFiles, [.. folders], InstallationStatus.Completed);
        }
        catch (PluginFilesLockedException) when (conflictPolicy == InstallationConflictPolicy.Defer && installation is not null)
        {
            // The staged files stay in the queue, which places them once nothing holds the
            // targets any more.
            await pendingInstallationStore.EnqueueAsync(installation, cancellationToken).ConfigureAwait(false);
            return new InstallationResult([.. installation.Files.Select(file => file.DestinationPath)], [.. folders], InstallationStatus.Deferred);
        }
        catch (Exception exception) when (exception is not PluginInstallationRollbackException)
        {
            // A failed rollback keeps its backups for inspection; any other failure drops what was
            // staged.
            await pendingInstallationStore.CompleteAsync(operationId, CancellationToken.None).ConfigureAwait(false);
            throw;
        }
    }
}
