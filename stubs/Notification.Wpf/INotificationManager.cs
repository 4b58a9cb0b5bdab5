// Stand-in for Notification.Wpf's INotificationManager (the Notification.Wpf package is not
// served here). The app only registers it in DI; no caller uses a member, so it declares none.
namespace Notification.Wpf;

/// <summary>
/// Shows toast notifications.
/// </summary>
public interface INotificationManager
{
}
