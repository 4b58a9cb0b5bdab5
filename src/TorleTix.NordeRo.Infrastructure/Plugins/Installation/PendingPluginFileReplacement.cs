namespace TorleTix.NordeRo.Infrastructure.Plugins.Installation;

/// <summary>
/// One staged file waiting to be copied over its destination. Id names the staged file and its
/// backup inside the operation folder.
/// </summary>
public sealed record PendingPluginFileReplacement(
    string Id,
    string SourcePath,
    string DestinationPath);
