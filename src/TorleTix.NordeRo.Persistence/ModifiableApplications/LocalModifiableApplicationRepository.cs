/*
 * Keeps the whole list of ModifiableApplication records as one JSON document in a file under the
 * app data directory. GetAsync reads and deserializes all of it, and SaveAsync serializes the
 * given sequence and replaces the file, both using the injected serializer options.
 */
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using System.Text.Json;

namespace TorleTix.NordeRo.Persistence.ModifiableApplications;

public class LocalModifiableApplicationRepository : ILocalModifiableApplicationRepository
{
    private readonly IAppPaths _appPaths;
    private readonly JsonSerializerOptions _serializerOptions;

    public LocalModifiableApplicationRepository(IAppPaths appPaths, JsonSerializerOptions serializerOptions)
    {
        _appPaths = appPaths;
        _serializerOptions = serializerOptions;
    }

    /// <summary>
    /// The file name is fixed, so each save overwrites the same file that GetAsync reads.
    /// </summary>
    private string FullPath => Path.Combine(_appPaths.DataDirectory, "modifiable_applications.dat");

    public async Task<IReadOnlyCollection<ModifiableApplication>> GetAsync(CancellationToken ct)
    {
        try
        {
            var json = File.ReadAllText(FullPath);
            return JsonSerializer.Deserialize<List<ModifiableApplication>>(json, _serializerOptions);
        }
        catch (FileNotFoundException)
        {
            // A missing file means nothing has been saved yet, so an empty collection is returned;
            // any other read failure propagates to the caller.
            return [];
        }
    }

    public async Task SaveAsync(IEnumerable<ModifiableApplication> modifiableApplications, CancellationToken ct)
    {
        var json = JsonSerializer.Serialize(modifiableApplications, _serializerOptions);
        await File.WriteAllTextAsync(FullPath, json, ct).ConfigureAwait(false);
    }
}
