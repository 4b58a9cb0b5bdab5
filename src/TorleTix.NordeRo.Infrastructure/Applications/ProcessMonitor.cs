using System.Diagnostics;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Domain.ModifiableApplications;

namespace TorleTix.NordeRo.Infrastructure.Applications;

/// <summary>
/// Looks the tracked programs up by process name when they are handed over and then every few
/// seconds. Programs are held weakly, so lists the views drop stop being polled; the timer runs
/// only while some are left. The event is raised when a running state has changed.
/// </summary>
internal sealed class ProcessMonitor : IProcessMonitor, IDisposable
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(3);

    private readonly List<WeakReference<ApplicationInfo>> tracked = [];
    private readonly System.Threading.Timer timer;
    private bool disposed;

    public ProcessMonitor()
    {
        timer = new System.Threading.Timer(_ => Refresh());
    }

    public event EventHandler ProcessStatesUpdated;

    public void Track(IEnumerable<ApplicationInfo?> applications)
    {
        lock (tracked)
        {
            // Records compare by value, so an application already tracked is found by reference.
            foreach (var application in applications.OfType<ApplicationInfo>())
            {
                if (!tracked.Any(reference => reference.TryGetTarget(out var known) && ReferenceEquals(known, application)))
                {
                    tracked.Add(new WeakReference<ApplicationInfo>(application));
                }
            }
        }

        Refresh();
    }

    private void Refresh()
    {
        var changed = false;
        lock (tracked)
        {
            tracked.RemoveAll(reference => !reference.TryGetTarget(out _));
            foreach (var reference in tracked)
            {
                if (reference.TryGetTarget(out var application))
                {
                    var isRunning = IsRunning(application.ProcessName);
                    changed |= application.IsRunning != isRunning;
                    application.IsRunning = isRunning;
                }
            }

            if (!disposed)
            {
                timer.Change(tracked.Count > 0 ? Interval : Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            }
        }

        if (changed)
        {
            ProcessStatesUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    private static bool IsRunning(string processName)
    {
        // Process names carry no ".exe"; an empty name matches nothing.
        var name = processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? processName[..^4] : processName;
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        var processes = Process.GetProcessesByName(name);
        foreach (var process in processes)
        {
            process.Dispose();
        }

        return processes.Length > 0;
    }

    public void Dispose()
    {
        // Under the lock, so a running pass cannot re-arm the timer once it is disposed.
        lock (tracked)
        {
            disposed = true;
            timer.Dispose();
        }
    }
}
