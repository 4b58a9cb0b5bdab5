/*
 * Checks how PluginViewModel turns a Plugin, its versions and its product groups into Status,
 * HasAccess, IsLicenseActive and the CanExecute answers of its four commands. A factory builds
 * each view model from a few flags, and two helpers make versions and groups. Only the two
 * timestamps are shared between tests. One test calls the private Install, Update and Remove
 * methods by reflection against a mediator with no handlers, and checks that a failure clears
 * IsBusy. Another checks that the plugin path editor follows the application it is given and
 * announces PluginPath.
 */
using System.ComponentModel;
using System.Reflection;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using TorleTix.NordeRo.Application.ProductGroups.Dtos;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;
using TorleTix.NordeRo.ViewModels;
using TorleTix.NordeRo.ViewModels.Enums;
using TorleTix.UI.Commands;

namespace TorleTix.NordeRo.Tests;

/// <summary>
/// PluginViewModel's status, licence and command rules through the real class. Commands are only
/// asked CanExecute: running one sets AsyncRelayCommand.IsRunning, which calls WPF's
/// CommandManager, and WPF does not load here.
/// </summary>
public class PluginViewModelTests
{
    /// <summary>
    /// Only their order matters: an installed version dated Older sits behind a latest version
    /// dated Newer, so it reads as Update.
    /// </summary>
    private static readonly DateTimeOffset Older = DateTimeOffset.Now.AddDays(-30);
    private static readonly DateTimeOffset Newer = DateTimeOffset.Now.AddDays(-1);

    /// <summary>
    /// Each call takes a fresh Guid, so two versions never share an id even with equal dates;
    /// locked marks a version that Status reports as Disabled and InstallCommand refuses.
    /// </summary>
    private static PluginVersion Version(DateTimeOffset uploaded, bool locked = false) =>
        new() { Id = new(Guid.NewGuid()), Name = "1.0", UploadTime = uploaded, IsLocked = locked };

    /// <summary>
    /// Only the paid flag and the expiry vary; in the tests below, paid with a null expiry counts
    /// as an active licence, and paid with a past expiry as Expired.
    /// </summary>
    private static RemoteProductGroupDto Group(bool paid, DateTimeOffset? expires = null) => new()
    {
        Id = new(Guid.NewGuid()), Name = "Pro", Price = 1500, CurrencyCode = "RUB", PurchaseUrl = "",
        Description = "", PluginIds = [], License = new() { IsPaid = paid, ExpireTime = expires }
    };

    /// <summary>
    /// A plugin whose latest version is <see cref="Newer"/>; installed is that one, an older one
    /// (<paramref name="outdated"/>) or none.
    /// </summary>
    private static PluginViewModel Plugin(
        bool free = true, bool installed = false, bool outdated = false, bool locked = false, bool required = false,
        bool broken = false, bool noVersion = false, params RemoteProductGroupDto[] groups)
    {
        // noVersion leaves no latest version, which reads as Undefined and blocks Install.
        var latest = noVersion ? null : Version(Newer, locked);
        // outdated wins over installed and installs a separate, older version; installed alone
        // reuses the same latest instance, which reads as Actual.
        var installedVersion = outdated ? Version(Older) : installed ? latest : null;
        // A mediator over an empty provider has no handlers, so any request sent through it throws
        // InvalidOperationException; the failure test relies on that.
        var viewModel = new PluginViewModel(new Mediator(new ServiceCollection().BuildServiceProvider()))
        {
            // After the empty list the positional arguments are free, required, a flag this
            // factory keeps false, the latest version, the installed version and broken.
            Source = new Plugin(new(Guid.NewGuid()), new ModifiableApplicationGroupId(Guid.NewGuid()), "Plugin", "", "", [],
                free, required, false, latest, installedVersion, broken)
        };
        // Groups are applied after Source is set; with none given, a paid plugin has no licence
        // and reads as Unavailable.
        viewModel.SetProductGroups(groups);
        return viewModel;
    }

