namespace TorleTix.NordeRo.Application.Plugins.Download;

/// <summary>
/// Why a plugin download failed.
/// </summary>
public enum DownloadFailureReason
{
    /// <summary>
    /// The server could not be reached or the connection broke.
    /// </summary>
    Network = 0,

    /// <summary>
    /// The download took longer than allowed.
    /// </summary>
    Timeout = 1,

    /// <summary>
    /// The server refused the request (401 or 403).
    /// </summary>
    AccessDenied = 2,

    /// <summary>
    /// The server has no package for this plugin version (404).
    /// </summary>
    NotFound = 3,

    /// <summary>
    /// The server answered with another unsuccessful status.
    /// </summary>
    ServerError = 4,

    /// <summary>
    /// The package could not be saved on this computer.
    /// </summary>
    Storage = 5
}
