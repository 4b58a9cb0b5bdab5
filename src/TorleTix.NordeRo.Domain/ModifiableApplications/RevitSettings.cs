/*
 * Plain settings holders for Revit configuration: feature toggles, reference ini paths, and
 * parallel personal and corporate lists of server projects and ini entries. Every string defaults
 * to empty and every list to a new empty list, so nothing starts out null.
 */
namespace TorleTix.NordeRo.Domain.ModifiableApplications;

public sealed class RevitSettings
{
    public bool IsIniConfigurationEnabled { get; set; }
    public bool IsRsnCorporate { get; set; }
    public bool IsRevitIniCorporate { get; set; }

    /// <summary>
    /// Empty until assigned, like RsnIniReferencePath below, rather than null.
    /// </summary>
    public string RevitIniReferencePath { get; set; } = string.Empty;
    public string RsnIniReferencePath { get; set; } = string.Empty;

    public List<RevitServerProject> PersonalProjects { get; set; } = [];
    public List<RevitServerProject> CorporateProjects { get; set; } = [];
    public List<RevitIniEntry> PersonalIniEntries { get; set; } = [];
    public List<RevitIniEntry> CorporateIniEntries { get; set; } = [];
} // RevitSettings

/// <summary>
/// One server project row: a selection flag plus project name, version and an address kept as plain
/// text.
/// </summary>
public sealed class RevitServerProject
{
    public bool IsSelected { get; set; }
    public string Project { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string Ip { get; set; } = string.Empty;
} // RevitServerProject

/// <summary>
/// A flat ini setting that carries its section, property and value together in one row.
/// </summary>
public sealed class RevitIniEntry
{
    public string Section { get; set; } = string.Empty;
    public string Property { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
} // RevitIniEntry

/// <summary>
/// Unlike RevitIniEntry, this groups several property name/value pairs under a single section name.
/// </summary>
public sealed class RevitIniSectionOverride
{
    public string Name { get; set; } = string.Empty;
    public List<RevitIniPropertyOverride> Properties { get; set; } = [];
} // RevitIniSectionOverride

public sealed class RevitIniPropertyOverride
{
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
} // RevitIniPropertyOverride
