/*
 * Builds a generic host from the program's infrastructure, persistence and application
 * registrations, configured in memory to call the API at a given address, and signs in unless told
 * not to. Before building, it points HOME, the XDG folders, TMPDIR and APPDATA at new subfolders
 * of a root made for this host. Replacements for the Windows-bound services go in after the real
 * registrations, and a caller's configure callback runs last. Disposal stops and disposes the
 * host, then deletes the root.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.DependencyInjection;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Infrastructure.Applications;
using TorleTix.NordeRo.Infrastructure.DependencyInjection;
using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.Sessions;
using TorleTix.NordeRo.Persistence.DependencyInjection;

namespace TorleTix.NordeRo.Tests;

/// <summary>
/// The program's composition as App.BuildHost makes it, against the stand-in server, with the user
/// folders in a fresh temporary root. Only what needs Windows is replaced: the DPAPI session
/// store, the WPF dispatcher and activator, the registry reader and the tray icon.
/// </summary>
public sealed class TestHost : IAsyncDisposable
{
    /// <summary>Taken once, before any host moves TMPDIR into its own root.</summary>
    internal static readonly string TemporaryBase = Path.Combine(Path.GetTempPath(), "nordero-tests");

    private TestHost(IHost host, string root)
    {
        Host = host;
        Root = root;
    }

    public IHost Host { get; }
    public string Root { get; }
    public IServiceProvider Services => Host.Services;
    /// <summary>
    /// Resolved from the host's provider on each access.
    /// </summary>
    public IMediator Mediator => Services.GetRequiredService<IMediator>();
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Where %APPDATA% points for this host, so plugin paths land in the temporary root.</summary>
    public string AppData => Path.Combine(Root, "appdata");

    /// <summary>
    /// Environment variables are process-wide, so each new host moves them again; the assembly's
    /// CollectionBehavior runs tests one at a time.
    /// </summary>
    public static async Task<TestHost> CreateAsync(
        bool signIn = true,
        string? apiAddress = null,
        Action<IServiceCollection>? configure = null)
    {
        // A Guid in N form is 32 hex digits with no dashes, so each host gets its own root under
        // TemporaryBase.
        var root = Path.Combine(TemporaryBase, Guid.NewGuid().ToString("N"));
        foreach (var (variable, folder) in new[]
                 {
                     ("HOME", "home"), ("XDG_CONFIG_HOME", "config"), ("XDG_DATA_HOME", "data"),
                     ("TMPDIR", "tmp"), ("APPDATA", "appdata")
                 })
        {
            var path = Path.Combine(root, folder);
            Directory.CreateDirectory(path);
            // Set before the host is built, so anything that reads these variables during
            // composition sees the new folders.
            Environment.SetEnvironmentVariable(variable, path);
        }

        // Reading StubServer.Address also points the licensing endpoints at the stub server;
        // passing apiAddress skips that step.
        var address = apiAddress ?? StubServer.Address;
        var host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
            .ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Api:BaseAddress"] = address,
                ["Api:AuthenticationEndpoint"] = "auth",
                ["Api:ApplicationGroupEndpoint"] = "application-groups",
                ["Api:ApplicationEndpoint"] = "applications",
                ["Api:PluginEndpoint"] = "plugins",
                ["Api:ProductGroupEndpoint"] = "product-groups",
                ["Api:LicenseEndpoint"] = "licenses",
                ["Api:ArtefactEndpoint"] = "artefacts",
                ["Logging:LogLevel:Default"] = "Warning"
            }))
            .ConfigureServices((context, services) =>
            {
                // The real registrations go in first, because the lines below remove some of them.
                services
                    .AddInfrastructureServices(context.Configuration, context.HostingEnvironment)
                    .AddPersistenceServices(context.Configuration)
                    .AddApplicationServices(context.Configuration);

                // Removing first leaves only the in-memory store to resolve.
                services.RemoveAll<IAuthenticationSessionStore>();
                services.AddSingleton<IAuthenticationSessionStore, InMemorySessionStore>();
                // Actions run at once on the calling thread.
                services.AddSingleton<IUiDispatcher, InlineDispatcher>();
                services.AddSingleton<RecordingActivator>();
                // Resolved through the concrete singleton, so a test that asks for
                // RecordingActivator gets the same instance and sees its recorded activations.
                services.AddSingleton<IMainWindowActivator>(provider => provider.GetRequiredService<RecordingActivator>());
                services.RemoveAll<IInstalledAppReader>();
                services.AddSingleton<IInstalledAppReader, FakeInstalledAppReader>();
                // Single throws unless exactly one hosted-service registration uses TrayService,
                // so a change to that registration fails here.
                var tray = services.Single(d => d.ServiceType == typeof(IHostedService) && d.ImplementationType == typeof(TrayService));
                services.Remove(tray);
                // Runs last, so registrations made by a test override everything above.
                configure?.Invoke(services);
            })
            .Build();

        // Uses fixed credentials against whatever API the address points at; pass signIn false to
        // start signed out.
        if (signIn)
        {
            await host.Services.GetRequiredService<IAuthenticationService>()
                .SignInAsync(new AuthenticationCredentials("anna", "anna-password"));
        }

        return new TestHost(host, root);
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            await Host.StopAsync();
        }
        catch (InvalidOperationException)
        {
            // Not started.
        }

        // The host is disposed before the folder is deleted; an IOException from the delete is
        // ignored, so a locked file leaves the folder behind without failing the test.
        Host.Dispose();
        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
    }

    public sealed class InlineDispatcher : IUiDispatcher
    {
        public void Invoke(Action action) => action();
    }

    public sealed class RecordingActivator : IMainWindowActivator
    {
        public List<string[]> Activations { get; } = [];
        /// <summary>
        /// Each call's arguments are kept in order for assertions.
        /// </summary>
        public void Activate(string[] args) => Activations.Add(args);
    }

    /// <summary>Registry reader double: the programs "installed" on this test machine.</summary>
    public sealed class FakeInstalledAppReader : IInstalledAppReader
    {
        /// <summary>
        /// Static and mutable, so entries one test adds remain for later tests in the same run.
        /// </summary>
        public static List<ApplicationInfo> Installed { get; } =
        [
            App("Autodesk Revit 2024"),
            App("Autodesk Revit 2025"),
            App("Some Other Program")
        ];

        public IEnumerable<ApplicationInfo> GetInstalledApps() => Installed;

        /// <summary>
        /// Only the name, process name and executable path vary; the other fields are fixed.
        /// </summary>
        public static ApplicationInfo App(string name, string processName = "", string executablePath = "") => new()
        {
            Name = name, Version = "1", Publisher = "Autodesk", InstallLocation = "", Scope = "HKLM",
            RegistryView = "Registry64", ProcessName = processName, ExecutablePath = executablePath
        };
    }
}
