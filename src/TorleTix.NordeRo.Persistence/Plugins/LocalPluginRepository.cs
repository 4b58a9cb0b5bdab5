/*
 * Records which plugin version is installed in each application group, with the files and folders
 * it installed, as a JSON list in one file under a per-group folder of the data directory. Every
 * public method takes the semaphore, loads the group's list through the private GetAsync, changes
 * it in memory and, for writes, serializes the whole list back over the file. Missing folders and
 * files are created while reading, and a file that fails to parse is moved to a numbered backup
 * and replaced with an empty list. Within a group, records are keyed by plugin id.
 */
using System.Text.Json;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.Plugins;
using TorleTix.NordeRo.Application.Plugins.Dtos;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Persistence.Plugins;

public class LocalPluginRepository : ILocalPluginRepository
{
    private readonly IAppPaths appPaths;
    private readonly JsonSerializerOptions serializerOptions;

    /// <summary>
    /// Every public method reads, changes and rewrites a whole group file, so they run one at a time.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new(1, 1);

    /// <summary>
    /// Every group folder uses this same file name; the folder named after the group id tells the
    /// files apart.
    /// </summary>
    private const string FILE_NAME = "__.dat";

    public LocalPluginRepository(IAppPaths appPaths, JsonSerializerOptions serializerOptions)
    {
        this.appPaths = appPaths;
        this.serializerOptions = serializerOptions;
    }

    public async Task<List<LocalPluginDataDto>> GetAsync(
        List<ModifiableApplicationGroupId> ids,
        CancellationToken cancellationToken = default)
    {
        // The private GetAsync overload does not take the semaphore, so public methods can call it
        // while holding it; SemaphoreSlim is not re-entrant, so one public method calling another
        // would deadlock.
        await this.semaphore.WaitAsync(cancellationToken);
        try
        {
            var records = new List<LocalPluginDataDto>();
            // Groups are read in list order and concatenated; a repeated id reads the same file
            // twice and duplicates its records. Reading can create folders and files as a side
            // effect.
            foreach (var id in ids)
            {
                List<LocalPluginDataDto> groupRecords = await GetAsync(id, cancellationToken);
                records.AddRange(groupRecords);
            }

            return records;
        }
        finally
        {
            this.semaphore.Release();
        }
    }

    /// <summary>
    /// Works as an upsert: a record with the same plugin id is replaced at its current position,
    /// otherwise the new record is appended.
    /// </summary>
    public async Task<LocalPluginDataDto> AddAsync(
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        PluginVersionId pluginVersionId,
        List<string> installedFiles,
        List<string> installedFolders,
        CancellationToken cancellationToken = default)
    {
        await this.semaphore.WaitAsync(cancellationToken);
        try
        {
            List<LocalPluginDataDto> records = await GetAsync(applicationGroupId, cancellationToken);
            var newRecord = new LocalPluginDataDto
            {
                Id = pluginId,
                VersionId = pluginVersionId,
                InstalledFiles = installedFiles,
                InstalledFolders = installedFolders,
            };
        
            LocalPluginDataDto? existingRecord = records.FirstOrDefault(local => local.Id == pluginId);
            if (existingRecord == null)
            {
                records.Add(newRecord);
            }
            else
            {
                int index = records.IndexOf(existingRecord);
                records[index] = newRecord;
            }
        
            string path = Path.Combine(this.appPaths.DataDirectory, applicationGroupId.ToString(), FILE_NAME);
            string json = JsonSerializer.Serialize(records, this.serializerOptions);

            // The whole list is written back, replacing the file's earlier content.
            await File.WriteAllTextAsync(path, json, cancellationToken);
        
            return newRecord;
        }
        finally
        {
            this.semaphore.Release();
        }
    }

    /// <summary>
    /// The plugin must already be recorded: First throws InvalidOperationException when no record
    /// matches, and nothing is written.
    /// </summary>
    public async Task<LocalPluginDataDto> UpdateAsync(
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        PluginVersionId pluginVersionId,
        List<string> installedFiles,
        List<string> installedFolders,
        CancellationToken cancellationToken = default)
    {
        await this.semaphore.WaitAsync(cancellationToken);
        try
        {
            List<LocalPluginDataDto> records = await GetAsync(applicationGroupId, cancellationToken);
            LocalPluginDataDto existingRecord = records.First(local => local.Id == pluginId);
            int index = records.IndexOf(existingRecord);
            var newRecord = new LocalPluginDataDto
            {
                Id = pluginId,
                VersionId = pluginVersionId,
                InstalledFiles = installedFiles,
                InstalledFolders = installedFolders,
            };
            // Replacing at the found index keeps the record's position in the file.
            records[index] = newRecord;
        
            string path = Path.Combine(this.appPaths.DataDirectory, applicationGroupId.ToString(), FILE_NAME);
            string json = JsonSerializer.Serialize(records, this.serializerOptions);
        
            await File.WriteAllTextAsync(path, json, cancellationToken);
        
            return newRecord;
        }
        finally
        {
            this.semaphore.Release();
        }
    }

