/*
 * Immutable result pairing the installed file and folder lists with an installation status.
 */
namespace TorleTix.NordeRo.Application.Plugins.Installation;

public sealed record InstallationResult(
    IReadOnlyList<string> InstalledFiles,
    IReadOnlyList<string> InstalledFolders,
    InstallationStatus Status
);
