/*
 * Writes per-version Revit configuration files from a group's Revit settings when INI
 * configuration is enabled. Applications whose name contains "Revit" are picked out, and a 20xx
 * year is pulled from each one's name and version. For each such year, the chosen corporate or
 * personal entries replace matching sections in Revit.ini and the server list overwrites RSN.ini.
 * Sections are rebuilt in an in-memory list of lines and then written back whole.
 */
using System.Text.RegularExpressions;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Infrastructure.Applications;

internal sealed class ApplicationConfigurationService : IApplicationConfigurationService
{
    public int Apply(ModifiableApplicationGroup group)
    {
        // With INI configuration off, nothing is validated or written and zero is returned.
        if (!group.RevitSettings.IsIniConfigurationEnabled)
        {
            return 0;
        }

        RevitSettingsValidation.Validate(group.RevitSettings);
        // The returned count includes matched applications that are later skipped for having no
        // year.
        var applications = group.Applications
            .Where(application => application.Info.Name.Contains("Revit", StringComparison.OrdinalIgnoreCase))
            .ToArray();
        foreach (var application in applications)
        {
            var version = GetVersion(application.Info);
            if (string.IsNullOrWhiteSpace(version))
            {
                continue;
            }

            var settings = group.RevitSettings;
            // Entries are grouped by trimmed section name without regard to case, so "General" and
            // " general" become one override whose name is the first key seen.
            var sections = (settings.IsRevitIniCorporate ? settings.CorporateIniEntries : settings.PersonalIniEntries)
                .GroupBy(entry => entry.Section.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(section => new RevitIniSectionOverride
                {
                    Name = section.Key,
                    Properties = section.Select(entry => new RevitIniPropertyOverride
                    {
                        Name = entry.Property.Trim(),
                        Value = entry.Value
                    }).ToList()
                });
            ApplyIniOverrides(GetRevitIniPath(version), sections);
            ApplyServers(GetRsnIniPath(version), RevitSettingsValidation.GetServers(settings, version));
        }

        return applications.Length;
    }

    private static string GetVersion(ApplicationInfo application)
    {
        // For example, "Autodesk Revit 2024" with version "24.1" yields "2024"; the first
        // standalone 20xx token wins.
        var match = Regex.Match($"{application.Name} {application.Version}", @"\b20\d{2}\b");
        return match.Success ? match.Value : string.Empty;
    }

    private static string GetRevitIniPath(string version) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Autodesk",
        "Revit",
        $"Autodesk Revit {version}",
        "Revit.ini");

    private static string GetRsnIniPath(string version) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "Autodesk",
        $"Revit Server {version}",
        "Config",
        "RSN.ini");

    private static void ApplyIniOverrides(string iniPath, IEnumerable<RevitIniSectionOverride> sections)
    {
        var sectionOverrides = sections
            .Where(section => !string.IsNullOrWhiteSpace(section.Name))
            .ToArray();
        if (sectionOverrides.Length == 0)
        {
            return;
        }

        // The folder may not exist yet for a version that has never run; a missing file starts as
        // an empty line list.
        Directory.CreateDirectory(Path.GetDirectoryName(iniPath)!);
        var lines = File.Exists(iniPath) ? File.ReadAllLines(iniPath).ToList() : [];
        foreach (var section in sectionOverrides)
        {
            ApplySection(lines, section);
        }

        File.WriteAllLines(iniPath, lines);
    }

    private static void ApplySection(List<string> lines, RevitIniSectionOverride section)
    {
        var header = $"[{section.Name.Trim()}]";
        var start = lines.FindIndex(line => string.Equals(line.Trim(), header, StringComparison.OrdinalIgnoreCase));
        if (start < 0)
        {
            // A blank separator goes before a new header unless the file is empty or already ends
            // blank.
            if (lines.Count > 0 && !string.IsNullOrWhiteSpace(lines[^1]))
            {
                lines.Add(string.Empty);
            }

            lines.Add(header);
            start = lines.Count - 1;
        }

        var end = FindSectionEnd(lines, start);
        lines.RemoveRange(start + 1, end - start - 1);
        // Later duplicate headers are removed with their bodies. For example,
        // [A],x=1,[B],y=2,[A],z=3 with A overridden by p=1 becomes [A],p=1,blank,[B],y=2.
        for (var index = lines.Count - 1; index > start; index--)
        {
            if (string.Equals(lines[index].Trim(), header, StringComparison.OrdinalIgnoreCase))
            {
                lines.RemoveRange(index, FindSectionEnd(lines, index) - index);
            }
        }

        // A blank line follows the properties so the next section stays visually separated.
        lines.InsertRange(
            start + 1,
            section.Properties
                .Where(property => !string.IsNullOrWhiteSpace(property.Name))
                .Select(property => $"{property.Name.Trim()}={property.Value ?? string.Empty}")
                .Append(string.Empty));
    }

    private static int FindSectionEnd(IReadOnlyList<string> lines, int start)
    {
        // The next line that trims to [..] ends the section; with none, the end is lines.Count,
        // which also covers a header on the last line.
        return Enumerable.Range(start + 1, lines.Count - start - 1)
            .FirstOrDefault(index =>
            {
                var value = lines[index].Trim();
                return value.StartsWith('[') && value.EndsWith(']');
            }, lines.Count);
    }

    private static void ApplyServers(string path, string[] servers)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The file is replaced entirely, so an empty server array leaves an empty RSN.ini.
        File.WriteAllLines(path, servers);
    }
}
