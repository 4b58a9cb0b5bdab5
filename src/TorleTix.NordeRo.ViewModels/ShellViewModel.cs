/*
 * Drives the main window. On first load it hooks navigation change notifications, shows the home
 * page, and opens a startup dialog that loads remote application groups, offering retry or exit
 * when the remote repository is unavailable. Loaded groups become list items whose sources pair
 * each group with its matching applications, and selecting one navigates to a group page built
 * from that source. Other commands switch pages, open dialogs, toggle the notification center and
 * compose a support e-mail.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.NordeRo.Application.ModifiableApplications.Exceptions;
using TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplicationGroups;
using TorleTix.NordeRo.Application.ModifiableApplications.Queries.GetRemoteApplications;
using TorleTix.NordeRo.Domain.ModifiableApplications;
using TorleTix.UI.Commands;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Extensions;
using TorleTix.UI.Helpers.Attributes;
using TorleTix.UI.Themes.Controls;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace TorleTix.NordeRo.ViewModels;

/// <summary>
/// Each command property below has no initializer and pairs by name with the private method after
/// it, such as OnViewLoadedCommand with OnViewLoaded.
/// </summary>
[AutoRelayCommand]
public class ShellViewModel(
    IServiceProvider serviceProvider,
    IMediator mediator,
    IShellContentNavigationService shellNavigation,
    ISupportDiagnosticsService supportDiagnostics,
    HomeViewModel home,
    PersonalAccountViewModel personalAccount,
    NotificationCenterViewModel notificationCenter,
    TestViewModel test,
    SettingsViewModel settings) : BaseViewModel
{
    /// <summary>
    /// Forwards to the navigation service, so change notification depends on the subscription made
    /// in EnsureNavigationInitialized. Before the view loads, page changes raise nothing for this
    /// property.
    /// </summary>
    public BaseBindableViewModel CurrentViewModel => shellNavigation.CurrentViewModel;
    public PersonalAccountViewModel PersonalAccount => personalAccount;
    public NotificationCenterViewModel NotificationCenter => notificationCenter;

    public bool IsNotificationCenterOpen
    {
        get;
        set => Set(ref field, value);
    }

    /// <summary>
    /// Stays unset until the startup load succeeds, and SelectApplicationGroup reads it, so group
    /// selection requires that load to have finished.
    /// </summary>
    public ReadOnlyObservableCollection<ModifiableApplicationGroupListItemViewModel> ApplicationGroups
    {
        get;
        set => Set(ref field, value);
    }

    public AsyncRelayCommand OnViewLoadedCommand { get; }

    private async Task OnViewLoaded()
    {
        EnsureNavigationInitialized();
        shellNavigation.Reset(home);

        // 1000 microseconds is one millisecond; awaiting it hands control back before the startup
        // dialog is created.
        await Task.Delay(TimeSpan.FromMicroseconds(1000));

        var startupDialog = new UserControl
        {
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
            Content = new LoadingContentViewModel()
        };

        ShowDialogHost(startupDialog);

        await Task.Delay(TimeSpan.FromSeconds(1));

        await LoadApplications(startupDialog);
    }

    /// <summary>
    /// Shared by startup and Retry, it first resets the content to the loading view. On success it
    /// closes the host. On RemoteRepositoryUnavailable it keeps the host open with a
    /// retry-or-cancel dialog. On any other exception it closes the host and shows the message in a
    /// new dialog.
    /// </summary>
    private async Task LoadApplications(UserControl startupDialog)
    {
        startupDialog.Content = new LoadingContentViewModel();

        try
        {
            await LoadApplications();

            CloseDialogHost();
        }
        catch (RemoteRepositoryUnavailable exception)
        {
            startupDialog.Content = CreateRemoteRepositoryUnavailableDialog(startupDialog, exception);
        }
        catch (Exception exception)
        {
            CloseDialogHost();

            await ShowDialogHost($"We are sorry\n{exception.Message}");
        }
    }

    private async Task LoadApplications() =>
        ApplicationGroups = await GetApplicationGroups();

    /// <summary>
    /// Requests the groups and then the applications, one after the other, and builds one list item
    /// per group. Each item's Applications holds the applications whose id is in that group's id
    /// list, in the order the query returned them. For example, with group ids {A, C} and
    /// applications A, B, C, the group gets [A, C]. An application listed by two groups appears in
    /// both.
    /// </summary>
    private async Task<ReadOnlyObservableCollection<ModifiableApplicationGroupListItemViewModel>> GetApplicationGroups()
    {
        var remoteApplicationGroups =
            await mediator.Send(new GetRemoteModifiableApplicationGroupsRequest());

        var installedApplications =
            await mediator.Send(new GetRemoteModifiableApplicationsRequest());

        return remoteApplicationGroups
            .Select(remote =>
            {
                var item = serviceProvider.GetRequiredService<ModifiableApplicationGroupListItemViewModel>();

                item.Source = new ModifiableApplicationGroup
                {
                    Id = remote.Id,
                    Name = remote.Name,
                    Description = remote.Description,
                    ModifiableApplicationIds = remote.ModifiableApplicationIds,
                    Applications =
                        [..installedApplications.Where(application =>
                            remote.ModifiableApplicationIds.Contains(application.Id))]
                };

                return item;
            })
            .ToReadOnlyObservableCollection();
    }

    private Dialog CreateRemoteRepositoryUnavailableDialog(
        UserControl startupDialog,
        RemoteRepositoryUnavailable exception)
    {
        var dialog = new Dialog
        {
            Content = new TextBlock
            {
                Text = $"Не удалось подключиться к API.\n\nПричина: {exception.Message}",
                TextWrapping = System.Windows.TextWrapping.Wrap,
                MaxWidth = 520
            },
            Action = UI.Common.Enums.ActionType.Retry | UI.Common.Enums.ActionType.Cancel,
            ButtonsHorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = UI.Constants.MarginConstants.Normal
        };

        dialog.ActionSelected += OnDialogActionSelected;

        return dialog;

        void OnDialogActionSelected(object? sender, UI.Common.Events.RoutedEvents.ActionSelectedEventArgs args)
        {
            // The handler removes itself on its first call, so one dialog triggers at most one
            // retry or exit. A retry that fails again builds a new dialog with a new handler.
            dialog.ActionSelected -= OnDialogActionSelected;

            _ = HandleRemoteRepositoryUnavailableDialogAction(args.Action, startupDialog);
        }
    }

    private async Task HandleRemoteRepositoryUnavailableDialogAction(
        UI.Common.Enums.ActionType action,
        UserControl startupDialog)
    {
        try
        {
            // Only an action equal to Retry reloads; any other value, Cancel included, closes the
            // host and requests application exit.
            if (action == UI.Common.Enums.ActionType.Retry)
            {
                await LoadApplications(startupDialog);
            }
            else
            {
                CloseDialogHost();

                await mediator.Send(new Application.Desktop.ExitApplicationRequest());
            }
        }
        catch (Exception exception)
        {
            CloseDialogHost();

            await ShowDialogHost($"We are sorry\n{exception.Message}");
        }
    }

    public RelayCommand ShowAllCommand { get; }

    private void ShowAll() =>
        shellNavigation.Reset(home);

    public RelayCommand<ModifiableApplicationGroupId> SelectApplicationGroupCommand { get; }

    /// <summary>
    /// Navigates to a group page that shares the same Source object as the list item. First throws
    /// InvalidOperationException when no loaded group has this id.
    /// </summary>
    private void SelectApplicationGroup(ModifiableApplicationGroupId id)
    {
        var item = ApplicationGroups.First(x => x.Id == id);

        var context = serviceProvider.GetRequiredService<ModifiableApplicationGroupViewModel>();

        context.Source = item.Source;

        shellNavigation.Reset(context);
    }

    public RelayCommand OpenPersonalAccountCommand { get; }

    private void OpenPersonalAccount() =>
        ShowDialogHost(personalAccount);

    public RelayCommand ToggleNotificationCenterCommand { get; }

    private void ToggleNotificationCenter() =>
        IsNotificationCenterOpen = !IsNotificationCenterOpen;

    public RelayCommand OpenNotificationTestCommand { get; }

    private void OpenNotificationTest() =>
        shellNavigation.Reset(test);

    public RelayCommand OpenSettingsCommand { get; }

    private void OpenSettings() =>
        ShowDialogHost(settings);

    public RelayCommand OpenSupportCommand { get; }

    private void OpenSupport()
    {
        var body = string.Join(Environment.NewLine, new[]
        {
            "Опишите проблему:",
            "",
            "Шаги для воспроизведения:",
            "",
            "Ожидаемый и фактический результат:",
            "",
            "--- Диагностические данные ---",
            $"Пользователь: {PersonalAccount.UserName}",
            $"ID пользователя: {PersonalAccount.Subject}",
            supportDiagnostics.GetDiagnostics()
        });

        var mailto = "mailto:dev@helpdesk.example?subject=" + Uri.EscapeDataString("Обращение в поддержку")
                     + "&body=" + Uri.EscapeDataString(body);

        // The whole mailto string is escaped again as one query value: a space already turned into
        // %20 becomes %2520, so the compose page gets the mailto text back after one decoding.
        var mailRuUri = $"https://e.mail.ru/compose/?mailto={Uri.EscapeDataString(mailto)}";

        // UseShellExecute makes the operating system open the URL with its default handler instead
        // of starting it as an executable.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(mailRuUri)
            { UseShellExecute = true });
    }

    /// <summary>
    /// Guards EnsureNavigationInitialized so the change handler is attached once. Without the
    /// guard, every view load would add another subscription and raise duplicate CurrentViewModel
    /// notifications.
    /// </summary>
    private bool _isNavigationInitialized;

    private void EnsureNavigationInitialized()
    {
        if (_isNavigationInitialized) return;
        shellNavigation.CurrentViewModelChanged += OnCurrentViewModelChanged;
        _isNavigationInitialized = true;
    }

    private void OnCurrentViewModelChanged(object? sender, EventArgs e) =>
        OnPropertyChanged(nameof(CurrentViewModel));
}
