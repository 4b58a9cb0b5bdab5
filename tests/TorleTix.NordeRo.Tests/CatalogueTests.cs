/*
 * Runs the catalogue's MediatR queries (groups, remote applications, plugins, versions, product
 * groups and licences) through a host built by TestHost, and checks them against the data its
 * server returns. Local state is put in through ILocalPluginRepository before a query runs, so the
 * tests see server data merged with recorded installations. Licence and unreachable-server tests
 * vary sign-in and the API address when the host is created. The last two tests use the repository
 * on its own: upsert in place, backup of a corrupt file, and writes to one group started together.
 */
using TorleTix.NordeRo.Application.Licenses.Queries.GetLicense;
using TorleTix.NordeRo.Application.Licenses.Queries.GetLicenseExpireTime;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Application.ModifiableApplications.Exceptions;
using TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplicationGroups;
using TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplications;
using TorleTix.NordeRo.Application.Plugins;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using TorleTix.NordeRo.Application.Plugins.Queries.GetPlugin;
using TorleTix.NordeRo.Application.Plugins.Queries.GetPluginVersion;
using TorleTix.NordeRo.Application.Plugins.Queries.GetPluginVersions;
using TorleTix.NordeRo.Application.Plugins.Queries.GetPlugins;
using TorleTix.NordeRo.Application.ProductGroups.Queries.GetRemoteProductGroups;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.Sessions;

namespace TorleTix.NordeRo.Tests;

/// <summary>The catalogue queries through the program's composition against the stand-in server.</summary>
public class CatalogueTests
{
    /// <summary>
    /// Fixed group ids that the server's data uses; the tests find groups and plugins by these ids
    /// rather than by name.
    /// </summary>
    public static readonly ModifiableApplicationGroupId Revit2024 = new(Guid.Parse("a0000000-0000-0000-0000-000000002024"));
    public static readonly ModifiableApplicationGroupId Revit2025 = new(Guid.Parse("a0000000-0000-0000-0000-000000002025"));

    /// <summary>
    /// Appends n to a fixed prefix, so Plugin(1) gives c0000000-0000-0000-0000-000000000001. n must
    /// be a single digit 0 to 9, because a two-digit n makes the last group 13 digits long and
    /// Guid.Parse throws a FormatException.
    /// </summary>
    public static PluginId Plugin(int n) => new(Guid.Parse($"c0000000-0000-0000-0000-00000000000{n}"));
    /// <summary>
    /// Version(1, 2) gives d0000001-0000-0000-0000-000000000002. Both arguments must be single
    /// digits for the same reason as in Plugin.
    /// </summary>
    public static PluginVersionId Version(int plugin, int version) => new(Guid.Parse($"d000000{plugin}-0000-0000-0000-00000000000{version}"));

    [Fact]
    public async Task Groups_come_back_and_start_monitoring_of_recorded_plugins()
    {
        await using var host = await TestHost.CreateAsync();
        // Its folder is never created, so the recorded file cannot exist when the monitor checks
        // it.
        var missingFile = Path.Combine(host.Root, "gone", "plugin.addin");
        // Records plugin 1 at version 1.1 as installed in Revit 2024 before any query runs.
        await host.Get<ILocalPluginRepository>().AddAsync(Revit2024, Plugin(1), Version(1, 1), [missingFile], []);

        // No separate call starts monitoring; the assertion below relies on this groups query
        // having done it.
        var groups = await host.Mediator.Send(new GetRemoteModifiableApplicationGroupsRequest());

        Assert.Equal(["Revit 2024", "Revit 2025"], groups.Select(g => g.Name).Order());
        // The server lists two application ids under Revit 2024.
        Assert.Equal(2, groups.Single(g => g.Id == Revit2024).ModifiableApplicationIds.Count);
        // Tracked right away: its file is missing, so the monitor reports it broken.
        Assert.True(host.Get<IPluginInstallationIntegrityState>().IsBroken(new PluginInstallationKey(Revit2024, Plugin(1))));
    }

