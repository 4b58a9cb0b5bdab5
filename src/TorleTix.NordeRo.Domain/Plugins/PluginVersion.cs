/*
 * Named plugin version with a Guid id, an upload time that Plugin compares, and a lock flag.
 */
using TorleTix.NordeRo.Domain._common;

namespace TorleTix.NordeRo.Domain.Plugins;

public class PluginVersion : BaseNamedEntity<PluginVersionId, Guid>
{
    public DateTimeOffset UploadTime { get; init; }
    public bool IsLocked { get; init; }
} // PluginVersion