    [Fact]
    public void Status_follows_installation_and_licence()
    {
        Assert.Equal(PluginStatus.NotInstalled, Plugin().Status);
        Assert.Equal(PluginStatus.Actual, Plugin(installed: true).Status);
        Assert.Equal(PluginStatus.Update, Plugin(outdated: true).Status);
        // required plus installed gives System rather than Actual.
        Assert.Equal(PluginStatus.System, Plugin(required: true, installed: true).Status);
        Assert.Equal(PluginStatus.Undefined, Plugin(noVersion: true).Status);
        // locked applies to the latest version, so it gives Disabled even with nothing installed.
        Assert.Equal(PluginStatus.Disabled, Plugin(locked: true).Status);

        // Free: active with no group at all. Paid: only a paid group opens it, until it expires.
        Assert.True(Plugin().IsLicenseActive);
        var unpaid = Plugin(free: false, groups: Group(paid: false));
        // One unpaid group gives neither access nor an active licence, the same as no group at all
        // on the next line.
        Assert.Equal((PluginStatus.Unavailable, false, false), (unpaid.Status, unpaid.HasAccess, unpaid.IsLicenseActive));
        Assert.Equal(PluginStatus.Unavailable, Plugin(free: false).Status);
        // One paid group among several is enough; the unpaid one does not cancel it.
        var paid = Plugin(free: false, groups: [Group(paid: false), Group(paid: true, DateTimeOffset.Now.AddDays(10))]);
        Assert.Equal((PluginStatus.NotInstalled, true), (paid.Status, paid.IsLicenseActive));
        Assert.True(Plugin(free: false, groups: Group(paid: true)).IsLicenseActive);
        // Paid but expired a day ago: access stays, the licence is inactive, and because the
        // plugin is installed the status is Expired.
        var expired = Plugin(free: false, installed: true, groups: Group(paid: true, DateTimeOffset.Now.AddDays(-1)));
        Assert.Equal((PluginStatus.Expired, true, false), (expired.Status, expired.HasAccess, expired.IsLicenseActive));

        // A licence granted later (a product access refresh) lifts Unavailable.
        var later = Plugin(free: false);
        // SetProductGroups replaces the earlier empty set, and the same instance recomputes its
        // status.
        later.SetProductGroups([Group(paid: true)]);
        Assert.Equal((PluginStatus.NotInstalled, true), (later.Status, later.IsLicenseActive));
    }

    [Fact]
    public void Broken_outranks_every_other_status_until_restored()
    {
        // Every flag that would give another status is set at once, and broken still decides.
        Assert.Equal(PluginStatus.Broken, Plugin(free: false, required: true, locked: true, broken: true).Status);

        var plugin = Plugin(outdated: true);
        // A break marked at run time sets IsInstallationBroken; restoring returns to the status
        // the versions give, here Update because the installed version is older.
        plugin.MarkInstallationAsBroken();
        Assert.Equal((PluginStatus.Broken, true), (plugin.Status, plugin.IsInstallationBroken));
        plugin.RestoreInstallationIntegrity();
        Assert.Equal(PluginStatus.Update, plugin.Status);
    }

    [Fact]
    public void Install_and_update_need_an_active_licence_and_an_unlocked_version()
    {
        Assert.True(Plugin().InstallCommand.CanExecute(null));
        // Already installed at the latest version, so there is nothing to install.
        Assert.False(Plugin(installed: true).InstallCommand.CanExecute(null));
        Assert.False(Plugin(locked: true).InstallCommand.CanExecute(null));
        Assert.False(Plugin(noVersion: true).InstallCommand.CanExecute(null));
        // Paid with no group means no active licence, so install is refused.
        Assert.False(Plugin(free: false).InstallCommand.CanExecute(null));
        Assert.True(Plugin(free: false, groups: Group(paid: true)).InstallCommand.CanExecute(null));

        Assert.True(Plugin(outdated: true).UpdateCommand.CanExecute(null));
        Assert.False(Plugin(installed: true).UpdateCommand.CanExecute(null));
        Assert.False(Plugin().UpdateCommand.CanExecute(null));
        // Outdated but with an expired licence: update needs an active licence, unlike reinstall
        // and remove below.
        Assert.False(Plugin(free: false, outdated: true, groups: Group(paid: true, DateTimeOffset.Now.AddDays(-1))).UpdateCommand.CanExecute(null));
    }

