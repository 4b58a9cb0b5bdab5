/*
 * Holds one notification entry: content fixed at creation, its creation time, and a read flag that
 * only this class sets.
 */
using TorleTix.UI.Common.Base;
using TorleTix.UI.Commands;
using TorleTix.UI.Helpers.Attributes;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public sealed class NotificationCenterItemViewModel :
    BaseBindableViewModel
{
    public required object Content
    {
        get;
        init;
    }

    /// <summary>
    /// Defaults to the local time at construction unless an initializer sets it.
    /// </summary>
    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.Now;

    public bool IsRead
    {
        get;
        private set
        {
            Set(ref field, value);
        }
    } = false;

    public AsyncRelayCommand MarkAsReadCommand { get; }

    /// <summary>
    /// The flag flips two seconds after the command starts, so bound views and listeners see IsRead
    /// change only after that delay.
    /// </summary>
    private async Task MarkAsRead()
    {
        await Task.Delay(TimeSpan.FromSeconds(2));
        IsRead =
            true;
    }
}
