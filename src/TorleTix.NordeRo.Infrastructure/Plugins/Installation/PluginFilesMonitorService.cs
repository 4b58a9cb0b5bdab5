/*
 * Keeps a record of the files and folders each plugin installation should have, watches the
 * directories above them for changes, and publishes a broken or recovered notification whenever
 * the "some file is missing" state changes. Track and Replace register paths under the shared
 * lock, rebuild watchers and then call Reconcile, which checks the files outside the lock and
 * applies the result only if nothing newer has happened since. BeginUpdate returns a session that
 * suspends reconciliation for a key until every overlapping session is disposed. ExecuteAsync
 * recreates all watchers and rechecks every plugin on a fixed interval, so changes the watchers
 * miss are still picked up. Publishing runs in the background and repeats itself when the state
 * changed while a notification was being sent.
 */
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

/// <summary>
/// One instance serves as the hosted service, the monitor and the integrity-state store; every
/// dictionary and every TrackedPlugin field is read or written only while sync is held.
/// </summary>
public sealed class PluginFilesMonitorService : BackgroundService, IPluginFilesMonitor, IPluginInstallationIntegrityState
{
    private readonly IPublisher publisher;
    private readonly ILogger<PluginFilesMonitorService> logger;
    private readonly PluginFilesMonitorOptions options;
    /// <summary>
    /// The entry instance doubles as an identity: Untrack followed by Track creates a new object,
    /// so work started against the old one can detect that it is stale.
    /// </summary>
    private readonly Dictionary<PluginInstallationKey, TrackedPlugin> trackedPlugins;
    /// <summary>
    /// Number of open update sessions per key; while a key is present here, Reconcile skips it.
    /// </summary>
    private readonly Dictionary<PluginInstallationKey, int> activeUpdates;
    /// <summary>
    /// Keyed by watched root directory and compared without case, like every path set in this
    /// class.
    /// </summary>
    private readonly Dictionary<string, FileSystemWatcher> watchers;
    private readonly Lock sync;
    /// <summary>
    /// One counter feeds both manifest revisions and check revisions, so every value it hands out
    /// is unique and larger than all earlier ones; it is changed only under the lock.
    /// </summary>
    private long revision;

