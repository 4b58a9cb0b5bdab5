/*
 * Wraps one ModifiableApplication as a list row, reading id, name, version, launchability and
 * running state from Source.Info, with empty or false defaults when Source or Info is null.
 */
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.UI.Common.Base;

namespace TorleTix.NordeRo.ViewModels;

public class ModifiableApplicationListItemViewModel : BaseViewModel
{
    public ModifiableApplication? Source
    {
        get;
        set => Set(ref field, value);
    }

    /// <summary>
    /// Unlike the other members, Id has no null fallback and needs Source to be set.
    /// </summary>
    public ModifiableApplicationId Id =>
        Source!.Id;

    public string? Name =>
        Source?.Info?.Name;

    public string Version =>
        Source?.Info?.Version ??
        string.Empty;

    public bool IsRunning
    {
        get;
        set => Set(ref field, value);
    }

    public string ProcessState =>
        IsRunning ? "Запущен" : "Не запущен";

    public bool CanLaunch =>
        Source?.Info?.CanLaunch ?? false;

    /// <summary>
    /// IsRunning is a stored copy that changes only when this runs, and ProcessState is computed,
    /// so its change notification is raised by hand here.
    /// </summary>
    public void RefreshProcessState()
    {
        this.IsRunning =
            Source?.Info?.IsRunning ?? false;
        this.OnPropertyChanged(nameof(ProcessState));
    }
}
