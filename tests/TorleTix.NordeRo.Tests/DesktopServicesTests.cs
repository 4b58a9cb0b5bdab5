/*
 * Drives the desktop services through TestHost's composition: Revit settings save and load,
 * corporate file reading, update settings, the update check, process tracking, launch, support
 * diagnostics, product access, single-instance handoff and root source seeding. Several tests
 * write real files under the user's AppData or CommonApplicationData, and the ones that create
 * folders there remove them in finally blocks. Work done in the background, such as process
 * polling, argument handoff and session changes, is awaited with Eventually. One test calls
 * RevitSettingsValidation directly to pin each rule and its message.
 */
using System.Diagnostics;
using System.Text.Json;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Desktop.Updates;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Application.ModifiableApplications.Commands.LaunchApplication;
using TorleTix.NordeRo.Application.ModifiableApplications.Commands.LoadSettings;
using TorleTix.NordeRo.Application.ModifiableApplications.Commands.SaveAndApplySettings;
using TorleTix.NordeRo.Application.ModifiableApplications.Commands.TrackApplications;
using TorleTix.NordeRo.Application.ProductGroups;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Infrastructure.Applications;
using TorleTix.NordeRo.Licensing.Authentication;
using static TorleTix.NordeRo.Tests.TestHost.FakeInstalledAppReader;

namespace TorleTix.NordeRo.Tests;

/// <summary>The desktop jobs through the program's composition, then the rules they rest on.</summary>
public class DesktopServicesTests
{
    /// <summary>
    /// The test runner's own process, used as a process known to be running.
    /// </summary>
    private static readonly string CurrentProcessName = Process.GetCurrentProcess().ProcessName;

    /// <summary>
    /// Projects are selected unless told otherwise.
    /// </summary>
    private static RevitServerProject Project(string name, string version, string ip, bool selected = true)
        => new() { Project = name, Version = version, Ip = ip, IsSelected = selected };

    private static RevitIniEntry Entry(string section, string property, string value = "1")
        => new() { Section = section, Property = property, Value = value };

    /// <summary>
    /// Checks every 50 ms for up to 10 seconds (200 waits), then asserts once more. A condition
    /// that becomes true after the last check still passes, and a timeout fails at that assertion.
    /// </summary>
    private static async Task Eventually(Func<bool> condition)
    {
        for (var waited = 0; !condition() && waited < 10_000; waited += 50)
        {
            await Task.Delay(50);
        }

        Assert.True(condition());
    }

