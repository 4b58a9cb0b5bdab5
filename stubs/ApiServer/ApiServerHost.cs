// Stand-in for the remote NordeRo API, its sign-in service and its licence service.
// Serves the catalogue from the JSON files under data/, builds plugin packages from folders on the
// fly, signs users in from data/users.json and refuses every licence.
using System.IO.Compression;
using Microsoft.AspNetCore.Mvc;

namespace TorleTix.NordeRo.Stubs.ApiServer;

public static class ApiServerHost
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    /// <summary>
    /// Builds the server over the data folder next to this assembly. args are the usual host
    /// arguments (e.g. --urls http://127.0.0.1:0).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls(DefaultUrl);
        }

        var data = new DataFiles(Path.Combine(Path.GetDirectoryName(typeof(ApiServerHost).Assembly.Location)!, "data"));
        var sessions = new SessionStore(TimeSpan.FromHours(1));

        var app = builder.Build();

        // Sign-in.
        app.MapPost("/auth/login", (LoginRequest request) =>
        {
            var user = data.Users().FirstOrDefault(u =>
                string.Equals(u.UserName, request.Username, StringComparison.OrdinalIgnoreCase)
                && u.Password == request.Password);
            return user is null ? Results.Unauthorized() : Results.Ok(sessions.Issue(user));
        });
        app.MapPost("/auth/refresh", (RefreshRequest request) =>
            sessions.Rotate(request.RefreshToken) is { } session ? Results.Ok(session) : Results.Unauthorized());
        app.MapPost("/auth/logout", (RefreshRequest request) =>
        {
            sessions.Revoke(request.RefreshToken);
            return Results.NoContent();
        });

        // Everything else needs a valid bearer token.
        var api = app.MapGroup("").AddEndpointFilter(async (context, next) =>
        {
            string? header = context.HttpContext.Request.Headers.Authorization;
            string? token = header is not null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? header["Bearer ".Length..].Trim()
                : null;
            return sessions.IsValid(token) ? await next(context) : Results.Unauthorized();
        });

        api.MapGet("/application-groups", () => data.Groups()
            .Select(g => new GroupDto(new(g.Id), g.Name, g.Description, g.ApplicationIds.Select(id => new Id(id)).ToList())));

        api.MapGet("/applications", () => data.Applications()
            .Select(a => new ApplicationDto(new(a.Id), a.Name, a.PluginPath)));

        api.MapGet("/plugins", ([FromQuery(Name = "ApplicationGroupIds")] Guid[]? applicationGroupIds) => data.Plugins()
            .Where(p => applicationGroupIds is null || applicationGroupIds.Length == 0 || applicationGroupIds.Contains(p.GroupId))
            .Select(p => new PluginWithLastActiveVersionDto(new(p.Id), new(p.GroupId), p.Name, p.Description,
                p.InstructionUrl, p.Icon, p.IsFree, p.IsRequired, p.IsNew,
                ToDto(p.Versions.MaxBy(v => v.UploadTime)!))));

        api.MapGet("/plugins/{id:guid}", (Guid id) => data.Plugin(id) is { } p
            ? Results.Ok(new PluginDto(new(p.GroupId), new(p.Id), p.Name, p.Description, p.IsFree, p.IsRequired,
                p.InstructionUrl, p.IsNew))
            : Results.NotFound());

        api.MapGet("/plugins/{id:guid}/versions", (Guid id) => data.Plugin(id) is { } p
            ? Results.Ok(p.Versions.OrderBy(v => v.UploadTime).Select(ToDto))
            : Results.NotFound());

        api.MapGet("/plugins/{id:guid}/versions/{versionId:guid}", (Guid id, Guid versionId) =>
            data.Plugin(id)?.Versions.FirstOrDefault(v => v.Id == versionId) is { } v
                ? Results.Ok(ToDto(v))
                : Results.NotFound());

        // The licence stand-in grants nothing, so no product group ever comes back paid.
        api.MapGet("/product-groups", () => data.ProductGroups()
            .Select(g => new ProductGroupDto(new(g.Id), g.Name, g.Price, g.CurrencyCode, g.PurchaseUrl, g.Description,
                g.PluginIds.Select(id => new Id(id)).ToList(), new ProductGroupLicenseDto(IsPaid: false, ExpireTime: null))));

        // A package is the zip of data/packages/<pluginId>/<versionId>/. Paid plugins are never
        // handed out, since no licence is ever granted here.
        api.MapGet("/artefacts/packages/{pluginId:guid}/versions/{versionId:guid}", (Guid pluginId, Guid versionId) =>
        {
            var plugin = data.Plugin(pluginId);
            string folder = Path.Combine(data.Directory, "packages", pluginId.ToString(), versionId.ToString());
            if (plugin is null || plugin.Versions.All(v => v.Id != versionId) || !System.IO.Directory.Exists(folder))
            {
                return Results.NotFound();
            }

            if (!plugin.IsFree)
            {
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }

            var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(folder, zip, CompressionLevel.Optimal, includeBaseDirectory: false);
            return Results.File(zip.ToArray(), "application/zip", $"{pluginId}_{versionId}.zip");
        });

        // Licence stand-in: always refuses.
        api.MapGet("/licenses/product-groups/{id:guid}", (Guid id) =>
            data.ProductGroups().Any(g => g.Id == id) ? Results.Ok(LicenseInfoDto.Refused) : Results.NotFound());
        api.MapGet("/licenses/plugins/{id:guid}", (Guid id) =>
            data.Plugin(id) is not null ? Results.Ok(LicenseInfoDto.Refused) : Results.NotFound());

        return app;
    }

    private static PluginVersionDto ToDto(VersionData v) => new(new(v.Id), v.Name, v.UploadTime, v.IsLocked);
}
