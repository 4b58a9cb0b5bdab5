/*
 * Holds the configured base address and endpoint paths that the HTTP repositories read to build
 * request URLs; every property must be set at creation.
 */
namespace TorleTix.NordeRo.Persistence;

public sealed class ApiEndpoints
{
    public required string BaseAddress { get; init; }
    public required string ApplicationGroupEndpoint { get; init; }
    public required string ApplicationEndpoint { get; init; }
    public required string PluginEndpoint { get; init; }
    public required string ProductGroupEndpoint { get; init; }
    public required string LicenseEndpoint { get; init; }
    public required string ArtefactEndpoint { get; init; }
}
