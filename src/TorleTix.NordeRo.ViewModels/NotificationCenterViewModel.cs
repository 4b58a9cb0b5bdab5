/*
 * Keeps a newest-first list of notifications and a HasUnreadNotifications flag that follows it.
 * Both AddNotification overloads insert at index 0 through the UI dispatcher. The collection
 * handler attaches a PropertyChanged handler to each added item and detaches it from each removed
 * one, and both collection changes and IsRead changes recompute the flag. MarkAllAsRead runs each
 * unread item's own delayed command, so the flag clears only once those commands finish.
 */
using System.Collections.ObjectModel;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.UI.Common.Args.Message;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Commands;
using TorleTix.UI.Helpers.Attributes;
using TorleTix.UI.Helpers.Factories;
using TorleTix.UI.Themes.Controls;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public sealed class NotificationCenterViewModel :
    BaseViewModel
{
    private readonly IUiDispatcher _uiDispatcher;

    public ObservableCollection<NotificationCenterItemViewModel> Notifications { get; } = [];

    public NotificationCenterViewModel(IUiDispatcher uiDispatcher)
    {
        _uiDispatcher = uiDispatcher;
        // Subscribed in the constructor before any item exists, so every inserted item gets its
        // handler.
        Notifications.CollectionChanged += OnNotificationsCollectionChanged;
    }

    public bool HasUnreadNotifications
    {
        get;
        private set => Set(ref field, value);
    }

    public void AddNotification(MessageArgs args)
    {
        _uiDispatcher.Invoke(() =>
        {
            // The message control is built inside the dispatcher call and stretched to the list's
            // width.
            var message = MessageFactory.Create(args);

            message.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            Notifications.Insert(0, new NotificationCenterItemViewModel()
            {
                Content = message
            });
        });
    }

    public void AddNotification(BaseBindableViewModel viewModel)
    {
        _uiDispatcher.Invoke(() =>
        {
            Notifications.Insert(0, new NotificationCenterItemViewModel()
            {
                Content = viewModel
            });
        });
    }

    public RelayCommand MarkAllAsReadCommand { get; }

    private void MarkAllAsRead()
    {
        // Items already read are skipped. The rest become read asynchronously, each when its own
        // command completes.
        foreach (var notification in Notifications.Where(notification => !notification.IsRead))
        {
            notification.MarkAsReadCommand.Execute(null);
        }
    }

    private void OnNotificationsCollectionChanged(
        object? sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // A Replace change supplies both OldItems and NewItems, so the old item is detached and
        // the new one attached in the same call.
        if (e.OldItems != null)
        {
            foreach (NotificationCenterItemViewModel notification in e.OldItems)
            {
                notification.PropertyChanged -= OnNotificationPropertyChanged;
            }
        }

        if (e.NewItems != null)
        {
            foreach (NotificationCenterItemViewModel notification in e.NewItems)
            {
                notification.PropertyChanged += OnNotificationPropertyChanged;
            }
        }

        UpdateHasUnreadNotifications();
    }

    private void OnNotificationPropertyChanged(
        object? sender,
        System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only IsRead affects the flag, and changes to other properties are ignored.
        if (e.PropertyName == nameof(NotificationCenterItemViewModel.IsRead))
        {
            UpdateHasUnreadNotifications();
        }
    }

    private void UpdateHasUnreadNotifications()
    {
        // False for an empty list. Three items with one unread gives true.
        HasUnreadNotifications =
            Notifications.Any(notification => !notification.IsRead);
    }
}
