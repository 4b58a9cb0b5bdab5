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
        return app.Urls.First();
    });

    /// <summary>
    /// The server's address. The sign-in and licence clients are pointed at it each time, since a
    /// composition with another API address moves them.
    /// </summary>
    public static string Address
    {
        get
        {
            LicensingEndpoints.Authentication = new Uri(Started.Value + "/auth/");
            LicensingEndpoints.License = new Uri(Started.Value + "/licenses/");
            return Started.Value;
        }
    }
}
