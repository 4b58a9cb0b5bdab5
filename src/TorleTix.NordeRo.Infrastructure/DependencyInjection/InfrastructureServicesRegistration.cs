using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Desktop.Updates;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Application.Plugins.AutomaticInstallation;
using TorleTix.NordeRo.Application.Plugins.Download;
using TorleTix.NordeRo.Application.Plugins.Installation;
using TorleTix.NordeRo.Application.Plugins.Repair;
using TorleTix.NordeRo.Application.ProductGroups;
using TorleTix.NordeRo.Infrastructure.Plugins.AutomaticInstallation;
using TorleTix.NordeRo.Infrastructure.Plugins.Download;
using TorleTix.NordeRo.Infrastructure.Plugins.Repair;
using TorleTix.NordeRo.Infrastructure.ProductGroups;
using TorleTix.NordeRo.Licensing.Http;
using TorleTix.NordeRo.Application.Plugins.Monitoring;
using TorleTix.NordeRo.Infrastructure.Applications;
using TorleTix.NordeRo.Infrastructure.Applications.Updates;
using TorleTix.NordeRo.Infrastructure.Plugins.Installation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Velopack;
using Velopack.Locators;

namespace TorleTix.NordeRo.Infrastructure.DependencyInjection;

public static class InfrastructureServicesRegistration
{
    /// <summary>
    /// Registers the desktop, file and background services of this machine. Services that hold
    /// shared state are single instances, also when reached through several interfaces.
    /// </summary>
    public static IServiceCollection AddInfrastructureServices(
        this IServiceCollection services,
        IConfiguration configuration,
        IHostEnvironment environment)
    {
        services.AddSingleton<IAppPaths, AppPaths>();
        services.AddSingleton<IApplicationLauncher, ApplicationLauncher>();
        services.AddSingleton<IApplicationSettingsStore, ApplicationSettingsStore>();
        services.AddSingleton<IApplicationConfigurationService, ApplicationConfigurationService>();
        services.AddSingleton<ISingleInstanceService, SingleInstanceService>();
        services.AddSingleton<ISupportDiagnosticsService, SupportDiagnosticsService>();
        services.AddSingleton<IWindowsStartupService, WindowsStartupService>();
        services.AddSingleton<IUpdateSettingsService, UpdateSettingsService>();

        // The release feed comes from "Updates:FeedUrl"; without it a local "Releases" folder beside
        // the program is used. Program.Main sets the process-wide locator through VelopackApp; where
        // it has not run (tests), the platform default is given so construction does not throw.
        services.AddSingleton(_ => new UpdateManager(
            configuration["Updates:FeedUrl"] is { Length: > 0 } feedUrl
                ? feedUrl
                : Path.Combine(AppContext.BaseDirectory, "Releases"),
            null,
            VelopackLocator.IsCurrentSet ? null : VelopackLocator.CreateDefaultForPlatform()));

        // One store, because its semaphore guards the queue only within one instance: the installer
        // uses it directly and removal cancels through the interface.
        services.AddSingleton<PendingPluginInstallationStore>();
        services.AddSingleton<IPendingPluginInstallationManager>(provider =>
            provider.GetRequiredService<PendingPluginInstallationStore>());

        // One monitor: the instance the hosted service runs is the one that is told what to watch
        // and asked what is broken. A separate AddHostedService would start a second, idle copy.
        services.AddOptions<PluginFilesMonitorOptions>();
        services.AddSingleton<PluginFilesMonitorService>();
        services.AddSingleton<IPluginFilesMonitor>(provider =>
            provider.GetRequiredService<PluginFilesMonitorService>());
        services.AddSingleton<IPluginInstallationIntegrityState>(provider =>
            provider.GetRequiredService<PluginFilesMonitorService>());
        services.AddHostedService(provider => provider.GetRequiredService<PluginFilesMonitorService>());

        services.AddHostedService<TrayService>();
        services.AddHostedService<UpdatePollingService>();

        // Plugin operations.
        services.AddHttpClient<IDownloadService, DownloadService>(
                client => client.Timeout = TimeSpan.FromSeconds(30))
            .AddHttpMessageHandler<AuthenticatedHttpMessageHandler>();
        services.AddTransient<IInstallService, InstallService>();
        services.AddSingleton<IDeleteService, DeleteService>();
        services.AddSingleton<IPendingDeletionStore, PendingDeletionStore>();
        services.AddSingleton<IPluginOperationCoordinator, PluginOperationCoordinator>();
        services.AddSingleton<IRemovedPluginStore, RemovedPluginStore>();
        services.AddHostedService<PendingPluginOperationsService>();
        // One repair service: the queue the handlers fill is the one its hosted loop reads.
        services.AddSingleton<AutomaticPluginRepairService>();
        services.AddSingleton<IAutomaticPluginRepairService>(provider =>
            provider.GetRequiredService<AutomaticPluginRepairService>());
        services.AddHostedService(provider => provider.GetRequiredService<AutomaticPluginRepairService>());

        // Desktop services.
        services.AddSingleton<IInstalledAppReader, InstalledAppReader>();
        services.AddSingleton<IProcessMonitor, ProcessMonitor>();
        services.AddSingleton<IRevitCorporateSettingsReader, RevitCorporateSettingsReader>();
        services.AddSingleton<IProductAccessRefreshService, ProductAccessRefreshService>();

        return services;
    }
}
