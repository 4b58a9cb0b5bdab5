/*
 * Holds the files and folders still to be deleted for one plugin installation; both lists start
 * empty.
 */
namespace TorleTix.NordeRo.Application.Plugins.Installation;

public sealed class PendingDeletion
{
    public required PluginInstallationKey Key { get; init; }

    public List<string> Files { get; init; } = new();

    public List<string> Folders { get; init; } = new();
}
