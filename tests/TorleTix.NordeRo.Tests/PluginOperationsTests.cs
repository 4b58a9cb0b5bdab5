/*
 * Drives plugin operations end to end through MediatR requests on a fresh test host per test.
 * Results are then checked on disk, in the local plugin repository, in the installation integrity
 * state and in the notifications recorded in publication order. Most hosts come from
 * CreateHostAsync, which shortens the monitor's reconciliation interval and routes every plugin
 * notification handler to one shared recorder. Tests that rely on background work start the host
 * first and poll with Until, which fails after twenty seconds. Paths come from PackageFiles, whose
 * fixed index order the tests rely on: .addin, main.txt, lib/core.txt, then lib/legacy.txt.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using TorleTix.NordeRo.Application.Desktop.Updates;
using TorleTix.NordeRo.Application.Plugins;
using TorleTix.NordeRo.Application.Plugins.Commands.CheckNewPlugins;
using TorleTix.NordeRo.Application.Plugins.Commands.CheckUpdates;
using TorleTix.NordeRo.Application.Plugins.Commands.Install;
using TorleTix.NordeRo.Application.Plugins.Commands.Reinstall;
using TorleTix.NordeRo.Application.Plugins.Commands.Remove;
using TorleTix.NordeRo.Application.Plugins.Commands.Update;
using TorleTix.NordeRo.Application.Plugins.Download;
using TorleTix.NordeRo.Application.Plugins.Dtos;
using TorleTix.NordeRo.Application.Plugins.Exceptions;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using TorleTix.NordeRo.Application.Plugins.Queries.GetPlugins;
using TorleTix.NordeRo.Application.Plugins.Repair;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using TorleTix.NordeRo.Infrastructure.Plugins.Installation;
using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.Sessions;
using static TorleTix.NordeRo.Tests.CatalogueTests;

namespace TorleTix.NordeRo.Tests;

/// <summary>Plugin install, update, reinstall, removal, repair and the automatic passes, on temporary folders.</summary>
public class PluginOperationsTests
{
    /// <summary>
    /// Each key pairs an application group with a plugin. The same plugin in another group would be
    /// a separate installation with its own record.
    /// </summary>
    private static readonly PluginInstallationKey SheetNumbering = new(Revit2024, Plugin(1));
    private static readonly PluginInstallationKey ViewTemplates = new(Revit2025, Plugin(6));

    /// <summary>The stub applications' plugin folders, expanded the way the installer does.</summary>
    private static string Folder(string pluginPath) => Path.GetFullPath(Environment.ExpandEnvironmentVariables(pluginPath));
    private static string Revit2024Addins => Folder(@"%APPDATA%\Autodesk\Revit\Addins\2024");
    private static string Navisworks2024Plugins => Folder(@"%APPDATA%\Autodesk\Navisworks Manage 2024\Plugins");
    private static string Revit2025Addins => Folder(@"%APPDATA%\Autodesk\Revit\Addins\2025");

    /// <summary>A package's files in one folder: v1 also has lib/legacy.txt.</summary>
    private static string[] PackageFiles(string folder, string name, bool withLegacy = false) =>
        [.. new string[]?[] { [name + ".addin"], [name, "main.txt"], [name, "lib", "core.txt"], withLegacy ? [name, "lib", "legacy.txt"] : null }
            .OfType<string[]>().Select(parts => Path.Combine([folder, .. parts]))];

    [Fact]
    public async Task Install_places_the_files_in_every_application_of_the_group_records_and_tracks_them()
    {
        await using var host = await CreateHostAsync();
        // The DTO is fetched before installing so the test can check later that the same object is
        // updated in place.
        var plugin = (await host.Mediator.Send(new GetPluginsRequest { ApplicationGroupIds = [Revit2024] })).Single(p => p.Id == Plugin(1));

        await Install(host, SheetNumbering, Version(1, 2));

        // One install writes into both the Revit 2024 and the Navisworks 2024 folders, giving
        // three files in each, six in all.
        string[] files = [.. PackageFiles(Revit2024Addins, "SheetNumbering"), .. PackageFiles(Navisworks2024Plugins, "SheetNumbering")];
        Assert.All(files, file => Assert.True(File.Exists(file), file));
        var record = await Record(host, SheetNumbering);
        Assert.Equal(Version(1, 2), record!.VersionId);
        // The record tracks exactly the written files; order is ignored by sorting both sides.
        Assert.Equal(files.Order(), record.InstalledFiles.Order());
        // There are four folders: the plugin folder and its lib subfolder, once under each of the
        // two application folders.
        Assert.Equal(4, record.InstalledFolders.Count);
        Assert.Contains(Path.Combine(Navisworks2024Plugins, "SheetNumbering", "lib"), record.InstalledFolders);
        var installed = Assert.Single(host.Get<Notifications>().All.OfType<PluginInstalledNotification>());
        Assert.Equal(InstallationStatus.Completed, installed.InstallationStatus);
        Assert.Equal(Version(1, 2), plugin.InstalledVersion?.Id);

        // Deleting a tracked file by hand must be noticed asynchronously, so the check polls
        // instead of asserting at once.
        File.Delete(files[0]);
        await Until(() => host.Get<IPluginInstallationIntegrityState>().IsBroken(SheetNumbering));
    }

    [Fact]
    public async Task Update_swaps_the_files_and_refuses_the_same_version_or_a_plugin_not_installed()
    {
        await using var host = await CreateHostAsync();
        await Install(host, SheetNumbering, Version(1, 1));
        // Index 3 is lib/legacy.txt, which only the 1.1 package contains, so its presence confirms
        // the older version is on disk.
        Assert.True(File.Exists(PackageFiles(Revit2024Addins, "SheetNumbering", withLegacy: true)[3]));

        await host.Mediator.Send(new UpdatePluginRequest { ApplicationGroupId = Revit2024, PluginId = Plugin(1), VersionId = Version(1, 2) });

        foreach (var folder in new[] { Revit2024Addins, Navisworks2024Plugins })
        {
            // After the update, the old-only file is gone from both application folders, and
            // main.txt carries the new package's content.
            Assert.False(File.Exists(PackageFiles(folder, "SheetNumbering", withLegacy: true)[3]));
            Assert.Equal("main 1.1.0", (await File.ReadAllTextAsync(PackageFiles(folder, "SheetNumbering")[1])).Trim());
        }

        var record = await Record(host, SheetNumbering);
        Assert.Equal(Version(1, 2), record!.VersionId);
        // Three files in each of two folders make six; the legacy file is no longer tracked.
        Assert.Equal(6, record.InstalledFiles.Count);
        // Updating to the version already installed is refused, and so is updating a plugin this
        // host never installed.
        await Assert.ThrowsAsync<PluginVersionAlreadyInstalledException>(() => host.Mediator.Send(
            new UpdatePluginRequest { ApplicationGroupId = Revit2024, PluginId = Plugin(1), VersionId = Version(1, 2) }));
        await Assert.ThrowsAsync<PluginNotInstalledException>(() => host.Mediator.Send(
            new UpdatePluginRequest { ApplicationGroupId = Revit2025, PluginId = Plugin(6), VersionId = Version(6, 2) }));
    }

    [Fact]
    public async Task Installing_another_version_over_an_installed_one_removes_the_old_files()
    {
        await using var host = await CreateHostAsync();
        await Install(host, SheetNumbering, Version(1, 1));

        await Install(host, SheetNumbering, Version(1, 2));

        string[] files = [.. PackageFiles(Revit2024Addins, "SheetNumbering"), .. PackageFiles(Navisworks2024Plugins, "SheetNumbering")];
        // A plain install over an existing version clears files that only the previous version
        // had, as an update does.
        Assert.False(File.Exists(PackageFiles(Revit2024Addins, "SheetNumbering", withLegacy: true)[3]));
        Assert.Equal(files.Order(), (await Record(host, SheetNumbering))!.InstalledFiles.Order());
        // The files removed on the way are not reported as missing, so the installation is not
        // marked broken.
        Assert.False(host.Get<IPluginInstallationIntegrityState>().IsBroken(SheetNumbering));
    }

    [Fact]
    public async Task Reinstall_downloads_the_installed_version_again_and_restores_its_files()
    {
        await using var host = await CreateHostAsync();
        await Install(host, ViewTemplates, Version(6, 1));
        var files = PackageFiles(Revit2025Addins, "ViewTemplates", withLegacy: true);
        // Corrupting one file and deleting another shows that reinstall puts back the recorded
        // version's full content, not just missing files.
        await File.WriteAllTextAsync(files[1], "edited");
        File.Delete(files[3]);

        await host.Mediator.Send(new ReinstallPluginRequest { ApplicationGroupId = Revit2025, PluginId = Plugin(6) });

        Assert.Equal("main 1.0.0", (await File.ReadAllTextAsync(files[1])).Trim());
        Assert.True(File.Exists(files[3]));
        Assert.Equal(Version(6, 1), (await Record(host, ViewTemplates))!.VersionId);
        Assert.Single(host.Get<Notifications>().All.OfType<PluginReinstalledNotification>());
    }

    [Fact]
    public async Task Remove_deletes_files_and_empty_folders_and_automatic_installation_leaves_it_removed()
    {
        await using var host = await CreateHostAsync();
        var plugin = (await host.Mediator.Send(new GetPluginsRequest { ApplicationGroupIds = [Revit2024] })).Single(p => p.Id == Plugin(1));
        await Install(host, SheetNumbering, Version(1, 2));

        await host.Mediator.Send(new RemovePluginRequest { ApplicationGroupId = Revit2024, PluginId = Plugin(1) });

        // The plugin's own folder goes once empty, but the application's add-in folder it sat in
        // is left in place.
        Assert.False(Directory.Exists(Path.Combine(Revit2024Addins, "SheetNumbering")));
        Assert.False(File.Exists(PackageFiles(Revit2024Addins, "SheetNumbering")[0]));
        Assert.True(Directory.Exists(Revit2024Addins));
        Assert.Null(await Record(host, SheetNumbering));
        // The earlier DTO is cleared in place as well.
        Assert.Null(plugin.InstalledVersion);
        // Were it still tracked, its missing files would mark it broken.
        Assert.Empty(host.Get<IPluginInstallationIntegrityState>().GetBrokenInstallationsSnapshot());

        // Even with automatic installation of new plugins turned on, a plugin the user removed is
        // not brought back.
        await host.Get<IUpdateSettingsService>().SetAutomaticNewPluginInstallationEnabledAsync(true);
        await host.Mediator.Send(new CheckNewPluginsRequest(Plugin(1)));
        Assert.Null(await Record(host, SheetNumbering));
    }

    [Fact]
    public async Task A_file_deleted_by_hand_is_reported_broken_and_repaired()
    {
        await using var host = await CreateHostAsync();
        var plugin = (await host.Mediator.Send(new GetPluginsRequest { ApplicationGroupIds = [Revit2025] })).Single(p => p.Id == Plugin(6));
        await Install(host, ViewTemplates, Version(6, 2));
        // Starting the host runs the background services that watch files and repair broken
        // installations.
        await host.Host.StartAsync();
        var notifications = host.Get<Notifications>();

        File.Delete(PackageFiles(Revit2025Addins, "ViewTemplates")[2]);

        await Until(() => notifications.All.OfType<PluginInstallationRecoveredNotification>().Any());
        Assert.True(File.Exists(PackageFiles(Revit2025Addins, "ViewTemplates")[2]));
        Assert.False(plugin.IsInstallationBroken);
        // The first notification after the install is Broken, so the break is reported before the
        // repair.
        Assert.IsType<PluginInstallationBrokenNotification>(notifications.All.First(n => n is not PluginInstalledNotification));
        // The repair goes through exactly one reinstall.
        Assert.Single(notifications.All.OfType<PluginReinstalledNotification>());
    }

    [Fact]
    public async Task A_plugin_folder_swapped_during_an_update_does_not_stop_the_monitor()
    {
        await using var host = await CreateHostAsync();
        var monitor = host.Get<IPluginFilesMonitor>();
        // The parent folder is the one that vanishes and reappears while the background task runs.
        var parent = Path.Combine(Revit2025Addins, "Vendor");
        var folder = Path.Combine(parent, "ViewTemplates");
        Directory.CreateDirectory(folder);

        // An update swaps whole folders: the watched parent comes and goes while the list is replaced.
        using var stop = new CancellationTokenSource();
        // Deletes and recreates the parent folder in a tight loop until cancelled. Delete failures
        // during the race are ignored so the loop keeps going.
        var swapping = Task.Run(() =>
        {
            while (!stop.IsCancellationRequested)
            {
                try { Directory.Delete(parent, true); } catch (IOException) { }
                Directory.CreateDirectory(folder);
            }
        });
        // The monitor's list for the key is replaced repeatedly inside an update scope while its
        // folders keep disappearing. The test fails if any of this throws.
        using (monitor.BeginUpdate(ViewTemplates))
        {
            for (var replaced = 0; replaced < 200; replaced++)
            {
                monitor.Replace(ViewTemplates, [Path.Combine(folder, "main.txt")], [folder]);
            }

            await stop.CancelAsync();
            await swapping;
        }

        // main.txt is never created, so once the update scope closes the installation must be
        // reported broken.
        Assert.True(host.Get<IPluginInstallationIntegrityState>().IsBroken(ViewTemplates));
    }

    [Fact]
    public async Task A_locked_file_defers_the_install_until_free_or_rolls_it_back()
    {
        await using var host = await CreateHostAsync();
        await Install(host, ViewTemplates, Version(6, 1));
        await host.Host.StartAsync();
        var files = PackageFiles(Revit2025Addins, "ViewTemplates", withLegacy: true);
        // Opening with FileShare.None holds an exclusive lock on main.txt until the stream is
        // disposed.
        var main = new FileStream(files[1], FileMode.Open, FileAccess.ReadWrite, FileShare.None);

        // Under RollbackAndThrow, the locked file is reported and every existing file is left as
        // it was.
        var locked = await Assert.ThrowsAsync<PluginFilesLockedException>(() => host.Mediator.Send(new ReinstallPluginRequest
        {
            ApplicationGroupId = Revit2025, PluginId = Plugin(6), ConflictPolicy = InstallationConflictPolicy.RollbackAndThrow
        }));
        Assert.Equal([files[1]], locked.LockedFiles);
        Assert.All(files, file => Assert.True(File.Exists(file)));

        // With no conflict policy given, the update is deferred instead. The record already shows
        // the new version while the old files, legacy included, stay on disk.
        await host.Mediator.Send(new UpdatePluginRequest { ApplicationGroupId = Revit2025, PluginId = Plugin(6), VersionId = Version(6, 2) });
        Assert.Equal(InstallationStatus.Deferred, host.Get<Notifications>().All.OfType<PluginUpdatedNotification>().Single().InstallationStatus);
        Assert.True(File.Exists(files[3]));
        Assert.Equal(Version(6, 2), (await Record(host, ViewTemplates))!.VersionId);

        // Releasing the lock lets the deferred install run on the next reconciliation pass, which
        // empties the pending queue.
        await main.DisposeAsync();
        await Until(async () => (await host.Get<PendingPluginInstallationStore>().GetAllAsync(default)).Count == 0);
        Assert.False(File.Exists(files[3]));
        Assert.Equal("main 2.0.0", (await File.ReadAllTextAsync(files[1])).Trim());
        Assert.False(host.Get<IPluginInstallationIntegrityState>().IsBroken(ViewTemplates));
    }

    [Fact]
    public async Task The_periodic_check_installs_required_plugins_and_new_free_ones_only_when_allowed()
    {
        await using var host = await CreateHostAsync();
        await Install(host, ViewTemplates, Version(6, 1));

        // The poller's first tick runs the plugin update pass: the required plugin comes in.
        await host.Host.StartAsync();
        // Plugin 2 in the Revit 2024 group is installed by the poller without any request from the
        // test.
        await Until(async () => await Record(host, new(Revit2024, Plugin(2))) is not null);
        // Plugin 1 is not installed yet, because automatic installation of new plugins has not
        // been turned on at this point.
        Assert.Null(await Record(host, SheetNumbering));

        await host.Get<IUpdateSettingsService>().SetAutomaticNewPluginInstallationEnabledAsync(true);
        await host.Mediator.Send(new CheckUpdatesRequest());

        Assert.Equal(Version(2, 2), (await Record(host, new(Revit2024, Plugin(2))))!.VersionId);
        Assert.Equal(Version(1, 2), (await Record(host, SheetNumbering))!.VersionId);
        // Optional update refused by the licence stand-in; the new plugin with a locked version and
        // the paid one stay out.
        Assert.Equal(Version(6, 1), (await Record(host, ViewTemplates))!.VersionId);
        Assert.Null(await Record(host, new(Revit2025, Plugin(4))));
        Assert.Null(await Record(host, new(Revit2025, Plugin(5))));
    }

    [Fact]
    public async Task A_failed_download_says_why_and_installs_nothing()
    {
        await using (var host = await CreateHostAsync())
        {
            // The paid plugin's download is refused with 403, reported as AccessDenied.
            var paid = await Assert.ThrowsAsync<DownloadFailedException>(() => Install(host, new(Revit2024, Plugin(3)), Version(3, 2)));
            Assert.Equal((DownloadFailureReason.AccessDenied, HttpStatusCode.Forbidden), (paid.Reason, paid.HttpStatusCode));
            Assert.Null(await Record(host, new(Revit2024, Plugin(3))));
            // The application folder is not even created, so nothing was extracted.
            Assert.False(Directory.Exists(Revit2024Addins));
            // The start was announced, so its end is too: the plugin does not stay "installing".
            Assert.Equal(new PluginInstallationFailedNotification(new(Revit2024, Plugin(3))), Assert.Single(host.Get<Notifications>().All));

            // A version id the server does not know gives NotFound with 404.
            var unknown = await Assert.ThrowsAsync<DownloadFailedException>(() =>
                host.Get<IDownloadService>().DownloadPluginAsync(Plugin(1), new PluginVersionId(Guid.NewGuid()), default));
            Assert.Equal((DownloadFailureReason.NotFound, HttpStatusCode.NotFound), (unknown.Reason, unknown.HttpStatusCode));
        }

        // A second host without sign-in points at an address the test expects to have no server. A
        // stored session with an hour left supplies a token without any refresh, so the failure
        // comes from the connection itself, reported as Network with no HTTP status.
        await using (var host = await TestHost.CreateAsync(signIn: false, apiAddress: "http://127.0.0.1:1"))
        {
            ((InMemorySessionStore)host.Get<IAuthenticationSessionStore>()).Session = new AuthenticationSession
            {
                AccessToken = "stored", ExpiresAtUtc = DateTimeOffset.UtcNow.AddHours(1), User = new AuthenticatedUser { Subject = "s" }
            };
            var down = await Assert.ThrowsAsync<DownloadFailedException>(() =>
                host.Get<IDownloadService>().DownloadPluginAsync(Plugin(1), Version(1, 2), default));
            Assert.Equal(DownloadFailureReason.Network, down.Reason);
            Assert.Null(down.HttpStatusCode);
        }
    }

    [Fact]
    public async Task A_package_entry_outside_the_plugin_folder_refuses_the_whole_package()
    {
        await using var host = await CreateHostAsync();
        // The package is written under the host's root folder, so the escaping entry would land
        // inside it and the search at the end covers it.
        var package = Path.Combine(host.Root, "evil.zip");
        using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
        {
            zip.CreateEntry("Good/main.txt");
            // This entry resolves outside the plugin folder. Refusing it must also stop the valid
            // entry beside it from being extracted.
            zip.CreateEntry("../../evil.txt");
        }

        await Assert.ThrowsAsync<InvalidDataException>(() => host.Get<IInstallService>().InstallAsync(
            package, Revit2025, Plugin(6), Version(6, 1), [], [], InstallationConflictPolicy.RollbackAndThrow, default));

        Assert.False(File.Exists(Path.Combine(Revit2025Addins, "Good", "main.txt")));
        Assert.Empty(Directory.EnumerateFiles(host.Root, "evil.txt", SearchOption.AllDirectories));
        // Nothing is queued for later, so the refusal is final rather than deferred.
        Assert.Empty(await host.Get<PendingPluginInstallationStore>().GetAllAsync(default));
    }

    [Fact]
    public async Task Operations_on_one_plugin_wait_for_each_other_but_not_for_other_plugins()
    {
        await using var host = await CreateHostAsync();
        var coordinator = host.Get<IPluginOperationCoordinator>();
        // Leases are per key: a second acquire on the same key waits, while another key is granted
        // at once.
        var held = await coordinator.AcquireAsync(SheetNumbering, default);

        var waiting = coordinator.AcquireAsync(SheetNumbering, default).AsTask();
        await (await coordinator.AcquireAsync(ViewTemplates, default)).DisposeAsync();
        // A wait on a busy key honours cancellation, here after 50 ms, and leaves the earlier
        // waiter queued.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            coordinator.AcquireAsync(SheetNumbering, new CancellationTokenSource(50).Token).AsTask());
        Assert.False(waiting.IsCompleted);

        await held.DisposeAsync();
        // Disposing a lease twice is tolerated. The final acquire shows the key was released once
        // and ends free.
        await held.DisposeAsync();
        await (await waiting).DisposeAsync();
        await (await coordinator.AcquireAsync(SheetNumbering, default)).DisposeAsync();
    }

    [Fact]
    public async Task A_locked_file_left_by_a_removal_is_deleted_once_free()
    {
        await using var host = await CreateHostAsync();
        await Install(host, ViewTemplates, Version(6, 2));
        var files = PackageFiles(Revit2025Addins, "ViewTemplates");
        // Holding main.txt stops the removal from deleting it.
        var main = new FileStream(files[1], FileMode.Open, FileAccess.ReadWrite, FileShare.None);

        await host.Mediator.Send(new RemovePluginRequest { ApplicationGroupId = Revit2025, PluginId = Plugin(6) });
        Assert.Null(await Record(host, ViewTemplates));
        // Everything except the locked file is deleted, including the now empty lib folder, and
        // the record is dropped at once.
        Assert.Equal([files[1]], files.Where(File.Exists));
        Assert.False(Directory.Exists(Path.GetDirectoryName(files[2])));

        await host.Host.StartAsync();
        await main.DisposeAsync();
        // Once the host runs and the lock is gone, the leftover file is deleted and the empty
        // plugin folder with it.
        await Until(() => !Directory.Exists(Path.Combine(Revit2025Addins, "ViewTemplates")));
    }

    [Fact]
    public async Task Repair_waits_while_it_is_turned_off_and_runs_when_asked_with_it_on()
    {
        await using var host = await CreateHostAsync();
        await Install(host, ViewTemplates, Version(6, 2));
        await host.Host.StartAsync();
        var settings = host.Get<IUpdateSettingsService>();
        // With repair off, the break is still detected but the check request does nothing.
        await settings.SetAutomaticPluginRepairEnabledAsync(false);
        var core = PackageFiles(Revit2025Addins, "ViewTemplates")[2];

        File.Delete(core);
        await Until(() => host.Get<IPluginInstallationIntegrityState>().IsBroken(ViewTemplates));
        await host.Mediator.Send(new CheckBrokenPluginInstallationsRequest());
        // The fixed wait gives any repair that wrongly started time to finish before the file's
        // absence is asserted.
        await Task.Delay(500);
        Assert.False(File.Exists(core));

        await settings.SetAutomaticPluginRepairEnabledAsync(true);
        await host.Mediator.Send(new CheckBrokenPluginInstallationsRequest());
        await Until(() => File.Exists(core) && !host.Get<IPluginInstallationIntegrityState>().IsBroken(ViewTemplates));
    }

    private static Task<TestHost> CreateHostAsync() => TestHost.CreateAsync(configure: services =>
    {
        // The deferred queue is retried at the monitor's interval; shortened so tests need not wait.
        services.Configure<PluginFilesMonitorOptions>(options => options.ReconciliationInterval = TimeSpan.FromMilliseconds(200));
        services.AddSingleton<Notifications>();
        // Registers the one recorder under each handler interface it implements, so every
        // published plugin notification lands in the same queue.
        foreach (var handler in typeof(Notifications).GetInterfaces())
        {
            services.AddSingleton(handler, provider => provider.GetRequiredService<Notifications>());
        }
    });

    private static Task Install(TestHost host, PluginInstallationKey key, PluginVersionId version) =>
        host.Mediator.Send(new InstallPluginRequest { ApplicationGroupId = key.ApplicationGroupId, PluginId = key.PluginId, VersionId = version });

    /// <summary>
    /// Reads the repository for the key's group only and returns null when the plugin has no record
    /// there.
    /// </summary>
    private static async Task<LocalPluginDataDto?> Record(TestHost host, PluginInstallationKey key) =>
        (await host.Get<ILocalPluginRepository>().GetAsync([key.ApplicationGroupId])).SingleOrDefault(p => p.Id == key.PluginId);

    private static Task Until(Func<bool> condition) => Until(() => Task.FromResult(condition()));

    private static async Task Until(Func<Task<bool>> condition)
    {
        // Checks the condition first, then fails only if it is still false after twenty seconds,
        // polling every 50 ms.
        for (var deadline = DateTime.UtcNow.AddSeconds(20); !await condition(); await Task.Delay(50))
        {
            Assert.True(DateTime.UtcNow < deadline, "The condition did not come true in time.");
        }
    }

    /// <summary>Records the plugin notifications in the order they are published.</summary>
    private sealed class Notifications :
        INotificationHandler<PluginInstalledNotification>, INotificationHandler<PluginUpdatedNotification>,
        INotificationHandler<PluginReinstalledNotification>, INotificationHandler<PluginInstallationBrokenNotification>,
        INotificationHandler<PluginInstallationRecoveredNotification>, INotificationHandler<PluginInstallationFailedNotification>
    {
        /// <summary>
        /// A concurrent queue keeps publication order and lets background passes add entries while
        /// a test reads them.
        /// </summary>
        public ConcurrentQueue<INotification> All { get; } = new();
        public Task Handle(PluginInstalledNotification notification, CancellationToken _) => Add(notification);
        public Task Handle(PluginUpdatedNotification notification, CancellationToken _) => Add(notification);
        public Task Handle(PluginReinstalledNotification notification, CancellationToken _) => Add(notification);
        public Task Handle(PluginInstallationBrokenNotification notification, CancellationToken _) => Add(notification);
        public Task Handle(PluginInstallationRecoveredNotification notification, CancellationToken _) => Add(notification);
        public Task Handle(PluginInstallationFailedNotification notification, CancellationToken _) => Add(notification);

        private Task Add(INotification notification)
        {
            All.Enqueue(notification);
            return Task.CompletedTask;
        }
    }
}
