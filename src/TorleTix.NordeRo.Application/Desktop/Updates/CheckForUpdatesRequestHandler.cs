using MediatR;
using Microsoft.Extensions.Logging;
using Velopack;

namespace TorleTix.NordeRo.Application.Desktop.Updates;

/// <summary>
/// Checks the release feed through Velopack and downloads a newer version; it is applied when the
/// program restarts.
/// </summary>
internal sealed class CheckForUpdatesRequestHandler(
    UpdateManager updateManager,
    ILogger<CheckForUpdatesRequestHandler> logger) : IRequestHandler<CheckForUpdatesRequest, UpdateCheckResult>
{
    // Handlers are created per request, so the flag that lets one check run at a time is shared.
    private static int _running;

    public async Task<UpdateCheckResult> Handle(CheckForUpdatesRequest request, CancellationToken cancellationToken)
    {
        // A build run outside a Velopack install has no feed to compare with.
        if (!updateManager.IsInstalled)
        {
            return UpdateCheckResult.Unavailable;
        }

        if (Interlocked.Exchange(ref _running, 1) == 1)
        {
            return UpdateCheckResult.AlreadyCheckingOrDownloading;
        }

        try
        {
            var update = await updateManager.CheckForUpdatesAsync().ConfigureAwait(false);
            if (update is null)
            {
                return UpdateCheckResult.Checked;
            }

            await updateManager.DownloadUpdatesAsync(update, cancelToken: cancellationToken).ConfigureAwait(false);
            return UpdateCheckResult.Downloaded;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            logger.LogWarning(exception, "Application update check failed.");
            return UpdateCheckResult.Failed;
        }
        finally
        {
            Volatile.Write(ref _running, 0);
        }
    }
}
