using Microsoft.AspNetCore.Builder;
using TorleTix.NordeRo.Licensing.Http;
using TorleTix.NordeRo.Stubs.ApiServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorleTix.NordeRo.Tests;

/// <summary>
/// One stand-in API server for the whole test run, on a free loopback port.
/// </summary>
public static class StubServer
{
    private static readonly Lazy<string> Started = new(() =>
    {
        var app = ApiServerHost.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        app.StartAsync().GetAwaiter().GetResult();
        var address = app.Urls.First();
        LicensingEndpoints.Authentication = new Uri(address + "/auth/");
        LicensingEndpoints.License = new Uri(address + "/licenses/");
        return address;
    });

    public static string Address => Started.Value;
}
