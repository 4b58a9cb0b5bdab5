namespace TorleTix.NordeRo.Licensing.Http;

/// <summary>
/// Addresses of the sign-in and licence services. They come from settings (the "Api" section) and
/// are set once by the composition before the services are created; both end in "/" so relative
/// paths append to them.
/// </summary>
public static class LicensingEndpoints
{
    public static Uri Authentication { get; set; } = null!;
    public static Uri License { get; set; } = null!;
}
