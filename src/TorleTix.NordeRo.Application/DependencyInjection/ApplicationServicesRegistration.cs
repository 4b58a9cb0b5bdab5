/*
 * Registers application services on a dependency injection container: one shared plugin catalog
 * and installation service, a new catalog provider per resolution, and MediatR handlers.
 */
using TorleTix.NordeRo.Application.Plugins;
using TorleTix.NordeRo.Application.Plugins.AutomaticInstallation;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace TorleTix.NordeRo.Application.DependencyInjection;

public static class ApplicationServicesRegistration
{
    public static IServiceCollection AddApplicationServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<PluginCatalog>();
        services.AddTransient<PluginCatalogProvider>();
        services.AddSingleton<IAutomaticNewPluginInstallationService, AutomaticNewPluginInstallationService>();
        
        // The assembly is loaded by name, so registration throws if it cannot be found; MediatR
        // then registers the handlers it contains.
        services.AddMediatR(cfg =>
            cfg.RegisterServicesFromAssembly(System.Reflection.Assembly.Load("TorleTix.NordeRo.Application")));

        return services;
    }
}
