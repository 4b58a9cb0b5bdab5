/*
 * Runs a background loop that checks for application and plugin updates on a timer whose period
 * follows a setting. StartAsync loads the settings, subscribes to interval changes and builds the
 * timer before base.StartAsync launches ExecuteAsync. ExecuteAsync reads the timer once and
 * returns at once if it is null. Each pass sends the application check only while automatic
 * updates are enabled, then sends the plugin check, and a failing check is logged without stopping
 * the loop. The timer field is shared under one lock by startup, the change handler and teardown.
 */
using TorleTix.NordeRo.Application.Desktop.Updates;
using TorleTix.NordeRo.Application.Plugins.Commands.CheckUpdates;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TorleTix.NordeRo.Infrastructure.Applications.Updates;

/// <summary>
/// Background service that periodically checks for application updates. The check interval
/// is read from the update settings and the timer period is updated whenever the setting changes.
/// When automatic updates are disabled a check is skipped but the timer still runs so
/// automatic updates can be re-enabled without restarting.
/// </summary>
public class UpdatePollingService(
    IMediator mediator,
    IUpdateSettingsService updateSettingsService,
    ILogger<UpdatePollingService> logger
) : BackgroundService
{
    private readonly object _timerLock = new();
    /// <summary>
    /// Null before StartAsync and after teardown; ExecuteAsync and the change handler both check
    /// for that.
    /// </summary>
    private PeriodicTimer? _timer;

    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        await updateSettingsService.LoadAsync(cancellationToken).ConfigureAwait(false);

        lock (_timerLock)
        {
            updateSettingsService.UpdateCheckIntervalChanged += OnIntervalChanged;
            // The setting is in minutes, so 15 gives a 00:15:00 period; PeriodicTimer rejects a
            // zero or negative period.
            var interval = TimeSpan.FromMinutes(updateSettingsService.UpdateCheckIntervalMinutes);
            _timer = new PeriodicTimer(interval);
        }

        // Must follow timer creation, because base.StartAsync starts ExecuteAsync, which needs the
        // timer.
        await base.StartAsync(cancellationToken).ConfigureAwait(false);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            PeriodicTimer? timer;
            lock (_timerLock)
            {
                timer = _timer;
            }

            if (timer is null)
            {
                return;
            }

            // The do-while runs the first check right away instead of waiting one full period.
            do
            {
                stoppingToken.ThrowIfCancellationRequested();

                if (updateSettingsService.AutomaticUpdatesEnabled)
                {
                    try
                    {
                        await mediator.Send(new CheckForUpdatesRequest(), stoppingToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        // Shutdown cancellation is rethrown to the outer handler so the loop ends
                        // quietly instead of logging a warning.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "Background application update check failed.");
                    }
                }

                // The plugin update pass reads its own settings, so it runs on every tick.
                try
                {
                    await mediator.Send(new CheckUpdatesRequest(), stoppingToken).ConfigureAwait(false);
                }
                catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                {
                    logger.LogWarning(ex, "Background plugin update check failed.");
                }
            }
            while (await timer.WaitForNextTickAsync(stoppingToken).ConfigureAwait(false));
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
        finally
        {
            DisposeTimer();
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        DisposeTimer();
    }

    /// <summary>
    /// Runs both when the loop ends and on Dispose; a repeat call does nothing more, since the
    /// handler is already removed and the timer is null.
    /// </summary>
    private void DisposeTimer()
    {
        lock (_timerLock)
        {
            updateSettingsService.UpdateCheckIntervalChanged -= OnIntervalChanged;
            _timer?.Dispose();
            _timer = null;
        }
    }

    private void OnIntervalChanged(object? sender, EventArgs args)
    {
        lock (_timerLock)
        {
            var interval = TimeSpan.FromMinutes(updateSettingsService.UpdateCheckIntervalMinutes);
            if (_timer is not null)
            {
                // Assigning Period changes the existing timer in place, so the copy ExecuteAsync
                // holds stays current.
                _timer.Period = interval;
            }
        }
    }
}
