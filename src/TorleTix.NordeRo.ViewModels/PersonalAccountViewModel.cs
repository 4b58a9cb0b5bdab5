/*
 * Backs the personal account view. Profile properties read the authentication service's current
 * user each time they are read and fall back to fixed text when a field or the user is missing.
 * RaiseProfileChanged makes the view re-read them after sign-in and sign-out. The SignInViewModel
 * is owned here and replaced after each sign-out, with one SignedIn subscription kept on the
 * current instance. A DialogHost captured on load has click-away closing turned off while signed
 * out; that setting is restored on the next sign-in, which also refreshes the shared plugin list.
 */
using System.ComponentModel;
using System.Windows.Controls;
using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.UI.ViewModels;
using TorleTix.UI.Common.Base;
using TorleTix.UI.Commands;
using TorleTix.UI.Helpers.Attributes;
using MaterialDesignThemes.Wpf;

namespace TorleTix.NordeRo.ViewModels;

[AutoRelayCommand]
public class PersonalAccountViewModel :
    BaseViewModel,
    IDisposable
{
    private readonly IAuthenticationService _authenticationService;
    private readonly PluginListViewModel _pluginListViewModel;
    /// <summary>
    /// Null until a sign-out records the dialog's setting. After that it holds the value to restore
    /// on sign-in.
    /// </summary>
    private bool? _isCloseOnClickAway;
    private DialogHost? _dialogHost;

    public SignInViewModel SignInViewModel { get; private set; }

    public bool IsSignedIn =>
        _authenticationService.CurrentUser is not null;

    public string UserName =>
        _authenticationService.CurrentUser is { } user
            ? user.UserName ?? "Не указано"
            : "Вход не выполнен";

    /// <summary>
    /// Falls back from display name to user name to a fixed label, so a user with only a user name
    /// shows that name.
    /// </summary>
    public string DisplayName =>
        _authenticationService.CurrentUser is { } user
            ? user.DisplayName ?? user.UserName ?? "Пользователь"
            : "Вход не выполнен";

    public string Email =>
        _authenticationService.CurrentUser is { } user
            ? user.Email ?? "Не указана"
            : "Авторизация обязательна";

    public string Subject =>
        _authenticationService.CurrentUser?.Subject ?? "-";

    public PersonalAccountViewModel(
        IAuthenticationService authenticationService,
        PluginListViewModel pluginListViewModel)
    {
        _authenticationService = authenticationService;
        SignInViewModel = new SignInViewModel(authenticationService);
        SignInViewModel.SignedIn += OnSignedIn;
        _pluginListViewModel = pluginListViewModel;
    }

    public AsyncRelayCommand<DialogHost?> OnLoadedCommand { get; }

    /// <summary>
    /// Only stores the host, which sign-out and sign-in use when it is present.
    /// </summary>
    private Task OnLoaded(DialogHost? dialogHost)
    {
        _dialogHost =
            dialogHost;
        return Task.CompletedTask;
    }

    public AsyncRelayCommand SignOutCommand { get; }

    private async Task SignOut()
    {
        // Profile notifications are raised after the service has signed out, so bound properties
        // show the signed-out text.
        await _authenticationService.SignOutAsync();
        RaiseProfileChanged();
        
        if (_dialogHost is not null)
        {
            // The current setting is recorded before it is disabled, so the dialog cannot be
            // dismissed by clicking outside while signed out.
            _isCloseOnClickAway =
                _dialogHost.CloseOnClickAway;
            _dialogHost.SetCurrentValue(DialogHost.CloseOnClickAwayProperty, false);
        }

        // The old instance is unhooked and disposed before it is replaced, so it can no longer
        // call OnSignedIn. The new one is announced so the view binds to it.
        SignInViewModel.SignedIn -= OnSignedIn;
        SignInViewModel.Dispose();
        SignInViewModel =
            new SignInViewModel(_authenticationService);
        SignInViewModel.SignedIn += OnSignedIn;
        OnPropertyChanged(nameof(SignInViewModel));
    }

    /// <summary>
    /// Handles the SignedIn event as async void. Exceptions from the plugin refresh are caught
    /// below so they do not reach the code that raised the event.
    /// </summary>
    private async void OnSignedIn(
        object? sender,
        EventArgs e)
    {
        // Restored only when a sign-out saved it; otherwise click-away closing is left as it is.
        if (_dialogHost is not null && _isCloseOnClickAway is { } isCloseOnClickAway)
        {
            _dialogHost.SetCurrentValue(DialogHost.CloseOnClickAwayProperty, isCloseOnClickAway);
        }

        RaiseProfileChanged();
        try
        {
            await _pluginListViewModel.RefreshAsync();
        }
        catch
        {
            // Ignore exceptions to prevent breaking the app
        }
    }

    /// <summary>
    /// Detaches and disposes only the current sign-in view model, because earlier ones were already
    /// disposed at sign-out.
    /// </summary>
    public void Dispose()
    {
        SignInViewModel.SignedIn -= OnSignedIn;
        SignInViewModel.Dispose();
    }

    private void RaiseProfileChanged()
    {
        OnPropertyChanged(nameof(IsSignedIn));
        OnPropertyChanged(nameof(DisplayName));
        OnPropertyChanged(nameof(UserName));
        OnPropertyChanged(nameof(Email));
        OnPropertyChanged(nameof(Subject));
    }
}
