using TorleTix.NordeRo.Application.Plugins.Installation;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

/// <summary>
/// Deletes a plugin's recorded files, then its recorded folders that are left empty, deepest first.
/// Files held by another process are queued with the folders for a later pass.
/// </summary>
internal sealed class DeleteService(IPendingDeletionStore pendingDeletionStore) : IDeleteService
{
    public async Task DeleteAsync(
        PluginInstallationKey key,
        IReadOnlyList<string> files,
        IReadOnlyList<string> folders,
        CancellationToken cancellationToken)
    {
        List<string> lockedFiles = [];
        foreach (string file in files.Where(File.Exists))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Opened exclusively first, since Linux lets a file another process holds be
                // deleted; Windows refuses the same way.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }

                File.Delete(file);
            }
            catch (IOException exception) when (FileLockExceptionClassifier.IsFileLocked(exception))
            {
                lockedFiles.Add(file);
            }
        }

        foreach (string folder in folders.OrderByDescending(folder => folder.Length))
        {
            if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
            {
                Directory.Delete(folder);
            }
        }

        if (lockedFiles.Count > 0)
        {
            await pendingDeletionStore
                .EnqueueAsync(new PendingDeletion { Key = key, Files = lockedFiles, Folders = [.. folders] }, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