    public PluginFilesMonitorService(
        IPublisher publisher,
        ILogger<PluginFilesMonitorService> logger,
        IOptions<PluginFilesMonitorOptions> options)
    {
        this.publisher = publisher;
        this.logger = logger;
        this.options = options.Value;
        trackedPlugins = [];
        activeUpdates = [];
        watchers = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);
        sync = new Lock();
    }

    /// <summary>
    /// Sessions nest: two calls raise the count to 2, and disposing one leaves it at 1, so checks
    /// stay suspended. The key does not need to be tracked.
    /// </summary>
    public IDisposable BeginUpdate(PluginInstallationKey key)
    {
        using (sync.EnterScope())
        {
            activeUpdates.TryGetValue(key, out var count);
            activeUpdates[key] = count + 1;
        }

        return new UpdateSession(this, key);
    }

    /// <summary>
    /// Only adds the key if it is absent; for a key that is already tracked, the given paths are
    /// ignored and the stored ones are kept (Replace changes them). Watchers are rebuilt and the
    /// key is checked in either case.
    /// </summary>
    public void Track(
        PluginInstallationKey key,
        IEnumerable<string> filePaths,
        IEnumerable<string> folderPaths)
    {
        using (sync.EnterScope())
        {
            if (!trackedPlugins.TryGetValue(key, out var trackedPlugin))
            {
                trackedPlugin = new TrackedPlugin
                {
                    Files = new HashSet<string>(
                        filePaths.Select(NormalizeFilePath),
                        StringComparer.OrdinalIgnoreCase),
                    Folders = new HashSet<string>(
                        folderPaths.Select(NormalizeDirectoryPath),
                        StringComparer.OrdinalIgnoreCase),
                    ManifestRevision = ++revision
                };

                trackedPlugins.Add(key, trackedPlugin);
            }

            RebuildWatchersLocked(force: false);
        }

        // Called after leaving the lock because Reconcile touches the disk and takes the lock
        // itself.
        Reconcile(key);
    }

    /// <summary>
    /// Also drops any update count, so a later dispose of an open session finds nothing and does
    /// nothing. No notification is sent; in-flight checks and publishes find the entry gone and
    /// drop their results.
    /// </summary>
    public void Untrack(PluginInstallationKey key)
    {
        using (sync.EnterScope())
        {
            if (!trackedPlugins.Remove(key))
                return;

            activeUpdates.Remove(key);
            RebuildWatchersLocked(force: false);
        }
    }

    /// <summary>
    /// Creates the entry if needed; an existing entry keeps its broken and published flags, while
    /// the new ManifestRevision makes checks still running against the old file list stale.
    /// </summary>
    public void Replace(
        PluginInstallationKey key,
        IEnumerable<string> filePaths,
        IEnumerable<string> folderPaths)
    {
        using (sync.EnterScope())
        {
            if (!trackedPlugins.TryGetValue(key, out var trackedPlugin))
            {
                trackedPlugin = new TrackedPlugin();
                trackedPlugins.Add(key, trackedPlugin);
            }

            trackedPlugin.Files = new HashSet<string>(
                filePaths.Select(NormalizeFilePath),
                StringComparer.OrdinalIgnoreCase);
            trackedPlugin.Folders = new HashSet<string>(
                folderPaths.Select(NormalizeDirectoryPath),
                StringComparer.OrdinalIgnoreCase);
            trackedPlugin.ManifestRevision = ++revision;
            RebuildWatchersLocked(force: false);
        }

        Reconcile(key);
    }

    /// <summary>
    /// Returns false for a key that is not tracked.
    /// </summary>
    public bool IsBroken(PluginInstallationKey key)
    {
        using (sync.EnterScope())
        {
            return trackedPlugins.TryGetValue(key, out var plugin) && plugin.IsBroken;
        }
    }

    /// <summary>
    /// Copied into an array so the caller can enumerate without holding the lock.
    /// </summary>
    public IReadOnlyCollection<PluginInstallationKey> GetBrokenInstallationsSnapshot()
    {
        using (sync.EnterScope())
        {
            return trackedPlugins
                .Where(pair => pair.Value.IsBroken)
                .Select(pair => pair.Key)
                .ToArray();
        }
    }

    /// <summary>
    /// Task.Delay throws OperationCanceledException on shutdown; the filter swallows it only when
    /// this service's token caused it.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task
                    .Delay(
                        options.ReconciliationInterval,
                        stoppingToken)
                    .ConfigureAwait(false);

                using (sync.EnterScope())
                {
                    RebuildWatchersLocked(force: true);
                }

                ReconcileAll();
            }
        }
        catch (OperationCanceledException)
            when (stoppingToken.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// Watchers are disposed under the lock so a concurrent rebuild cannot add one after the clear.
    /// </summary>
    public override void Dispose()
    {
        using (sync.EnterScope())
        {
            foreach (var watcher in watchers.Values)
            {
                watcher.Dispose();
            }

            watchers.Clear();
        }

        base.Dispose();
    }

    /// <summary>
    /// Only the last open session triggers work. The forced rebuild recreates every watcher,
    /// including those whose root still exists, before the key is checked again.
    /// </summary>
    private void EndUpdate(PluginInstallationKey key)
    {
        var shouldReconcile = false;

        using (sync.EnterScope())
        {
            if (!activeUpdates.TryGetValue(key, out var count))
                return;

            if (count == 1)
            {
                activeUpdates.Remove(key);
                RebuildWatchersLocked(force: true);
                shouldReconcile = true;
            }
            else
            {
                activeUpdates[key] = count - 1;
            }
        }

        if (shouldReconcile)
            Reconcile(key);
    }

    /// <summary>
    /// The keys are copied under the lock and checked without it; a key removed in the meantime is
    /// skipped by Reconcile.
    /// </summary>
    private void ReconcileAll()
    {
        PluginInstallationKey[] keys;
        using (sync.EnterScope())
        {
            keys = trackedPlugins.Keys.ToArray();
        }

        foreach (var key in keys)
        {
            Reconcile(key);
        }
    }

    /// <summary>
    /// Two phases around the disk check. The first takes a snapshot with a fresh check revision;
    /// the second applies the result only if the entry is still the same object with the same
    /// manifest revision and no update session is open. For example, if check A gets revision 10
    /// and check B gets 11, and B applies first, A is discarded.
    /// </summary>
    private void Reconcile(PluginInstallationKey key)
    {
        PluginSnapshot snapshot;

        using (sync.EnterScope())
        {
            if (!trackedPlugins.TryGetValue(key, out var trackedPlugin))
                return;

            if (activeUpdates.ContainsKey(key))
                return;

            snapshot = new PluginSnapshot(
                trackedPlugin,
                trackedPlugin.ManifestRevision,
                [.. trackedPlugin.Files],
                ++revision);
        }

        // Runs outside the lock because File.Exists hits the disk. An empty file list counts as
        // healthy.
        var isBroken = snapshot.Files.Any(filePath => !File.Exists(filePath));
        var shouldPublish = false;

        using (sync.EnterScope())
        {
            if (!trackedPlugins.TryGetValue(key, out var trackedPlugin) ||
                !ReferenceEquals(trackedPlugin, snapshot.Plugin) ||
                trackedPlugin.ManifestRevision != snapshot.ManifestRevision)
            {
                return;
            }

            // An update session opened while the disk was being read makes the result unreliable.
            if (activeUpdates.ContainsKey(key))
                return;

            // A check that started before one already applied read the disk earlier, so its
            // result is older and is dropped.
            if (snapshot.CheckRevision < trackedPlugin.AppliedCheckRevision)
                return;

            trackedPlugin.AppliedCheckRevision = snapshot.CheckRevision;

            if (trackedPlugin.IsBroken != isBroken)
            {
                trackedPlugin.IsBroken = isBroken;
            }

            // At most one publish runs per plugin at a time. PublicationUncertain forces a new
            // publish after a failed one, even when the stored states match.
            if (!trackedPlugin.PublicationInProgress &&
                (trackedPlugin.PublicationUncertain ||
                 trackedPlugin.PublishedIsBroken != trackedPlugin.IsBroken))
            {
                trackedPlugin.PublicationInProgress = true;
                shouldPublish = true;
            }
        }

        // Not awaited; the method catches and logs its own failures.
        if (shouldPublish)
            _ = PublishIntegrityStateAsync(key, snapshot.Plugin, isBroken);
    }

    /// <summary>
    /// After a successful publish it records the published state. If IsBroken changed while the
    /// notification was out, it immediately starts another publish with the current state.
    /// </summary>
    private async Task PublishIntegrityStateAsync(
        PluginInstallationKey key,
        TrackedPlugin plugin,
        bool isBroken)
    {
        try
        {
            if (isBroken)
            {
                await publisher
                    .Publish(new PluginInstallationBrokenNotification(key))
                    .ConfigureAwait(false);
            }
            else
            {
                await publisher
                    .Publish(new PluginInstallationRecoveredNotification(key))
                    .ConfigureAwait(false);
            }

            bool shouldPublishAgain;
            bool stateToPublishAgain;

            using (sync.EnterScope())
            {
                // If the entry was removed or replaced by a new object, the result belongs to
                // stale state and is discarded.
                if (!trackedPlugins.TryGetValue(key, out var trackedPlugin) ||
                    !ReferenceEquals(trackedPlugin, plugin))
                {
                    return;
                }

                plugin.PublishedIsBroken = isBroken;
                plugin.PublicationUncertain = false;
                plugin.PublicationInProgress = false;

                shouldPublishAgain = plugin.PublishedIsBroken != plugin.IsBroken;
                stateToPublishAgain = plugin.IsBroken;

                // The flag stays set so Reconcile does not start a second publish alongside the
                // chained one.
                if (shouldPublishAgain)
                    plugin.PublicationInProgress = true;
            }

            if (shouldPublishAgain)
            {
                _ = PublishIntegrityStateAsync(key, plugin, stateToPublishAgain);
            }
        }
        catch (Exception exception)
        {
            // There is no immediate retry; the uncertain flag makes the next Reconcile, from an
            // event or the periodic loop, publish again.
            using (sync.EnterScope())
            {
                if (trackedPlugins.TryGetValue(key, out var trackedPlugin) &&
                    ReferenceEquals(trackedPlugin, plugin))
                {
                    plugin.PublicationInProgress = false;
                    plugin.PublicationUncertain = true;
                }
            }

            logger.LogWarning(
                exception,
                "Unable to publish integrity state {IntegrityState} for plugin {PluginId} in application group {ApplicationGroupId}.",
                isBroken ? "broken" : "healthy",
                key.PluginId.Value,
                key.ApplicationGroupId.Value);
        }
    }

    /// <summary>
    /// Runs on watcher callback threads. Only tracked files are compared, not folders. With
    /// includeDescendants, deleting /p/lib affects a tracked /p/lib/a.dll, since a folder delete
    /// reports only the folder path.
    /// </summary>
    private void OnFileSystemChanged(string path, bool includeDescendants)
    {
        var fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        PluginInstallationKey[] affectedKeys;

        using (sync.EnterScope())
        {
            affectedKeys = trackedPlugins
                .Where(pair => pair.Value.Files.Any(filePath =>
                    filePath.Equals(fullPath, StringComparison.OrdinalIgnoreCase) ||
                    (includeDescendants && IsInsideDirectory(filePath, fullPath))))
                .Select(pair => pair.Key)
                .ToArray();
        }

        foreach (var affectedKey in affectedKeys)
        {
            Reconcile(affectedKey);
        }
    }

    /// <summary>
    /// Must be called with sync held. Without force, it closes watchers whose root is no longer
    /// wanted or no longer exists and adds any missing ones. A root that fails to open is logged
    /// and left out, so the next rebuild tries it again.
    /// </summary>
    private void RebuildWatchersLocked(bool force)
    {
        var desiredRoots = GetDesiredWatcherRootsLocked();

        if (force)
        {
            foreach (var watcher in watchers.Values)
            {
                watcher.Dispose();
            }

            watchers.Clear();
        }
        else
        {
            foreach (var root in watchers.Keys
                .Where(root => !desiredRoots.Contains(root) ||
                               !Directory.Exists(root))
                .ToArray())
            {
                watchers[root].Dispose();
                watchers.Remove(root);
            }
        }

        foreach (var root in desiredRoots
            .Where(root => !watchers.ContainsKey(root)))
        {
            try
            {
                watchers.Add(root, CreateWatcher(root));
            }
            catch (Exception exception) when (
                exception is IOException or UnauthorizedAccessException or ArgumentException)
            {
                logger.LogWarning(
                    exception,
                    "Unable to monitor plugin directory {DirectoryPath}.",
                    root);
            }
        }
    }

    /// <summary>
    /// For each plugin it takes the folders that are not nested inside another of its folders and
    /// watches the nearest existing ancestor of each folder's parent, so deleting or recreating the
    /// folder itself is seen. Plugins without folders use each file's grandparent. Candidates
    /// nested inside another candidate are then dropped, because watchers include subdirectories.
    /// For example, folders /p/a and /p/a/b leave only /p/a, which leads to watching /p.
    /// </summary>
    private HashSet<string> GetDesiredWatcherRootsLocked()
    {
        var candidates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var plugin in trackedPlugins.Values)
        {
            var topLevelFolders = plugin.Folders
                .Where(folder => !plugin.Folders.Any(other =>
                    !folder.Equals(other, StringComparison.OrdinalIgnoreCase) &&
                    IsInsideDirectory(folder, other)))
                .ToArray();

            if (topLevelFolders.Length > 0)
            {
                foreach (var folder in topLevelFolders)
                {
                    AddExistingAncestor(
                        candidates,
                        Path.GetDirectoryName(folder));
                }

                continue;
            }

            foreach (var filePath in plugin.Files)
            {
                AddExistingAncestor(
                    candidates,
                    Path.GetDirectoryName(
                        Path.GetDirectoryName(filePath)));
            }
        }

        return candidates
            .Where(candidate => !candidates.Any(other =>
                !candidate.Equals(other, StringComparison.OrdinalIgnoreCase) &&
                IsInsideDirectory(candidate, other)))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Deletes and the old side of a rename may remove whole folders, so they match descendants;
    /// creates, changes and the new name match only the exact path.
    /// </summary>
    private FileSystemWatcher CreateWatcher(string directoryPath)
    {
        var watcher = new FileSystemWatcher(directoryPath)
        {
            IncludeSubdirectories = true,
            InternalBufferSize = options.WatcherBufferSize,
            NotifyFilter =
                NotifyFilters.FileName |
                NotifyFilters.DirectoryName |
                NotifyFilters.Size |
                NotifyFilters.LastWrite
        };

        watcher.Created += (_, args) => OnFileSystemChanged(args.FullPath, includeDescendants: false);
        watcher.Changed += (_, args) => OnFileSystemChanged(args.FullPath, includeDescendants: false);
        watcher.Deleted += (_, args) => OnFileSystemChanged(args.FullPath, includeDescendants: true);
        watcher.Renamed += (_, args) =>
        {
            OnFileSystemChanged(args.OldFullPath, includeDescendants: true);
            OnFileSystemChanged(args.FullPath, includeDescendants: false);
        };
        // Events may have been lost, so the handler rebuilds the watcher and rechecks every
        // plugin.
        watcher.Error += (_, args) => OnWatcherError(directoryPath, args.GetException());
        watcher.EnableRaisingEvents = true;

        return watcher;
    }

    /// <summary>
    /// Removing the failed watcher first lets the non-forced rebuild create a fresh one if that
    /// root is still wanted and exists.
    /// </summary>
    private void OnWatcherError(string directoryPath, Exception exception)
    {
        logger.LogWarning(
            exception,
            "Plugin file watcher failed for {DirectoryPath}; rebuilding it.",
            directoryPath);

        using (sync.EnterScope())
        {
            if (watchers.Remove(directoryPath, out var watcher))
                watcher.Dispose();

            RebuildWatchersLocked(force: false);
        }

        ReconcileAll();
    }

    /// <summary>
    /// Walks upward until it finds an existing directory and adds that one. It never adds the
    /// filesystem root: if /plugins/x/lib is missing but /plugins/x exists, /plugins/x is added; if
    /// the walk reaches the root without a hit, nothing is added. Null adds nothing.
    /// </summary>
    private static void AddExistingAncestor(
        ISet<string> roots,
        string? directoryPath)
    {
        while (directoryPath is not null &&
               !directoryPath.Equals(Path.GetPathRoot(directoryPath), StringComparison.OrdinalIgnoreCase))
        {
            directoryPath = NormalizeDirectoryPath(directoryPath);

            if (Directory.Exists(directoryPath))
            {
                roots.Add(directoryPath);
                return;
            }

            var parent = Path.GetDirectoryName(directoryPath);
            if (parent is null ||
                parent.Equals(
                    Path.GetPathRoot(directoryPath),
                    StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            directoryPath = parent;
        }
    }

    /// <summary>
    /// Unlike directories, file paths keep any trailing separator that GetFullPath leaves.
    /// </summary>
    private static string NormalizeFilePath(string path)
    {
        return Path.GetFullPath(path);
    }

    private static string NormalizeDirectoryPath(string path)
    {
        return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
    }

    /// <summary>
    /// Appending the separator keeps /p/ab from counting as inside /p/a. A path equal to the
    /// directory is not inside it.
    /// </summary>
    private static bool IsInsideDirectory(string path, string directoryPath)
    {
        return path.StartsWith(
            directoryPath + Path.DirectorySeparatorChar,
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Mutable state read and written only under the owning service's lock. IsBroken is the latest
    /// applied check, and PublishedIsBroken is the last state that was published successfully.
    /// Because PublishedIsBroken starts false, a new healthy plugin publishes nothing at first,
    /// while a new broken one publishes once.
    /// </summary>
    private sealed class TrackedPlugin
    {
        public HashSet<string> Files { get; set; } =
            new(StringComparer.OrdinalIgnoreCase);

        public HashSet<string> Folders { get; set; } =
            new(StringComparer.OrdinalIgnoreCase);

        public long ManifestRevision { get; set; }

        public long AppliedCheckRevision { get; set; }

        public bool IsBroken { get; set; }

        public bool PublishedIsBroken { get; set; }

        public bool PublicationInProgress { get; set; }

        public bool PublicationUncertain { get; set; }
    }

    /// <summary>
    /// Files is an array copy, so the disk check can run without the lock while the sets change.
    /// </summary>
    private sealed record PluginSnapshot(
        TrackedPlugin Plugin,
        long ManifestRevision,
        string[] Files,
        long CheckRevision);

    /// <summary>
    /// Interlocked.Exchange lets only the first Dispose call, even among concurrent ones, reach
    /// EndUpdate, so the count is never lowered twice by the same session.
    /// </summary>
    private sealed class UpdateSession : IDisposable
    {
        private PluginInstallationKey key;
        private PluginFilesMonitorService? owner;

        public UpdateSession(
            PluginFilesMonitorService monitor,
            PluginInstallationKey key)
        {
            this.key = key;
            owner = monitor;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref owner, null)?.EndUpdate(key);
        }
    }
}
