/*
 * Keeps a JSON list of pending plugin installations under the app data directory and applies their
 * file changes with backups and rollback. StageAsync copies incoming content into a per-operation
 * folder, and the installation records that callers enqueue refer to those staged files.
 * Enqueueing replaces any record with the same Id or Key and deletes the folders of the records it
 * displaces. Applying first opens every target exclusively to surface locks, then copies staged
 * files over destinations, deletes listed files and removes empty listed folders, reversing
 * recorded steps on any failure. One semaphore serializes every public method, so store reads,
 * writes and file changes never interleave within an instance.
 */
using System.Text.Json;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins.Exceptions;
using TorleTix.NordeRo.Application.Plugins.Installation;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

public sealed class PendingPluginInstallationStore(IAppPaths appPaths) : IPendingPluginInstallationManager
{
    /// <summary>
    /// Every per-operation folder and the store file live under this folder inside the app data
    /// directory.
    /// </summary>
    private const string DIRECTORY_NAME = "pending-plugin-installations";
    private const string FILE_NAME = "pending-plugin-installations.json";

    /// <summary>
    /// Single-slot and not reentrant: each public method holds it for its whole body, so the
    /// private helpers must only run while it is held, and a public method calling another would
    /// deadlock.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new(1, 1);

    private string PendingInstallationsDirectory =>
        Path.Combine(appPaths.DataDirectory, DIRECTORY_NAME);

    private string StorePath => Path.Combine(PendingInstallationsDirectory, FILE_NAME);

    public async Task<PendingPluginFileReplacement> StageAsync(string operationId, Stream content, string destinationPath, CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Staged files land in <data>/pending-plugin-installations/<operationId>/staged, so
            // deleting the operation folder discards them along with any backups.
            string stagingDirectory = Path.Combine(GetOperationDirectory(operationId), "staged");
            Directory.CreateDirectory(stagingDirectory);

            // The 32-hex-digit GUID names the staged file and becomes the replacement's Id, which
            // ApplyCore reuses as the backup file name.
            string stagedFileId = Guid.NewGuid().ToString("N");
            string sourcePath = Path.Combine(stagingDirectory, stagedFileId);
            // CreateNew makes the call throw instead of overwriting if the name already exists.
            await using FileStream sourceStream = new(
                sourcePath,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                81920,
                useAsync: true);

            // Copies from the stream's current position; the stream is not disposed here.
            await content.CopyToAsync(sourceStream, cancellationToken).ConfigureAwait(false);

            // The destination is stored as a full path so applying it later does not depend on the
            // current directory.
            return new PendingPluginFileReplacement(
                stagedFileId,
                sourcePath,
                Path.GetFullPath(destinationPath));
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Applies the changes but leaves the store untouched; any matching record stays pending.
    /// </summary>
    public async Task ApplyAsync(PendingPluginInstallation installation, CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            ApplyCore(installation, cancellationToken);
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Insert-or-replace keyed by both Id and Key.
    /// </summary>
    public async Task EnqueueAsync(PendingPluginInstallation installation, CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            List<PendingPluginInstallation> installations = await ReadAsync(cancellationToken).ConfigureAwait(false);
            // Captured before removal and excluding the same Id, so re-enqueueing an operation
            // never deletes its own staged files.
            PendingPluginInstallation[] supersededInstallations = [..
                installations.Where(item =>
                    item.Id != installation.Id &&
                    HasSameTarget(item, installation))];

            installations.RemoveAll(item => item.Id == installation.Id || HasSameTarget(item, installation));
            installations.Add(installation);
            await WriteAsync(installations, cancellationToken).ConfigureAwait(false);

            // Folders are deleted only after the list is written, so a failed write keeps records
            // and their files together.
            foreach (PendingPluginInstallation supersededInstallation in supersededInstallations)
            {
                TryDeleteDirectory(GetOperationDirectory(supersededInstallation.Id));
            }
        }
        finally
        {
            semaphore.Release();
        }
    }

    public async Task<IReadOnlyList<PendingPluginInstallation>> GetAllAsync(CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await ReadAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Returns null when the Id is not stored; if ApplyCore throws, the record stays and the store
    /// is not rewritten.
    /// </summary>
    public async Task<PendingPluginInstallation?> TryApplyPendingAsync(string operationId, CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            List<PendingPluginInstallation> installations = await ReadAsync(cancellationToken).ConfigureAwait(false);
            PendingPluginInstallation? installation = installations.FirstOrDefault(item => item.Id == operationId);
            if (installation is null)
            {
                return null;
            }

            ApplyCore(installation, cancellationToken);
            installations.RemoveAll(item => item.Id == operationId);
            await WriteAsync(installations, cancellationToken).ConfigureAwait(false);
            // Removes the staged files now that they have been copied.
            TryDeleteDirectory(GetOperationDirectory(operationId));
            return installation;
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Safe to repeat: the store is rewritten only if a record was removed, but the operation
    /// folder is deleted either way.
    /// </summary>
    public async Task CompleteAsync(string operationId, CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            List<PendingPluginInstallation> installations = await ReadAsync(cancellationToken).ConfigureAwait(false);
            if (installations.RemoveAll(item => item.Id == operationId) > 0)
            {
                await WriteAsync(installations, cancellationToken).ConfigureAwait(false);
            }

            TryDeleteDirectory(GetOperationDirectory(operationId));
        }
        finally
        {
            semaphore.Release();
        }
    }

    public async Task CancelAsync(PluginInstallationKey key, CancellationToken cancellationToken)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            List<PendingPluginInstallation> installations = await ReadAsync(cancellationToken).ConfigureAwait(false);
            PendingPluginInstallation[] cancelledInstallations = [.. installations.Where(item => item.Key == key)];
            // Nothing matched the key, so the store is left unwritten.
            if (cancelledInstallations.Length is 0)
            {
                return;
            }

            installations.RemoveAll(item => item.Key == key);
            await WriteAsync(installations, cancellationToken).ConfigureAwait(false);

            foreach (PendingPluginInstallation installation in cancelledInstallations)
            {
                TryDeleteDirectory(GetOperationDirectory(installation.Id));
            }
        }
        finally
        {
            semaphore.Release();
        }
    }

