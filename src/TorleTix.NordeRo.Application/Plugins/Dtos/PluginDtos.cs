using System.Collections.Generic;

using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.Plugins.Dtos;

/// <summary>
/// View of a locally installed plugin.
/// </summary>
public class LocalPluginDataDto
{
    /// <summary>
    /// Gets the plugin id this row tracks.
    /// </summary>
    public required PluginId Id { get; init; }

    /// <summary>
    /// Gets the installed plugin version.
    /// </summary>
    public required PluginVersionId VersionId { get; init; }

    /// <summary>
    /// Gets the installed file paths.
    /// </summary>
    public List<string> InstalledFiles { get; init; } = new();

    /// <summary>
    /// Gets the installed folder paths.
    /// </summary>
    public List<string> InstalledFolders { get; init; } = new();
}

/// <summary>
/// View of a remote plugin metadata record.
/// </summary>
public class RemotePluginDto
{
    /// <summary>
    /// Gets the owning ApplicationGroup id.
    /// </summary>
    public required ModifiableApplicationGroupId ApplicationGroupId { get; init; }

    /// <summary>
    /// Gets the marketplace plugin id.
    /// </summary>
    public required PluginId Id { get; init; }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the description.
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// Gets a value indicating whether the plugin is free.
    /// </summary>
    public required bool IsFree { get; init; }

    /// <summary>
    /// Gets a value indicating whether the plugin is required.
    /// </summary>
    public required bool IsRequired { get; init; }

    /// <summary>
    /// Gets the optional instruction URL.
    /// </summary>
    public string? InstructionUrl { get; init; }

    /// <summary>
    /// Gets a value indicating whether the plugin is new.
    /// </summary>
    public required bool IsNew { get; init; }
}

/// <summary>
/// Marketplace card with LastActiveVersion and Icon included.
/// </summary>
public class RemotePluginWithLastActiveVersionDto
{
    /// <summary>
    /// Gets the marketplace plugin id.
    /// </summary>
    public required PluginId Id { get; init; }

    /// <summary>
    /// Gets the owning ApplicationGroup id.
    /// </summary>
    public required ModifiableApplicationGroupId ApplicationGroupId { get; init; }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the description.
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// Gets the optional instruction URL.
    /// </summary>
    public string? InstructionUrl { get; init; }

    /// <summary>
    /// Gets the plugin icon bytes.
    /// </summary>
    public required byte[] Icon { get; init; }

    /// <summary>
    /// Gets a value indicating whether the plugin is free.
    /// </summary>
    public required bool IsFree { get; init; }

    /// <summary>
    /// Gets a value indicating whether the plugin is required.
    /// </summary>
    public required bool IsRequired { get; init; }

    /// <summary>
    /// Gets a value indicating whether the plugin is new.
    /// </summary>
    public required bool IsNew { get; init; }

    /// <summary>
    /// Gets the currently active marketplace version.
    /// </summary>
    public required PluginVersion LastActiveVersion { get; init; }
}
