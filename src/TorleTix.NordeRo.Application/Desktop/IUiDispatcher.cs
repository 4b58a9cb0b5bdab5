namespace TorleTix.NordeRo.Application.Desktop;

public interface IUiDispatcher
{
    /// <summary>
    /// Runs the action on the UI thread and returns once it has finished.
    /// </summary>
    void Invoke(Action action);
}