    private void ApplyCore(PendingPluginInstallation installation, CancellationToken cancellationToken)
    {
        // appliedFiles lists each change in order so Rollback can undo them; directory names
        // compare case-insensitively.
        List<AppliedFile> appliedFiles = [];
        HashSet<string> createdDirectories = new(StringComparer.OrdinalIgnoreCase);
        List<string> deletedDirectories = [];
        string backupDirectory = Path.Combine(
            GetOperationDirectory(installation.Id),
            "backups");
        // Tracks the path being handled so a lock failure can name it.
        string? currentPath = null;

        try
        {
            // Pre-check pass: every destination and deletion target is opened exclusively before
            // anything changes, so a locked file aborts with nothing modified.
            foreach (string path in installation.Files
                .Select(file => file.DestinationPath)
                .Concat(installation.FilesToDelete)
                .Distinct(StringComparer.OrdinalIgnoreCase))
            {
                cancellationToken.ThrowIfCancellationRequested();
                currentPath = path;
                EnsureFileIsAvailable(path);
            }

            Directory.CreateDirectory(backupDirectory);

            foreach (PendingPluginFileReplacement file in installation.Files)
            {
                cancellationToken.ThrowIfCancellationRequested();
                currentPath = file.DestinationPath;
                CreateDestinationDirectory(file.DestinationPath, createdDirectories);

                // Decides both whether a backup is taken and whether the copy may overwrite.
                bool destinationExisted = File.Exists(file.DestinationPath);
                string? backupPath = destinationExisted
                    ? Path.Combine(backupDirectory, file.Id)
                    : null;
                if (backupPath is not null)
                {
                    File.Copy(file.DestinationPath, backupPath, overwrite: true);
                }

                try
                {
                    // With overwrite false for a new destination, a file that appeared meanwhile
                    // makes the copy throw.
                    File.Copy(file.SourcePath, file.DestinationPath, destinationExisted);
                }
                catch (IOException exception) when (FileLockExceptionClassifier.IsFileLocked(exception))
                {
                    // A locked destination was not changed, so it is left out of appliedFiles and
                    // rollback ignores it.
                    throw;
                }
                catch
                {
                    // Any other failure is recorded before rethrowing, so rollback restores the
                    // backup or deletes whatever is at the destination.
                    appliedFiles.Add(new AppliedFile(file.DestinationPath, backupPath));
                    throw;
                }

                appliedFiles.Add(new AppliedFile(file.DestinationPath, backupPath));
            }

            foreach (string fileToDelete in installation.FilesToDelete.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                cancellationToken.ThrowIfCancellationRequested();
                currentPath = fileToDelete;
                if (!File.Exists(fileToDelete))
                {
                    continue;
                }

                // Deleted files have no staged Id, so the backup gets a fresh random name.
                string backupPath = Path.Combine(
                    backupDirectory,
                    Guid.NewGuid().ToString("N"));
                File.Copy(fileToDelete, backupPath, overwrite: false);
                File.Delete(fileToDelete);
                appliedFiles.Add(new AppliedFile(fileToDelete, backupPath));
            }

            // Longest paths first so children go before parents: deleting "a/b" can leave "a"
            // empty by its turn.
            foreach (string folderToDelete in installation.FoldersToDelete
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(path => path.Length))
            {
                cancellationToken.ThrowIfCancellationRequested();
                currentPath = folderToDelete;
                // Only empty, existing folders are removed; anything else is skipped.
                if (!Directory.Exists(folderToDelete) || Directory.EnumerateFileSystemEntries(folderToDelete).Any())
                {
                    continue;
                }

                Directory.Delete(folderToDelete);
                deletedDirectories.Add(folderToDelete);
            }
        }
        catch (Exception exception)
        {
            try
            {
                // If rollback itself fails, both errors are wrapped and the backup folder is kept
                // on disk.
                Rollback(appliedFiles, createdDirectories, deletedDirectories);
            }
            catch (Exception rollbackException)
            {
                throw new PluginInstallationRollbackException(exception, rollbackException);
            }

            TryDeleteDirectory(backupDirectory);
            // Lock errors, including those from the pre-check pass, become
            // PluginFilesLockedException naming the path in progress; cancellation and other
            // errors are rethrown unchanged.
            if (exception is IOException ioException && FileLockExceptionClassifier.IsFileLocked(ioException))
            {
                throw new PluginFilesLockedException(
                    currentPath is null ? Array.Empty<string>() : [currentPath],
                    ioException);
            }

            throw;
        }

        // Success: backups are no longer needed; staged files stay until the operation folder is
        // removed.
        TryDeleteDirectory(backupDirectory);
    }

