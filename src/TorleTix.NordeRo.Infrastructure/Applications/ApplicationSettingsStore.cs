/*
 * Stores each group's Revit settings as a JSON file in the app data directory, named after the
 * group id's value. Loading gives default settings when the file is absent or deserializes to
 * null. Saving serializes to a uniquely named temporary file beside the target and then moves it
 * over the target.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using System.Text.Json;

namespace TorleTix.NordeRo.Infrastructure.Applications;

internal sealed class ApplicationSettingsStore : IApplicationSettingsStore
{
    private readonly IAppPaths appPaths;

    public ApplicationSettingsStore(IAppPaths appPaths)
    {
        this.appPaths = appPaths;
    }

    public async Task<RevitSettings> LoadAsync(ModifiableApplicationGroupId groupId, CancellationToken ct)
    {
        var path = GetPath(groupId);
        if (!File.Exists(path))
        {
            return new RevitSettings();
        }

        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<RevitSettings>(stream, cancellationToken: ct).ConfigureAwait(false) ?? new RevitSettings();
    }

    public async Task SaveAsync(ModifiableApplicationGroupId groupId, RevitSettings settings, CancellationToken ct)
    {
        var path = GetPath(groupId);
        // The GUID suffix keeps concurrent saves of the same group from sharing a temporary file.
        var temporaryPath = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            // The stream is closed before the move, because an open handle would make the move
            // fail.
            await using (var stream = File.Create(temporaryPath))
            {
                await JsonSerializer.SerializeAsync(stream, settings, cancellationToken: ct).ConfigureAwait(false);
            }

            File.Move(temporaryPath, path, overwrite: true);
        }
        finally
        {
            // The temporary file remains here only if serialization, cancellation or the move
            // failed.
            if (File.Exists(temporaryPath))
            {
                File.Delete(temporaryPath);
            }
        }
    }

    private string GetPath(ModifiableApplicationGroupId groupId)
    {
        return Path.Combine(appPaths.DataDirectory, $"settings-{groupId.Value}.json");
    }
}