    /// <summary>
    /// Replaces only the file and folder lists and keeps the stored VersionId; an unknown plugin
    /// raises KeyNotFoundException before any write.
    /// </summary>
    public async Task<LocalPluginDataDto> UpdateFilesAsync(
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        List<string> installedFiles,
        List<string> installedFolders,
        CancellationToken cancellationToken = default)
    {
        await this.semaphore.WaitAsync(cancellationToken);
        try
        {
            List<LocalPluginDataDto> records = await GetAsync(applicationGroupId, cancellationToken);
            LocalPluginDataDto existingRecord = records.FirstOrDefault(local => local.Id == pluginId)
                                                        ?? throw new KeyNotFoundException(
                                                            $"Plugin '{pluginId}' is not installed for application group '{applicationGroupId}'.");

            int index = records.IndexOf(existingRecord);
            var newRecord = new LocalPluginDataDto
            {
                Id = pluginId,
                VersionId = existingRecord.VersionId,
                InstalledFiles = installedFiles,
                InstalledFolders = installedFolders,
            };
            records[index] = newRecord;
        
            string path = Path.Combine(this.appPaths.DataDirectory, applicationGroupId.ToString(), FILE_NAME);
            string json = JsonSerializer.Serialize(records, this.serializerOptions);
        
            await File.WriteAllTextAsync(path, json, cancellationToken);
        
            return newRecord;
        }
        finally
        {
            this.semaphore.Release();
        }
    }

    /// <summary>
    /// Deletes every record with this plugin id; the file is rewritten even when nothing matched,
    /// and removing an absent plugin is not an error.
    /// </summary>
    public async Task RemoveAsync(ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        CancellationToken cancellationToken = default)
    {
        await this.semaphore.WaitAsync(cancellationToken);
        try
        {
            List<LocalPluginDataDto> records = await GetAsync(applicationGroupId, cancellationToken);
            records.RemoveAll(x => x.Id == pluginId);
        
            string path = Path.Combine(this.appPaths.DataDirectory, applicationGroupId.ToString(), FILE_NAME);
            string json = JsonSerializer.Serialize(records, this.serializerOptions);
        
            await File.WriteAllTextAsync(path, json, cancellationToken);
        }
        finally
        {
            this.semaphore.Release();
        }
    }

    /// <summary>
    /// Creates the group folder when it is missing and returns an empty list without creating the
    /// file; a later read or write creates it.
    /// </summary>
    private async Task<List<LocalPluginDataDto>> GetAsync(
        ModifiableApplicationGroupId id,
        CancellationToken cancellationToken = default)
    {
        string directoryPath = Path.Combine(this.appPaths.DataDirectory, id.Value.ToString());
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
            return new List<LocalPluginDataDto>();
        }

        string filePath = Path.Combine(directoryPath, FILE_NAME);
        return await ReadFileAsync(filePath, cancellationToken);
    }

    private async Task<List<LocalPluginDataDto>> ReadFileAsync(string filePath, CancellationToken cancellationToken)
    {
        // A missing file is created with an empty JSON list so later reads find valid content.
        if (!File.Exists(filePath))
        {
            await CreateEmptyFileAsync(filePath, cancellationToken);
            return new List<LocalPluginDataDto>();
        }

        try
        {
            string jsonString = await File.ReadAllTextAsync(filePath, cancellationToken);
            var records = JsonSerializer.Deserialize<List<LocalPluginDataDto>>(jsonString, this.serializerOptions);
            // A file that holds the JSON literal null is treated as empty.
            return records ?? new List<LocalPluginDataDto>();
        }
        catch (JsonException)
        {
            // Unparseable content is kept by moving it to an unused backup name, then an empty
            // list is written so the next read succeeds; I/O errors other than JsonException
            // propagate.
            string backupPath = GetUniqueFileName(filePath);
            File.Move(filePath, backupPath);
            await CreateEmptyFileAsync(filePath, cancellationToken);

            return new List<LocalPluginDataDto>();
        }
    }
    
    /// <summary>
    /// Finds the first unused backup path in the same folder by counting up from 1.
    /// </summary>
    internal static string GetUniqueFileName(string originalFilePath)
    {
        // Throws when the path has no directory part, such as a root path.
        string directory = Path.GetDirectoryName(originalFilePath)
                           ?? throw new InvalidOperationException("Не удалось определить директорию файла.");

        string nameWithoutExtension = Path.GetFileNameWithoutExtension(originalFilePath);
        string extension = Path.GetExtension(originalFilePath);

        int index = 1;
        while (true)
        {
            // For "__.dat" the candidates are "__backup (1).dat", then "__backup (2).dat", and so
            // on until one does not exist.
            string newFileName = $"{nameWithoutExtension}backup ({index}){extension}";
            string fullPath = Path.Combine(directory, newFileName);

            if (!File.Exists(fullPath))
            {
                return fullPath;
            }

            index++;
        }
    }

    private async Task CreateEmptyFileAsync(string filePath, CancellationToken cancellationToken)
    {
        // Writes the serializer's form of an empty list, so the file reads back as zero records.
        string json = JsonSerializer.Serialize(new List<LocalPluginDataDto>(), this.serializerOptions);
        await File.WriteAllTextAsync(filePath, json, cancellationToken);
    }
}
