/*
 * Registers the persistence layer's services: validated API endpoint options, one shared
 * camel-case JSON setup, typed HTTP clients for the remote repositories and the licence service,
 * the sign-in client with its session store, and the local repositories. Every remote repository
 * client is set up through ConfigureApiClient and sends its requests through
 * AuthenticatedHttpMessageHandler. The options are checked when the host starts, but the static
 * LicensingEndpoints addresses are built at once during registration from the raw configuration.
 */
using System.Net.Http;
using System.Text.Json;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Application.Plugins;
using TorleTix.NordeRo.Application.Plugins.Download;
using TorleTix.NordeRo.Application.ProductGroups;
using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.Http;
using TorleTix.NordeRo.Licensing.Licenses;
using TorleTix.NordeRo.Licensing.Sessions;
using TorleTix.NordeRo.Persistence.ModifiableApplications;
using TorleTix.NordeRo.Persistence.Plugins;
using TorleTix.NordeRo.Persistence.ProductGroups;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace TorleTix.NordeRo.Persistence.DependencyInjection;

public static class PersistenceServicesRegistration
{
    public static IServiceCollection AddPersistenceServices(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // GetRequiredSection throws if "Api" is absent, and ValidateOnStart makes any failed rule
        // stop host startup instead of waiting for the first options read.
        services.AddOptions<ApiEndpoints>()
            .Bind(configuration.GetRequiredSection("Api"))
            .Validate(
                options => Uri.TryCreate(options.BaseAddress, UriKind.Absolute, out _),
                $"Api:{nameof(ApiEndpoints.BaseAddress)} must be an absolute URI.")
            .Validate(
                options => !string.IsNullOrWhiteSpace(options.ApplicationEndpoint),
                $"Api:{nameof(ApiEndpoints.ApplicationEndpoint)} is required.")
            .Validate(
                options => !string.IsNullOrWhiteSpace(options.PluginEndpoint),
                $"Api:{nameof(ApiEndpoints.PluginEndpoint)} is required.")
            .Validate(
                options => !string.IsNullOrWhiteSpace(options.LicenseEndpoint),
                $"Api:{nameof(ApiEndpoints.LicenseEndpoint)} is required.")
            .Validate(
                options => !string.IsNullOrWhiteSpace(options.ArtefactEndpoint),
                $"Api:{nameof(ApiEndpoints.ArtefactEndpoint)} is required.")
            .ValidateOnStart();

        // The sign-in and licence clients live in Licensing, which cannot read these options, so
        // their absolute addresses are set here from the same section.
        var api = configuration.GetRequiredSection("Api");
        var apiBaseAddress = new Uri(api[nameof(ApiEndpoints.BaseAddress)]!.TrimEnd('/') + "/");
        LicensingEndpoints.Authentication = new Uri(apiBaseAddress, api["AuthenticationEndpoint"]!.Trim('/') + "/");
        LicensingEndpoints.License = new Uri(apiBaseAddress, api[nameof(ApiEndpoints.LicenseEndpoint)]!.Trim('/') + "/");

        // A singleton, so every consumer shares one instance, which also knows how to read and
        // write ModifiableApplicationId as a Guid.
        services.AddSingleton(_ => new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            Converters = { new ValueObjectIdJsonConverter<TorleTix.NordeRo.Domain.ModifiableApplications.ModifiableApplicationId, Guid>() }
        });

        // Each typed client gets its base address and timeout from ConfigureApiClient and its
        // handler chain from the factory.
        services.AddHttpClient<IRemoteModifiableApplicationGroupRepository, HttpModifiableApplicationGroupRepository>(ConfigureApiClient)
            .AddHttpMessageHandler<AuthenticatedHttpMessageHandler>();

        services.AddHttpClient<IRemoteModifiableApplicationRepository, HttpModifiableApplicationRepository>(ConfigureApiClient)
            .AddHttpMessageHandler<AuthenticatedHttpMessageHandler>();

        services.AddHttpClient<IRemotePluginRepository, HttpPluginRepository>(ConfigureApiClient)
            .AddHttpMessageHandler<AuthenticatedHttpMessageHandler>();

        services.AddHttpClient<IRemotePluginVersionRepository, HttpPluginVersionRepository>(ConfigureApiClient)
            .AddHttpMessageHandler<AuthenticatedHttpMessageHandler>();

        services.AddHttpClient<IRemoteProductGroupRepository, HttpProductGroupRepository>(ConfigureApiClient)
            .AddHttpMessageHandler<AuthenticatedHttpMessageHandler>();

        // Gets only a timeout and no base address.
        services.AddHttpClient<ILicenseService, LicenseService>(client => client.Timeout = TimeSpan.FromSeconds(30))
            .AddHttpMessageHandler<AuthenticatedHttpMessageHandler>();

        // Handlers added with AddHttpMessageHandler must be transient, because the factory builds
        // a fresh handler chain each time.
        services.AddTransient<AuthenticatedHttpMessageHandler>();

        // Named client without the authenticated handler, used by the sign-in service itself.
        services.AddHttpClient("NordeRoAuthentication", client =>
        {
            client.Timeout = TimeSpan.FromSeconds(30);
        });

        services.AddSingleton<IAuthenticationSessionStore, DpapiAuthenticationSessionStore>();

        // Built by hand because AuthenticationService takes the named client; as a singleton it
        // keeps that one HttpClient for the app's lifetime.
        services.AddSingleton<IAuthenticationService>(serviceProvider =>
            new AuthenticationService(
                serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient("NordeRoAuthentication"),
                serviceProvider.GetRequiredService<IAuthenticationSessionStore>()));

        services.AddSingleton<IPluginArtifactSource, HttpPluginArtifactSource>();
        services.AddSingleton<ILocalModifiableApplicationRepository, LocalModifiableApplicationRepository>();
        services.AddSingleton<ILocalPluginRepository, LocalPluginRepository>();
        return services;
    }

    /// <summary>
    /// Reads the options each time a client is created.
    /// </summary>
    private static void ConfigureApiClient(IServiceProvider serviceProvider, HttpClient client)
    {
        var endpoints = serviceProvider
            .GetRequiredService<IOptions<ApiEndpoints>>()
            .Value;

        // If the address does not parse, BaseAddress stays unset; startup validation already
        // rejects that case.
        if (Uri.TryCreate(endpoints.BaseAddress, UriKind.Absolute, out var apiBaseAddress))
        {
            client.BaseAddress = apiBaseAddress;
        }

        // Replaces HttpClient's default 100-second timeout.
        client.Timeout = TimeSpan.FromSeconds(30);
    }
}
