/*
 * Describes an installed application: identity and location details are fixed at creation, and
 * only the running flag can change later. Launchability depends on whether an executable path was
 * supplied.
 */
namespace TorleTix.NordeRo.Domain.ModifiableApplications;

public record ApplicationInfo
{
    private readonly string _name;
    private readonly string _version;
    private readonly string _publisher;
    private readonly string _installLocation;
    private readonly string _scope;
    private readonly string _registryView;
    /// <summary>
    /// Both optional paths default to empty rather than null, so callers can test them with string
    /// checks without guarding against null first.
    /// </summary>
    private readonly string _executablePath = string.Empty;
    private readonly string _processName = string.Empty;
    private bool _isRunning;


    public required string Name
    {
        get => _name;
        init => _name = value;
    } // Name

    public required string Version
    {
        get => _version;
        init => _version = value;
    } // Version

    public required string Publisher
    {
        get => _publisher;
        init => _publisher = value;
    } // Publisher

    public required string InstallLocation
    {
        get => _installLocation;
        init => _installLocation = value;
    } // InstallLocation

    public required string Scope
    {
        get => _scope;
        init => _scope = value;
    } // Scope

    public required string RegistryView
    {
        get => _registryView;
        init => _registryView = value;
    } // RegistryView

    public string ExecutablePath
    {
        get => _executablePath;
        init => _executablePath = value;
    } // ExecutablePath

    public string ProcessName
    {
        get => _processName;
        init => _processName = value;
    } // ProcessName

    /// <summary>
    /// The only settable member, and part of the record's generated value equality, so two
    /// otherwise identical infos compare unequal once one is marked running.
    /// </summary>
    public bool IsRunning
    {
        get => _isRunning;
        set => _isRunning = value;
    } // IsRunning

    /// <summary>
    /// Whitespace counts as missing: an ExecutablePath of " " gives false, and "C:\\app.exe" gives
    /// true.
    /// </summary>
    public bool CanLaunch => !string.IsNullOrWhiteSpace( ExecutablePath );
} // ApplicationInfo
