namespace TorleTix.NordeRo.Application.Desktop;

public interface ISupportDiagnosticsService
{
    /// <summary>
    /// Text describing this computer and program, to paste into a support request.
    /// </summary>
    string GetDiagnostics();
}
