namespace TorleTix.NordeRo.Application.Desktop;

public interface IMainWindowActivator
{
    /// <summary>
    /// Shows and brings the main window to the front; args are those of the launch that asked for it.
    /// </summary>
    void Activate(string[] args);
}
