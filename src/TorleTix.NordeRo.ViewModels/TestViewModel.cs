/*
 * Offers commands that each post one fixed sample message to the shared notification center, so
 * the notification display can be tried without real plugin events.
 */
using TorleTix.UI.Commands;
using TorleTix.UI.Common.Args.Message;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Common.Enums;
using TorleTix.UI.Helpers.Attributes;

namespace TorleTix.NordeRo.ViewModels;

/// <summary>
/// As in ShellViewModel, each command property pairs by name with the private method that follows
/// it.
/// </summary>
[AutoRelayCommand]
public sealed class TestViewModel(NotificationCenterViewModel notificationCenter) : BaseViewModel
{
    public RelayCommand AddPluginInstalledNotificationCommand { get; }

    private void AddPluginInstalledNotification() =>
        AddNotification("Тестовый плагин успешно установлен.");

    public RelayCommand AddPluginRemovedNotificationCommand { get; }

    private void AddPluginRemovedNotification() =>
        AddNotification("Тестовый плагин удалён.");

    public RelayCommand AddPluginUpdatedNotificationCommand { get; }

    private void AddPluginUpdatedNotification() =>
        AddNotification("Тестовый плагин успешно обновлён до версии 2.0.0.");

    public RelayCommand AddPluginInstallationBrokenNotificationCommand { get; }

    /// <summary>
    /// Only this sample sets MessageType to Error, the same type the broken-installation handler
    /// uses; the other samples go through AddNotification.
    /// </summary>
    private void AddPluginInstallationBrokenNotification() =>
        notificationCenter.AddNotification(new MessageArgs
        {
            MessageType = MessageType.Error,
            Text = "Не удалось установить тестовый плагин."
        });

    public RelayCommand AddPluginVersionAvailableNotificationCommand { get; }

    private void AddPluginVersionAvailableNotification() =>
        AddNotification("Для тестового плагина доступна версия 2.0.0.");

    /// <summary>
    /// Leaves MessageType unset, so these messages carry whatever default MessageArgs gives it.
    /// </summary>
    private void AddNotification(string text) =>
        notificationCenter.AddNotification(new MessageArgs
        {
            Text = text
        });
}
