using System.Text.RegularExpressions;
using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Application.ModifiableApplications;

/// <summary>
/// Checks Revit settings before they are saved or applied, and picks the Revit Server addresses
/// for RSN.ini. Only the project list and the ini list chosen by the corporate switches are used,
/// so only those are checked. Messages are meant for the user.
/// </summary>
public static class RevitSettingsValidation
{
    /// <summary>
    /// Throws a FormatException naming the first invalid row.
    /// </summary>
    public static void Validate(RevitSettings settings)
    {
        foreach (var project in GetProjects(settings))
        {
            var name = project.Project.Trim();
            if (name.Length == 0)
            {
                throw new FormatException("Укажите название каждого проекта Revit Server.");
            }

            // The version is matched against the four-digit year of an installed Revit.
            if (!Regex.IsMatch(project.Version.Trim(), @"^20\d{2}$"))
            {
                throw new FormatException($"Версия проекта «{name}» должна быть годом Revit, например 2024.");
            }

            if (Uri.CheckHostName(project.Ip.Trim()) == UriHostNameType.Unknown)
            {
                throw new FormatException($"Адрес сервера проекта «{name}» должен быть IP-адресом или именем компьютера.");
            }
        }

        var entries = settings.IsRevitIniCorporate ? settings.CorporateIniEntries : settings.PersonalIniEntries;
        foreach (var entry in entries)
        {
            var section = entry.Section.Trim();
            var property = entry.Property.Trim();
            if (section.Length == 0 || property.Length == 0)
            {
                throw new FormatException("Укажите секцию и параметр каждой настройки Revit.ini.");
            }

            // Brackets, "=" and line breaks would change the structure of the written ini file.
            if (section.IndexOfAny(['[', ']', '\r', '\n']) >= 0)
            {
                throw new FormatException($"Секция «{section}» не должна содержать квадратные скобки и переносы строк.");
            }

            if (property.IndexOfAny(['=', '\r', '\n']) >= 0)
            {
                throw new FormatException($"Параметр «{property}» не должен содержать знак «=» и переносы строк.");
            }

            if (entry.Value?.IndexOfAny(['\r', '\n']) >= 0)
            {
                throw new FormatException($"Значение параметра «{property}» должно занимать одну строку.");
            }
        }
    }

    /// <summary>
    /// The RSN.ini lines for one Revit year: addresses of the selected projects of that version,
    /// each once.
    /// </summary>
    public static string[] GetServers(RevitSettings settings, string year)
    {
        return GetProjects(settings)
            .Where(project => project.IsSelected && project.Version.Trim() == year)
            .Select(project => project.Ip.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static List<RevitServerProject> GetProjects(RevitSettings settings) =>
        settings.IsRsnCorporate ? settings.CorporateProjects : settings.PersonalProjects;
}
