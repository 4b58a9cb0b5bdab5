using TorleTix.NordeRo.Application.Plugins.Dtos;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins;

/// <summary>
/// Records of the plugins installed on this computer, kept per application group.
/// </summary>
public interface ILocalPluginRepository
{
    Task<List<LocalPluginDataDto>> GetAsync(
        List<ModifiableApplicationGroupId> ids,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an installation; an existing record of the plugin is replaced.
    /// </summary>
    Task<LocalPluginDataDto> AddAsync(
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        PluginVersionId pluginVersionId,
        List<string> installedFiles,
        List<string> installedFolders,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the record of an installed plugin with a new version and its files.
    /// </summary>
    Task<LocalPluginDataDto> UpdateAsync(
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        PluginVersionId pluginVersionId,
        List<string> installedFiles,
        List<string> installedFolders,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces only the files and folders of an installed plugin, keeping its version.
    /// </summary>
    Task<LocalPluginDataDto> UpdateFilesAsync(
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        List<string> installedFiles,
        List<string> installedFolders,
        CancellationToken cancellationToken = default);

    Task RemoveAsync(
        ModifiableApplicationGroupId applicationGroupId,
        PluginId pluginId,
        CancellationToken cancellationToken = default);
}
