using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.Desktop;

/// <summary>
/// Reads the corporate Revit files; an invalid file gives a FormatException with text for the user.
/// </summary>
public interface IRevitCorporateSettingsReader
{
    /// <summary>
    /// Projects of a corporate projects JSON file, as a list the caller may change and enumerate again.
    /// </summary>
    Task<IReadOnlyList<RevitServerProject>> ReadProjectsAsync(string path);

    /// <summary>
    /// Entries of a corporate Revit.ini, one per property.
    /// </summary>
    Task<IReadOnlyList<RevitIniEntry>> ReadIniAsync(string path);
}