    [Fact]
    public void Reinstall_and_remove_need_an_installation_but_no_licence_and_required_plugins_stay()
    {
        // The same expired, installed plugin as in the status test; reinstall and remove still
        // work because they only need an installation.
        var expired = Plugin(free: false, installed: true, groups: Group(paid: true, DateTimeOffset.Now.AddDays(-1)));
        Assert.True(expired.ReinstallCommand.CanExecute(null));
        Assert.True(expired.RemoveCommand.CanExecute(null));
        Assert.False(Plugin().ReinstallCommand.CanExecute(null));
        Assert.False(Plugin().RemoveCommand.CanExecute(null));

        var required = Plugin(required: true, installed: true);
        Assert.True(required.ReinstallCommand.CanExecute(null));
        // A required plugin can be reinstalled but not removed.
        Assert.False(required.RemoveCommand.CanExecute(null));
    }

    [Fact]
    public void A_running_operation_disables_every_command_until_it_ends()
    {
        var plugin = Plugin(outdated: true);
        // The flag alone, with no command running, makes IsBusy true and turns off all four
        // predicates.
        plugin.IsPluginOperationInProgress = true;
        Assert.True(plugin.IsBusy);
        Assert.All([plugin.InstallCommand, plugin.UpdateCommand, plugin.ReinstallCommand, plugin.RemoveCommand],
            command => Assert.False(command.CanExecute(null)));

        plugin.IsPluginOperationInProgress = false;
        // Clearing the flag reopens Update, which was open before.
        Assert.True(plugin.UpdateCommand.CanExecute(null));
    }

    [Fact]
    public async Task A_failed_operation_ends_and_frees_the_commands()
    {
        var plugin = Plugin(outdated: true);

        // The mediator knows no handler, so every request fails. The commands' bodies are called
        // directly: the command itself, like Reinstall's dialog, needs WPF.
        foreach (var operation in new[] { "Install", "Update", "Remove" })
        {
            // If the method is absent, GetMethod returns null and the test fails on that null
            // instead of on an assertion.
            var body = typeof(PluginViewModel).GetMethod(operation, BindingFlags.NonPublic | BindingFlags.Instance)!;
            // The missing handler surfaces as InvalidOperationException from the task; IsBusy
            // being false afterwards shows the method leaves its busy state on failure.
            await Assert.ThrowsAsync<InvalidOperationException>(() => (Task)body.Invoke(plugin, null)!);
            Assert.False(plugin.IsBusy, operation);
        }
    }

    [Fact]
    public void The_plugin_path_editor_shows_the_path_of_the_application_it_is_given()
    {
        var editor = new ModifiableApplicationViewModel();
        var changed = new List<string?>();
        ((INotifyPropertyChanged)editor).PropertyChanged += (_, args) => changed.Add(args.PropertyName);

        // Setting the application is the only change made, so PluginPath must follow it and be
        // announced by name.
        editor.ModifiableApplication = new ModifiableApplication { Id = new(Guid.NewGuid()), Name = "Revit", PluginPath = "addins" };

        Assert.Equal("addins", editor.PluginPath);
        Assert.Contains(nameof(ModifiableApplicationViewModel.PluginPath), changed);
    }

    [Fact]
    public void AutoRelayCommand_fills_each_command_of_each_instance_with_its_own_predicate()
    {
        var first = Plugin();
        var second = Plugin(installed: true);
        AsyncRelayCommand[] commands = [first.InstallCommand, first.UpdateCommand, first.ReinstallCommand, first.RemoveCommand];

        Assert.All(commands, Assert.NotNull);
        // Distinct compares references here, so four results mean no two commands are the same
        // object.
        Assert.Equal(4, commands.Distinct().Count());
        // Each instance has its own command objects.
        Assert.NotSame(first.InstallCommand, second.InstallCommand);
        // IsInstallCommandEnable of each instance: the same command type, opposite answers.
        Assert.True(first.InstallCommand.CanExecute(null));
        // second is installed at the latest version, so its predicate says no while first's says
        // yes.
        Assert.False(second.InstallCommand.CanExecute(null));
        // The predicate is read on each call, not captured at construction.
        first.MarkInstallationAsBroken();
        // Both changes come after the commands exist; the false answer shows the predicate reads
        // current state on each call.
        first.IsPluginOperationInProgress = true;
        Assert.False(first.InstallCommand.CanExecute(null));
    }
}
