/*
 * Registers the view-model layer's navigation service, host window and view models for dependency
 * injection, then has MediatR scan an assembly for handlers.
 */
using System.Reflection;
using TorleTix.UI.Themes.Controls;
using TorleTix.UI.Themes.Controls.Base;
using Microsoft.Extensions.DependencyInjection;

namespace TorleTix.NordeRo.ViewModels.DependencyInjection;

public static class ViewModelsServicesRegistration
{
    public static IServiceCollection AddViewModelsServices(this IServiceCollection services)
    {
        // Singletons such as ShellViewModel share one instance per container, while transient
        // list-item, card and plugin view models are created anew on each resolve; requests for
        // BaseHostWindow get SoapWindow.
        services
            .AddSingleton<IShellContentNavigationService, ShellContentNavigationService>()
            .AddSingleton<BaseHostWindow, SoapWindow>()
            .AddSingleton<ShellViewModel>()
            .AddSingleton<HomeViewModel>()
            .AddSingleton<PersonalAccountViewModel>()
            .AddSingleton<SettingsViewModel>()
            .AddTransient<TestViewModel>()
            .AddSingleton<PluginListViewModel>()
            .AddTransient<ModifiableApplicationGroupListItemViewModel>()
            .AddTransient<ModifiableApplicationListItemViewModel>()
            .AddTransient<ModifiableApplicationGroupViewModel>()
            .AddTransient<ModifiableApplicationGroupSettingsViewModel>()
            .AddTransient<PluginCardViewModel>()
            .AddTransient<PluginInformationViewModel>()
            .AddTransient<PluginViewModel>()
            .AddTransient<RemotePluginVersionItemViewModel>()
            .AddTransient<PluginInstallNotificationViewModel>()
            .AddSingleton<NotificationCenterViewModel>()
            ;

        // The assembly is loaded by name, so Assembly.Load throws if that name cannot be resolved
        // at runtime.
        services.AddMediatR(cfg => { cfg.RegisterServicesFromAssembly(Assembly.Load("TorleTix.NordeRo.ViewModels"));});

        // Returning the collection lets callers chain further registrations.
        return services;
    }
}