    [Fact]
    public async Task Revit_settings_are_saved_applied_to_the_Revit_years_of_the_group_and_loaded_back()
    {
        await using var host = await TestHost.CreateAsync();
        // A fresh id each run, so settings-{id}.json cannot be left over from an earlier run.
        var id = new ModifiableApplicationGroupId(Guid.NewGuid());
        var settingsFile = Path.Combine(host.Get<IAppPaths>().DataDirectory, $"settings-{id.Value}.json");
        // The real Revit.ini path in the user's AppData, for the year 2099.
        var revitIni = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Autodesk", "Revit", "Autodesk Revit 2099", "Revit.ini");
        Directory.CreateDirectory(Path.GetDirectoryName(revitIni)!);
        // Has a lowercase [general] and a later duplicate [General], so the merge must match
        // sections without regard to case.
        File.WriteAllLines(revitIni, ["[Other]", "A=1", "", "[general]", "Old=1", "", "[General]", "Dup=2"]);
        // One application's name carries the year 2099; the other has none and gets no settings.
        ModifiableApplicationGroup Group(RevitSettings settings) => new()
        {
            Id = id, Name = "Revit", ModifiableApplicationIds = [], RevitSettings = settings,
            Applications = [new() { Id = new(Guid.NewGuid()), Name = "Revit", Info = App("Autodesk Revit 2099") },
                            new() { Id = new(Guid.NewGuid()), Name = "Other", Info = App("Some Other Program") }]
        };

        // A blank project name is refused before anything is written: no settings file appears,
        // and index 4 of the ini still reads "Old=1".
        await Assert.ThrowsAsync<FormatException>(() => host.Mediator.Send(new SaveAndApplyRevitSettingsRequest(
            Group(new RevitSettings { IsIniConfigurationEnabled = true, PersonalProjects = [Project("", "2099", "srv")] }))));
        Assert.False(File.Exists(settingsFile));
        Assert.Equal("Old=1", File.ReadAllLines(revitIni)[4]);

        // One project is unselected, and the ini section is padded with spaces and must still
        // match [general].
        var settings = new RevitSettings
        {
            IsIniConfigurationEnabled = true,
            PersonalProjects = [Project("Tower", "2099", "127.0.0.5"), Project("Old", "2099", "127.0.0.6", selected: false)],
            PersonalIniEntries = [Entry(" General ", "Language", "RUS")]
        };
        // RSN.ini goes under CommonApplicationData, which no variable moves on Linux (/usr/share):
        // where this process may write there it is checked and removed, otherwise the wrapped
        // failure says the settings were saved.
        var autodesk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk");
        // Path.Combine with "" returns the Autodesk folder itself, so when it did not exist
        // before, a folder the save creates is removed whole.
        var created = Path.Combine(autodesk, Directory.Exists(autodesk) ? "Revit Server 2099" : "");
        int? applied = null;
        try
        {
            // Record.ExceptionAsync captures a failure instead of failing the test, so either
            // outcome can be checked.
            var error = await Record.ExceptionAsync(async () => applied = await host.Mediator.Send(new SaveAndApplyRevitSettingsRequest(Group(settings))));
            if (error is null)
            {
                // One application (the 2099 one) was given settings, and RSN.ini holds only the
                // selected project's IP.
                Assert.Equal(1, applied);
                Assert.Equal(["127.0.0.5"], File.ReadAllLines(Path.Combine(autodesk, "Revit Server 2099", "Config", "RSN.ini")));
            }
            else
            {
                // Without write access, the failure arrives as InvalidOperationException with the
                // UnauthorizedAccessException as its inner exception.
                Assert.IsType<UnauthorizedAccessException>(Assert.IsType<InvalidOperationException>(error).InnerException);
            }
        }
        finally
        {
            if (Directory.Exists(created))
            {
                Directory.Delete(created, true);
            }
        }

        // The section is merged case-insensitively into its first header, the duplicate dropped.
        Assert.Equal(["[Other]", "A=1", "", "[general]", "Language=RUS", ""], File.ReadAllLines(revitIni));
        // Loading reads back the saved file: both projects come back, including the unselected
        // one.
        var loaded = await host.Mediator.Send(new LoadRevitSettingsRequest(id));
        Assert.Equal(["Tower", "Old"], loaded.PersonalProjects.Select(p => p.Project));
        Assert.Equal("RUS", loaded.PersonalIniEntries.Single().Value);
    }

