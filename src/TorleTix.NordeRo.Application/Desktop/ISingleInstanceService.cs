namespace TorleTix.NordeRo.Application.Desktop;

public interface ISingleInstanceService
{
    /// <summary>
    /// Set by Initialize: false when another copy of the program is already running.
    /// </summary>
    bool IsFirstInstance { get; }

    void Initialize(string[] args);
}
