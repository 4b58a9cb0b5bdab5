namespace TorleTix.NordeRo.Application.Desktop;

public interface IWindowsStartupService
{
    /// <summary>
    /// Whether the program starts with Windows for the current user.
    /// </summary>
    bool IsEnabled { get; }

    void SetEnabled(bool enabled);
}
