/*
 * Holds a plugin's catalog data alongside its local install state. The constructor sets the
 * catalog fields through ApplyRemoteState and then stores the installed version and broken flag.
 * Later catalog refreshes call ApplyRemoteState again without touching install state. Install,
 * Uninstall and the integrity methods change only the local part. UpdateLastAvailableVersion
 * replaces the latest version only when the new one was uploaded later.
 */
using System.Diagnostics.CodeAnalysis;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.NordeRo.Domain._common;

namespace TorleTix.NordeRo.Domain.Plugins;

public sealed class Plugin : BaseEntity<PluginId, Guid>
{
    /// <summary>
    /// Id is a required init member inherited from BaseEntity; this attribute lets callers
    /// construct a Plugin with this constructor alone, without an object initializer.
    /// </summary>
    [SetsRequiredMembers]
    public Plugin(
        PluginId id,
        ModifiableApplicationGroupId applicationGroupId,
        string name,
        string description,
        string instructionUrl,
        byte[] icon,
        bool isFree,
        bool isRequired,
        bool isNew,
        PluginVersion? lastAvailableVersion,
        PluginVersion? installedVersion,
        bool isInstallationBroken )
    {
        ArgumentNullException.ThrowIfNull( id );

        // Set before ApplyRemoteState, so a null id throws before any other field is assigned.
        Id = id;

        // Reusing ApplyRemoteState gives construction the same null checks as a later refresh: a
        // null group id, name, description or icon throws.
        ApplyRemoteState(
            applicationGroupId,
            name,
            description,
            instructionUrl,
            icon,
            isFree,
            isRequired,
            isNew,
            lastAvailableVersion );

        // Local install state is assigned directly; installedVersion may be null, which means the
        // plugin is not installed.
        InstalledVersion = installedVersion;
        IsInstallationBroken = isInstallationBroken;
    } // Plugin( PluginId, ModifiableApplicationGroupId, string, string, string, byte[], bool, bool, bool, PluginVersion?, PluginVersion?, bool )


    public ModifiableApplicationGroupId ApplicationGroupId { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
    public string InstructionUrl { get; private set; }
    public byte[] Icon { get; private set; }
    public bool IsFree { get; private set; }
    public bool IsRequired { get; private set; }
    public bool IsNew { get; private set; }
    public PluginVersion? LastAvailableVersion { get; private set; }

    public PluginVersion? InstalledVersion { get; private set; }
    public bool IsInstallationBroken { get; private set; }


    /// <summary>
    /// Replaces every catalog field at once and leaves InstalledVersion and IsInstallationBroken
    /// alone. Only the group id, name, description and icon are null-checked; instructionUrl and
    /// lastAvailableVersion are stored as given.
    /// </summary>
    public void ApplyRemoteState(
        ModifiableApplicationGroupId applicationGroupId,
        string name,
        string description,
        string instructionUrl,
        byte[] icon,
        bool isFree,
        bool isRequired,
        bool isNew,
        PluginVersion? lastAvailableVersion )
    {
        ArgumentNullException.ThrowIfNull( applicationGroupId );
        ArgumentNullException.ThrowIfNull( name );
        ArgumentNullException.ThrowIfNull( description );
        ArgumentNullException.ThrowIfNull( icon );

        ApplicationGroupId = applicationGroupId;
        Name = name;
        Description = description;
        InstructionUrl = instructionUrl;
        Icon = icon;
        IsFree = isFree;
        IsRequired = isRequired;
        IsNew = isNew;
        LastAvailableVersion = lastAvailableVersion;
    } // ApplyRemoteState( ModifiableApplicationGroupId, string, string, string, byte[], bool, bool, bool, PluginVersion? )

    /// <summary>
    /// Sets only the installed version; a broken flag set earlier stays set until
    /// RestoreInstallationIntegrity or Uninstall clears it.
    /// </summary>
    public void Install( PluginVersion version )
    {
        ArgumentNullException.ThrowIfNull( version );

        InstalledVersion = version;
    } // Install( PluginVersion )

    /// <summary>
    /// Clearing the version also clears the broken flag, so an uninstalled plugin never reads as
    /// broken.
    /// </summary>
    public void Uninstall()
    {
        InstalledVersion = null;
        RestoreInstallationIntegrity();
    } // Uninstall()

    public void MarkInstallationAsBroken()
    {
        IsInstallationBroken = true;
    } // MarkInstallationAsBroken()

    public void RestoreInstallationIntegrity()
    {
        IsInstallationBroken = false;
    } // RestoreInstallationIntegrity()

    /// <summary>
    /// Returns true only when the stored latest version was replaced.
    /// </summary>
    public bool UpdateLastAvailableVersion( PluginVersion version )
    {
        ArgumentNullException.ThrowIfNull( version );

        // With no stored version, the lifted comparison on null yields false, so the new version
        // is accepted. With a stored upload at 10:00, a new one at 09:00 or 10:00 returns false,
        // and one at 11:00 replaces it.
        if ( LastAvailableVersion?.UploadTime >= version.UploadTime )
        {
            return false;
        } // if

        LastAvailableVersion = version;
        return true;
    } // UpdateLastAvailableVersion( PluginVersion ) : bool
} // Plugin