    [Fact]
    public async Task Corporate_projects_and_Revit_ini_are_read_and_a_malformed_file_is_refused()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);
        var reader = host.Get<IRevitCorporateSettingsReader>();
        var projectsFile = Path.Combine(host.Root, "projects.json");
        var iniFile = Path.Combine(host.Root, "Revit.ini");
        // The lowercase JSON keys must still map onto Project, Version and Ip.
        File.WriteAllText(projectsFile, """[{ "project": "Tower", "version": "2024", "ip": "127.0.0.5" }]""");
        // A comment line comes first, and a value containing "=" is split only at its first "=",
        // as the expected entries show.
        File.WriteAllLines(iniFile, ["; corporate", "[General]", "Language=RUS", "", "[Directories]", "Libraries=Lib=C:\\Lib"]);

        var project = Assert.Single(await reader.ReadProjectsAsync(projectsFile));
        var entries = await reader.ReadIniAsync(iniFile);

        Assert.Equal(("Tower", "2024", "127.0.0.5"), (project.Project, project.Version, project.Ip));
        Assert.Equal(["General/Language=RUS", @"Directories/Libraries=Lib=C:\Lib"], entries.Select(e => $"{e.Section}/{e.Property}={e.Value}"));
        File.WriteAllText(projectsFile, "{ not json");
        // Malformed JSON is reported as FormatException.
        await Assert.ThrowsAsync<FormatException>(() => reader.ReadProjectsAsync(projectsFile));
    }

    [Fact]
    public async Task Update_settings_persist_for_a_new_instance_and_an_interval_change_is_raised()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);
        var settings = host.Get<IUpdateSettingsService>();
        var raised = 0;
        // Counts the events on this instance only.
        settings.UpdateCheckIntervalChanged += (_, _) => raised++;

        await settings.SetUpdateCheckIntervalMinutesAsync(30);
        await settings.SetAutomaticUpdatesEnabledAsync(false);
        await settings.SetAutomaticNewPluginInstallationEnabledAsync(true);
        await settings.SetAutomaticPluginUpdatesEnabledAsync(false);
        await settings.SetAutomaticPluginRepairEnabledAsync(false);

        // A second instance of the same concrete type, built from the host's services, must read
        // back what the first one saved.
        var reread = (IUpdateSettingsService)ActivatorUtilities.CreateInstance(host.Services, settings.GetType());
        await reread.LoadAsync(CancellationToken.None);
        // Only the interval change raised the event; the four toggles did not.
        Assert.Equal(1, raised);
        Assert.Equal((30, false, true, false, false), (reread.UpdateCheckIntervalMinutes, reread.AutomaticUpdatesEnabled,
            reread.AutomaticNewPluginInstallationEnabled, reread.AutomaticPluginUpdatesEnabled, reread.AutomaticPluginRepairEnabled));
    }

    [Fact]
    public async Task An_update_check_of_a_build_that_is_not_installed_is_unavailable()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);

        // The test runner is not an installed build, so the check gives Unavailable.
        Assert.Equal(UpdateCheckResult.Unavailable, await host.Mediator.Send(new CheckForUpdatesRequest()));
    }

    [Fact]
    public async Task Tracked_applications_show_whether_their_process_runs()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);
        var raised = 0;
        host.Get<IProcessMonitor>().ProcessStatesUpdated += (_, _) => raised++;
        var running = App("Test host", CurrentProcessName);
        var missing = App("Gone", "no-such-process-nordero");

        // The list holds a null entry, which tracking must tolerate.
        await host.Mediator.Send(new TrackApplicationsRequest([running, missing, null]));

        Assert.True(running.IsRunning);
        Assert.False(missing.IsRunning);
        // Tracking raises one event for the whole list, not one per application.
        Assert.Equal(1, raised);
    }

    [Fact]
    public async Task A_program_without_an_executable_is_not_launched()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);

        // This program has no executable set, so launching returns false rather than throwing.
        Assert.False(await host.Mediator.Send(new LaunchApplicationRequest(App("Autodesk Revit 2024"))));
    }

    [Fact]
    public async Task Support_diagnostics_give_one_labelled_line_per_item()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);

        // The diagnostics come as one string, split here by Environment.NewLine.
        var lines = host.Get<ISupportDiagnosticsService>().GetDiagnostics().Split(Environment.NewLine);

        // The label is the text before the first ':', and labels must appear in this order. A line
        // without ':' would make IndexOf return -1 and the slice throw.
        Assert.Equal(["Время обращения", "Часовой пояс", "Версия приложения", "Установка Velopack", "ОС", "Среда",
            "Компьютер", "Пользователь Windows", "Локальные IP", "Язык интерфейса", "Регион"], lines.Select(l => l[..l.IndexOf(':')]));
        // Under the test runner, the Velopack line reports no Velopack installation.
        Assert.Contains("Установка Velopack: Нет", lines);
    }

    [Fact]
    public async Task Product_access_of_the_signed_in_user_comes_from_the_server_unpaid_and_is_published()
    {
        var published = new List<ProductAccessSnapshot>();
        // Adds a handler to the container so the published notification can be seen.
        await using var host = await TestHost.CreateAsync(configure: services =>
            services.AddSingleton<INotificationHandler<ProductAccessRefreshedNotification>>(new Recorder(published)));
        var access = host.Get<IProductAccessRefreshService>();

        var snapshot = await access.RefreshAsync();

        Assert.Equal("f0000000-0000-0000-0000-000000000001", snapshot.UserId);
        Assert.Equal(["Audit Pack", "Basic Tools", "Coordination Pack"], snapshot.ProductGroups.Select(g => g.Name).Order());
        // Every product group comes back unpaid.
        Assert.All(snapshot.ProductGroups, group => Assert.False(group.License!.IsPaid));
        Assert.True(access.IsCurrent(snapshot));
        // Exactly one notification was published, carrying the returned snapshot.
        Assert.Equal([snapshot], published);
    }

    [Fact]
    public async Task A_second_instance_is_not_first_and_hands_its_arguments_to_the_first()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);
        var first = host.Get<ISingleInstanceService>();
        first.Initialize([]);
        // Built by hand with its own activator while the first instance still holds its claim, so
        // it plays the part of a second process.
        var second = new SingleInstanceService(host.Get<IUiDispatcher>(), new TestHost.RecordingActivator());

        second.Initialize(["--open", "plugins"]);

        Assert.True(first.IsFirstInstance);
        Assert.False(second.IsFirstInstance);
        var activations = host.Get<TestHost.RecordingActivator>().Activations;
        // The arguments reach the first instance's activator asynchronously, hence the wait.
        await Eventually(() => activations.Count == 1);
        Assert.Equal(["--open", "plugins"], activations[0]);
    }

    [Fact]
    public void Revit_settings_validation_checks_the_chosen_lists_and_picks_the_selected_servers()
    {
        // Each case breaks one rule: blank name, two-digit year, invalid host, empty section,
        // bracket in a section, "=" in a property, and a multi-line value. The message must
        // contain the fragment.
        foreach (var (settings, message) in new (RevitSettings, string)[]
                 {
                     (new() { PersonalProjects = [Project(" ", "2024", "srv")] }, "Укажите название"),
                     (new() { PersonalProjects = [Project("A", "24", "srv")] }, "годом Revit"),
                     (new() { PersonalProjects = [Project("A", "2024", "bad host!")] }, "IP-адресом"),
                     (new() { PersonalIniEntries = [Entry("", "X")] }, "Укажите секцию"),
                     (new() { PersonalIniEntries = [Entry("A]", "X")] }, "квадратные скобки"),
                     (new() { PersonalIniEntries = [Entry("A", "X=Y")] }, "знак «=»"),
                     (new() { PersonalIniEntries = [Entry("A", "X", "1\n2")] }, "одну строку")
                 })
        {
            Assert.Contains(message, Assert.Throws<FormatException>(() => RevitSettingsValidation.Validate(settings)).Message);
        }

        // Only the lists the corporate switches choose are checked and used.
        var corporate = new RevitSettings
        {
            IsRsnCorporate = true, IsRevitIniCorporate = true,
            PersonalProjects = [Project("", "", "")], PersonalIniEntries = [Entry("", "")],
            CorporateProjects = [Project("A", "2024", "127.0.0.1"), Project("B", "2024", "127.0.0.1 "),
                                 Project("C", "2024", "127.0.0.2", selected: false), Project("D", "2025", "127.0.0.3")]
        };
        RevitSettingsValidation.Validate(corporate);
        // For 2024, A and B share one address once B's trailing space is trimmed, C is unselected
        // and D is another year, so one server is left.
        Assert.Equal(["127.0.0.1"], RevitSettingsValidation.GetServers(corporate, "2024"));
    }

    [Fact]
    public async Task Corporate_files_are_held_to_their_layout_and_the_settings_rules()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);
        var reader = host.Get<IRevitCorporateSettingsReader>();
        var file = Path.Combine(host.Root, "corporate");

        foreach (var (ini, message) in new[]
                 {
                     ("Language=RUS", "Строка 1"), ("[General]\nLanguage", "Строка 2"), ("[Gen]eral]\nA=1", "квадратные скобки")
                 })
        {
            File.WriteAllText(file, ini);
            Assert.Contains(message, (await Assert.ThrowsAsync<FormatException>(() => reader.ReadIniAsync(file))).Message);
        }

        // A two-digit year, a null element and an object in place of an array are each refused.
        foreach (var (json, message) in new[]
                 {
                     ("""[{ "project": "Tower", "version": "24", "ip": "srv" }]""", "годом Revit"),
                     ("[null]", "JSON-массивом"), ("""{ "project": "Tower" }""", "JSON-массивом")
                 })
        {
            File.WriteAllText(file, json);
            Assert.Contains(message, (await Assert.ThrowsAsync<FormatException>(() => reader.ReadProjectsAsync(file))).Message);
        }
    }

    [Fact]
    public async Task Update_interval_must_be_positive_an_unchanged_one_is_not_raised_concurrent_toggles_keep_both_and_a_bad_file_gives_defaults()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);
        var settings = host.Get<IUpdateSettingsService>();
        var raised = 0;
        settings.UpdateCheckIntervalChanged += (_, _) => raised++;

        // Zero is outside the allowed range.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => settings.SetUpdateCheckIntervalMinutesAsync(0));
        // Setting the current value again raises no event.
        await settings.SetUpdateCheckIntervalMinutesAsync(settings.UpdateCheckIntervalMinutes);
        Assert.Equal(0, raised);

        // The settings page does not await every toggle: two at once keep both values.
        await Task.WhenAll(settings.SetAutomaticUpdatesEnabledAsync(false), settings.SetAutomaticPluginUpdatesEnabledAsync(false));
        Assert.False(settings.AutomaticUpdatesEnabled || settings.AutomaticPluginUpdatesEnabled);

        // A corrupt settings file makes a new instance fall back to defaults, with an interval of
        // 60.
        File.WriteAllText(Path.Combine(host.Get<IAppPaths>().DataDirectory, "update-settings.json"), "{ not json");
        var reread = (IUpdateSettingsService)ActivatorUtilities.CreateInstance(host.Services, settings.GetType());
        await reread.LoadAsync(CancellationToken.None);
        Assert.Equal(60, reread.UpdateCheckIntervalMinutes);
    }

    [Fact]
    public async Task Process_states_are_polled_while_tracked_by_reference_and_names_may_end_in_exe()
    {
        await using var host = await TestHost.CreateAsync(signIn: false);
        var monitor = host.Get<IProcessMonitor>();
        var raised = 0;
        monitor.ProcessStatesUpdated += (_, _) => raised++;
        // A name ending in ".exe" must still match the running process.
        var withExe = App("Test host", CurrentProcessName + ".exe");
        // An equal but distinct record. Tracking is by reference, so both objects must be updated.
        var equalCopy = withExe with { };

        monitor.Track([withExe, equalCopy]);
        // Track sets the states before it returns.
        Assert.True(withExe.IsRunning && equalCopy.IsRunning);

        // A later pass finds a state that went stale and reports it.
        withExe.IsRunning = false;
        // The second event comes from a later poll that corrected the stale state.
        await Eventually(() => withExe.IsRunning && raised == 2);
    }

    [Fact]
    public async Task Product_access_follows_the_signed_in_user_with_a_new_session()
    {
        await using var host = await TestHost.CreateAsync();
        var access = host.Get<IProductAccessRefreshService>();
        // The default signed-in user.
        var anna = await access.RefreshAsync();

        await host.Get<IAuthenticationService>().SignOutAsync();
        // After sign-out, a snapshot with an empty user id replaces the old one in the background.
        await Eventually(() => access.Current.UserId == "");
        var signedOut = access.Current;
        // Signs in as the second test user; the snapshot follows without an explicit refresh.
        await host.Get<IAuthenticationService>().SignInAsync(new AuthenticationCredentials("boris", "boris-password"));
        await Eventually(() => access.Current.UserId == "f0000000-0000-0000-0000-000000000002");

        Assert.Empty(signedOut.ProductGroups);
        // Each of the three states got its own session id.
        Assert.Equal(3, new[] { anna.SessionId, signedOut.SessionId, access.Current.SessionId }.Distinct().Count());
        // A snapshot from an earlier session is no longer current.
        Assert.False(access.IsCurrent(anna));
        // Another refresh for the same user stays in the session.
        Assert.Equal(access.Current.SessionId, (await access.RefreshAsync()).SessionId);
    }

    [Fact]
    public void Root_source_settings_are_seeded_once_and_an_existing_file_is_kept()
    {
        // A fresh folder stands in for AppData, so the real one is not touched.
        var appData = Path.Combine(TestHost.TemporaryBase, Guid.NewGuid().ToString("N"));
        var file = Path.Combine(appData, "NORDERO", "RootSourceSettings.json");
        try
        {
            // The first call creates the file, which must contain a ManualLinks property.
            RootSourceSettingsInitializer.Initialize(appData);
            using (var document = JsonDocument.Parse(File.ReadAllText(file)))
            {
                Assert.True(document.RootElement.TryGetProperty("ManualLinks", out _));
            }

            File.WriteAllText(file, "{}");
            // The second call must leave an existing file as it is.
            RootSourceSettingsInitializer.Initialize(appData);
            Assert.Equal("{}", File.ReadAllText(file));
        }
        finally
        {
            Directory.Delete(appData, true);
        }
    }

    /// <summary>
    /// Keeps every published snapshot in the test's list, so the test can see what was sent.
    /// </summary>
    private sealed class Recorder(List<ProductAccessSnapshot> published) : INotificationHandler<ProductAccessRefreshedNotification>
    {
        public Task Handle(ProductAccessRefreshedNotification notification, CancellationToken cancellationToken)
        {
            published.Add(notification.Snapshot);
            return Task.CompletedTask;
        }
    }
}
