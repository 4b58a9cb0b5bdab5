// Stand-in for Notification.Wpf's NotificationManager (the Notification.Wpf package is not served
// here). The app only registers it in DI, so it only has to be constructible.
namespace Notification.Wpf;

/// <summary>
/// Default <see cref="INotificationManager"/>.
/// </summary>
public class NotificationManager : INotificationManager
{
}
