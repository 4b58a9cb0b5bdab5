/*
 * Reads the two corporate Revit files and returns their contents only after they parse and pass
 * the same validation as saved settings. Each reader builds a RevitSettings that flags only its
 * own part as corporate and fills only that list, so the validation checks that part alone. Shape
 * errors surface as FormatException; errors from opening the file are not caught and reach the
 * caller unchanged.
 */
using System.Text.Json;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.ModifiableApplications;
using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Infrastructure.Applications;

/// <summary>
/// The projects file is a JSON array of {"Project", "Version", "Ip"} objects; the ini file has
/// "[Section]" headers and "Property=Value" lines, with blank lines and ";" or "#" comments
/// skipped. Both are held to the rules RevitSettingsValidation applies before saving.
/// </summary>
internal sealed class RevitCorporateSettingsReader : IRevitCorporateSettingsReader
{
    /// <summary>
    /// Case-insensitive matching lets keys such as "project" or "IP" bind as well as the exact
    /// casing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public async Task<IReadOnlyList<RevitServerProject>> ReadProjectsAsync(string path)
    {
        List<RevitServerProject?>? projects;
        await using (var stream = File.OpenRead(path))
        {
            try
            {
                // Malformed JSON, or a field of the wrong type, raises JsonException, which is
                // rethrown as FormatException with the original exception kept as the inner one.
                projects = await JsonSerializer.DeserializeAsync<List<RevitServerProject?>>(stream, JsonOptions).ConfigureAwait(false);
            }
            catch (JsonException exception)
            {
                throw new FormatException(ProjectsSchemaMessage, exception);
            }
        }

        // A file holding just "null" gives a null list, and "[null]" gives a null element; both
        // are refused with the same message.
        if (projects is null || projects.Contains(null))
        {
            throw new FormatException(ProjectsSchemaMessage);
        }

        var result = projects.Select(project => project!).ToList();
        RevitSettingsValidation.Validate(new RevitSettings { IsRsnCorporate = true, CorporateProjects = result });
        return result;
    }

    public async Task<IReadOnlyList<RevitIniEntry>> ReadIniAsync(string path)
    {
        var lines = await File.ReadAllLinesAsync(path).ConfigureAwait(false);
        var entries = new List<RevitIniEntry>();
        string? section = null;
        for (var index = 0; index < lines.Length; index++)
        {
            var line = lines[index].Trim();
            if (line.Length == 0 || line.StartsWith(';') || line.StartsWith('#'))
            {
                continue;
            }

            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                // "[ Main ]" gives the section "Main"; each header replaces the previous one for
                // the lines after it.
                section = line[1..^1].Trim();
                continue;
            }

            // Only the first '=' splits, so "Key = a=b" gives Property "Key" and Value " a=b"; the
            // value keeps its inner spaces.
            var separator = line.IndexOf('=');
            if (section is null || separator < 0)
            {
                throw new FormatException(
                    $"Строка {index + 1} корпоративного Revit.ini должна быть секцией «[Секция]» или параметром «Параметр=Значение» внутри секции.");
            }

            entries.Add(new RevitIniEntry
            {
                Section = section,
                Property = line[..separator].Trim(),
                Value = line[(separator + 1)..]
            });
        }

        RevitSettingsValidation.Validate(new RevitSettings { IsRevitIniCorporate = true, CorporateIniEntries = entries });
        return entries;
    }

    private const string ProjectsSchemaMessage =
        "Файл проектов должен быть JSON-массивом объектов с полями «Project», «Version» и «Ip».";
}
