namespace TorleTix.NordeRo.Application.Desktop.Updates;

/// <summary>
/// Outcome of one application update check.
/// </summary>
public enum UpdateCheckResult
{
    /// <summary>
    /// Checked; the installed version is the latest.
    /// </summary>
    Checked = 0,

    /// <summary>
    /// A newer version was found and downloaded.
    /// </summary>
    Downloaded = 1,

    /// <summary>
    /// Updates cannot be checked here: the program is not installed and not in test mode.
    /// </summary>
    Unavailable = 2,

    /// <summary>
    /// Another check or download is still running.
    /// </summary>
    AlreadyCheckingOrDownloading = 3,

    /// <summary>
    /// The check or the download failed.
    /// </summary>
    Failed = 4
}