    /// <summary>
    /// Undo steps continue past IO and access errors, collecting them into one AggregateException;
    /// other exception types escape at once.
    /// </summary>
    private static void Rollback(IReadOnlyList<AppliedFile> appliedFiles, IReadOnlySet<string> createdDirectories, IReadOnlyList<string> deletedDirectories)
    {
        List<Exception>? rollbackFailures = null;

        // Shortest first so parents come back before children; only the empty folders themselves
        // are restored.
        foreach (string path in deletedDirectories.OrderBy(path => path.Length))
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                (rollbackFailures ??= []).Add(exception);
            }
        }

        // Newest change first: a file copied (backup A) then deleted (backup B) gets B restored,
        // then A, ending at its original content.
        foreach (AppliedFile file in appliedFiles.Reverse())
        {
            try
            {
                // No backup means the destination did not exist before, so the new file is
                // deleted.
                if (file.BackupPath is not null)
                {
                    File.Copy(file.BackupPath, file.DestinationPath, overwrite: true);
                    continue;
                }

                if (File.Exists(file.DestinationPath))
                {
                    File.Delete(file.DestinationPath);
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                (rollbackFailures ??= []).Add(exception);
            }
        }

        // Deepest first, and only empty ones, so anything else placed there survives.
        foreach (string path in createdDirectories.OrderByDescending(path => path.Length))
        {
            try
            {
                if (Directory.Exists(path) && !Directory.EnumerateFileSystemEntries(path).Any())
                {
                    Directory.Delete(path);
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                (rollbackFailures ??= []).Add(exception);
            }
        }

        if (rollbackFailures is not null)
        {
            throw new AggregateException(rollbackFailures);
        }
    }

    /// <summary>
    /// Walks up from the file's parent until an existing folder, then creates top-down, recording
    /// each one: for C:\p\a\b\f.dll with only C:\p present, it creates C:\p\a then C:\p\a\b.
    /// </summary>
    private static void CreateDestinationDirectory(
        string destinationPath,
        ISet<string> createdDirectories)
    {
        Stack<string> missingDirectories = new();
        for (
            string? directory = Path.GetDirectoryName(destinationPath);
            directory is not null && !Directory.Exists(directory);
            directory = Path.GetDirectoryName(directory))
        {
            missingDirectories.Push(directory);
        }

        while (missingDirectories.TryPop(out string? directoryToCreate))
        {
            Directory.CreateDirectory(directoryToCreate);
            createdDirectories.Add(directoryToCreate);
        }
    }

    private async Task<List<PendingPluginInstallation>> ReadAsync(CancellationToken cancellationToken)
    {
        // No store file means no pending installations.
        if (!File.Exists(StorePath))
        {
            return [];
        }

        string json = await File.ReadAllTextAsync(StorePath, cancellationToken).ConfigureAwait(false);
        try
        {
            return JsonSerializer.Deserialize<List<PendingPluginInstallation>>(json) ?? [];
        }
        catch (JsonException)
        {
            // A store that fails to parse is deleted and treated as empty.
            File.Delete(StorePath);
            return [];
        }
    }

    private async Task WriteAsync(List<PendingPluginInstallation> installations, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(PendingInstallationsDirectory);

        string json = JsonSerializer.Serialize(installations);
        // Writing to a temporary file and moving it over the store means an interrupted write
        // leaves the previous store intact.
        string temporaryPath = StorePath + ".tmp";
        await File.WriteAllTextAsync(temporaryPath, json, cancellationToken).ConfigureAwait(false);
        File.Move(temporaryPath, StorePath, overwrite: true);
    }

    /// <summary>
    /// Records target the same thing when their Keys match; Ids are ignored.
    /// </summary>
    private static bool HasSameTarget(PendingPluginInstallation first, PendingPluginInstallation second) =>
        first.Key == second.Key;

    /// <summary>
    /// ReadWrite with FileShare.None fails if any other handle is open; missing files pass because
    /// there is nothing to lock, and the stream closes at once.
    /// </summary>
    private static void EnsureFileIsAvailable(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return;
        }

        using FileStream _ = new(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
    }

    /// <summary>
    /// Best effort: IO and access errors are swallowed, leaving leftovers on disk.
    /// </summary>
    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    private string GetOperationDirectory(string operationId) =>
        Path.Combine(PendingInstallationsDirectory, operationId);

    /// <summary>
    /// BackupPath is null when the destination did not exist before the change.
    /// </summary>
    private sealed record AppliedFile(
        string DestinationPath,
        string? BackupPath);
}