    [Fact]
    public async Task Remote_applications_are_matched_to_installed_ones_by_name()
    {
        await using var host = await TestHost.CreateAsync();

        // The result holds only the applications the installed-app reader also finds; the name
        // match decides which survive.
        var applications = await host.Mediator.Send(new GetRemoteModifiableApplicationsRequest());

        // Navisworks is not installed on the test machine, so it is dropped.
        Assert.Equal(["Revit 2024", "Revit 2025"], applications.Select(a => a.Name).Order());
        var revit2024 = applications.Single(a => a.Name == "Revit 2024");
        Assert.Equal("Autodesk Revit 2024", revit2024.Info.Name);
        // The plugin path is kept with its environment variable unexpanded.
        Assert.Equal(@"%APPDATA%\Autodesk\Revit\Addins\2024", revit2024.PluginPath);
    }

    [Fact]
    public async Task Plugins_of_a_group_carry_the_local_state_and_stay_the_same_objects()
    {
        await using var host = await TestHost.CreateAsync();
        // Recorded with no files, so nothing can be missing and the plugin is not broken.
        await host.Get<ILocalPluginRepository>().AddAsync(Revit2024, Plugin(1), Version(1, 1), [], []);

        var plugins = await host.Mediator.Send(new GetPluginsRequest { ApplicationGroupIds = [Revit2024] });

        // Sorting by Guid value gives numeric order here, because the ids differ only in their
        // last digit.
        Assert.Equal([Plugin(1), Plugin(2), Plugin(3)], plugins.Select(p => p.Id).OrderBy(id => id.Value));
        var sheetNumbering = plugins.Single(p => p.Id == Plugin(1));
        // The installed version comes from the local record above, while the last available one
        // comes from the server.
        Assert.Equal(Version(1, 1), sheetNumbering.InstalledVersion?.Id);
        Assert.Equal(Version(1, 2), sheetNumbering.LastAvailableVersion?.Id);
        Assert.False(sheetNumbering.IsInstallationBroken);
        Assert.Null(plugins.Single(p => p.Id == Plugin(2)).InstalledVersion);

        // A second identical query must hand back the very same plugin object, not an equal copy;
        // Assert.Same checks the reference.
        var again = await host.Mediator.Send(new GetPluginsRequest { ApplicationGroupIds = [Revit2024] });
        Assert.Same(sheetNumbering, again.Single(p => p.Id == Plugin(1)));
    }

    [Fact]
    public async Task Single_plugin_versions_and_product_groups_come_from_the_server()
    {
        await using var host = await TestHost.CreateAsync();

        var plugin = await host.Mediator.Send(new GetPluginRequest(Plugin(4)));
        var versions = await host.Mediator.Send(new GetPluginVersionsRequest { Id = Plugin(4) });
        // Asks for version 4.2 of plugin 4, the second of the two versions listed below.
        var version = await host.Mediator.Send(new GetPluginVersionRequest(Plugin(4), Version(4, 2)));
        var productGroups = await host.Mediator.Send(new GetRemoteProductGroupsRequest());

        Assert.Equal("Room Finishes", plugin.Name);
        Assert.Equal(Revit2025, plugin.ApplicationGroupId);
        Assert.Equal([Version(4, 1), Version(4, 2)], versions.Select(v => v.Id));
        Assert.True(version.IsLocked);
        Assert.Equal("1.1.0", version.Name);
        var coordination = productGroups.Single(g => g.Name == "Coordination Pack");
        Assert.Equal([Plugin(3)], coordination.PluginIds);
        // A missing licence counts as unpaid through the "?? false".
        Assert.False(coordination.License?.IsPaid ?? false);
    }

    [Fact]
    public async Task Licence_queries_refuse_a_signed_in_user_and_are_null_when_signed_out()
    {
        var productGroup = Guid.Parse("e0000000-0000-0000-0000-000000000001");
        await using (var host = await TestHost.CreateAsync())
        {
            // The default host is signed in: a licence result comes back but grants no access. The
            // "!" is needed because the request can also give null.
            Assert.False((await host.Mediator.Send(new GetLicenseRequest(productGroup)))!.HasAccess);
            Assert.Null(await host.Mediator.Send(new GetLicenseExpireTimeRequest(productGroup)));
        }

        // Without sign-in, both licence queries give null instead of a result.
        await using (var host = await TestHost.CreateAsync(signIn: false))
        {
            Assert.Null(await host.Mediator.Send(new GetLicenseRequest(productGroup)));
            Assert.Null(await host.Mediator.Send(new GetLicenseExpireTimeRequest(productGroup)));
        }
    }

