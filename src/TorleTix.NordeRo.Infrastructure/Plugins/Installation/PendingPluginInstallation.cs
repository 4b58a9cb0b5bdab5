using TorleTix.NordeRo.Application.Plugins.Installation;

namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

/// <summary>
/// One plugin installation staged under its operation id: files to place, then old files and
/// empty folders to delete. Stored in the pending queue as JSON.
/// </summary>
public sealed class PendingPluginInstallation
{
    public required string Id { get; init; }

    public required PluginInstallationKey Key { get; init; }

    public IReadOnlyList<PendingPluginFileReplacement> Files { get; init; } = [];

    public IReadOnlyList<string> FilesToDelete { get; init; } = [];

    public IReadOnlyList<string> FoldersToDelete { get; init; } = [];
}