    [Fact]
    public async Task An_unreachable_server_makes_the_group_and_application_queries_unavailable()
    {
        // Port 1 on loopback, where no server listens, so every API call fails to connect.
        await using var host = await TestHost.CreateAsync(signIn: false, apiAddress: "http://127.0.0.1:1");
        // A session stored earlier: its token is still valid, so only the API call itself fails.
        ((InMemorySessionStore)host.Get<IAuthenticationSessionStore>()).Session = new AuthenticationSession
        {
            AccessToken = "stored", ExpiresAtUtc = DateTimeOffset.UtcNow.AddHours(1), User = new AuthenticatedUser { Subject = "s" }
        };

        // Assert.ThrowsAsync matches the exact type, so the connection failure must reach the
        // caller as RemoteRepositoryUnavailable itself.
        await Assert.ThrowsAsync<RemoteRepositoryUnavailable>(() => host.Mediator.Send(new GetRemoteModifiableApplicationGroupsRequest()));
        await Assert.ThrowsAsync<RemoteRepositoryUnavailable>(() => host.Mediator.Send(new GetRemoteModifiableApplicationsRequest()));
    }

    [Fact]
    public async Task Local_records_upsert_in_place_and_a_corrupt_file_is_set_aside()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);
        var repository = host.Get<ILocalPluginRepository>();
        await repository.AddAsync(Revit2024, Plugin(1), Version(1, 1), ["a"], []);
        await repository.AddAsync(Revit2024, Plugin(2), Version(2, 1), ["b"], []);

        // A second add for plugin 1 replaces its record in place: it stays first, with the new
        // version and files.
        await repository.AddAsync(Revit2024, Plugin(1), Version(1, 2), ["c"], []);

        var records = await repository.GetAsync([Revit2024]);
        Assert.Equal([Plugin(1), Plugin(2)], records.Select(r => r.Id));
        Assert.Equal(Version(1, 2), records[0].VersionId);
        Assert.Equal(["c"], records[0].InstalledFiles);

        // A group's records live in a folder named after the group's Guid under the data
        // directory.
        var folder = Path.Combine(host.Get<Application.Desktop.IAppPaths>().DataDirectory, Revit2024.Value.ToString());
        await File.WriteAllTextAsync(Path.Combine(folder, "__.dat"), "{ not json");
        // Reading the corrupt file gives an empty list instead of throwing.
        Assert.Empty(await repository.GetAsync([Revit2024]));
        // The bad content is kept unchanged under the next backup name, "__backup (1).dat".
        Assert.Equal("{ not json", await File.ReadAllTextAsync(Path.Combine(folder, "__backup (1).dat")));
    }

    [Fact]
    public async Task Local_records_of_one_group_survive_operations_started_together()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);
        var repository = host.Get<ILocalPluginRepository>();
        PluginId[] plugins = [.. Enumerable.Range(0, 10).Select(_ => new PluginId(Guid.NewGuid()))];

        // Ten adds to the same group start at once; every one must survive in the group's file.
        await Task.WhenAll(plugins.Select(plugin => repository.AddAsync(Revit2024, plugin, Version(1, 1), ["a"], [])));
        // Even positions are updated to version 1.2 and odd ones removed, all running together.
        await Task.WhenAll(plugins.Select((plugin, i) => i % 2 == 0
            ? repository.UpdateAsync(Revit2024, plugin, Version(1, 2), ["b"], [])
            : repository.RemoveAsync(Revit2024, plugin)));

        var records = await repository.GetAsync([Revit2024]);
        // Sorted on both sides, since the order of adds started together is not fixed.
        Assert.Equal(plugins.Where((_, i) => i % 2 == 0).Select(p => p.Value).Order(), records.Select(r => r.Id.Value).Order());
        Assert.All(records, r => Assert.Equal(Version(1, 2), r.VersionId));
    }
}
