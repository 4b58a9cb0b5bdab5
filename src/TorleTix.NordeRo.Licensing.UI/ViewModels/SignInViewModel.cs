/*
 * Drives the sign-in form. Login and Password setters raise change notifications and re-query the
 * sign-in command, whose guard is also checked by SignInAsync. SignInAsync marks the model busy,
 * calls the authentication service with the trimmed login, turns each exception type into a status
 * and detail text, clears the password, and raises SignedIn only when a user was returned. Dispose
 * cancels the shared lifetime token, so any pending sign-in ends with a cancellation. Register
 * opens a prefilled access-request email in a web mail compose page.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TorleTix.NordeRo.Licensing.Authentication;

namespace TorleTix.NordeRo.Licensing.UI.ViewModels;

/// <summary>Presents the sign-in form.</summary>
public sealed class SignInViewModel : INotifyPropertyChanged, IDisposable
{
    private readonly IAuthenticationService _authenticationService;
    /// <summary>
    /// Every sign-in call gets this token, and Dispose cancels it.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    private readonly SignInCommandImpl _command;
    private bool _disposed;
    private string _login = "";
    private string _password = "";
    private string _statusMessage = "";
    private string _errorDetails = "";
    private bool _isBusy;

    /// <summary>Initializes the view model.</summary>
    public SignInViewModel(IAuthenticationService authenticationService)
    {
        _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        // The command keeps a back-reference, and its CanExecute reads this instance's fields.
        _command = new(this);
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? SignedIn;

    public AuthenticatedUser? User { get; private set; }

    /// <summary>Gets the sign-in command.</summary>
    public ICommand SignInCommand => _command;

    /// <summary>Gets the registration command.</summary>
    public ICommand RegisterCommand => new RegisterCommandImpl(this);

    public string Login
    {
        get => _login;
        set
        {
            _login = value;
            Changed(nameof(Login));
            // Re-querying lets a bound button turn on once both fields hold non-whitespace text.
            _command.Refresh();
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            _password = value;
            Changed(nameof(Password));
            _command.Refresh();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set
        {
            _statusMessage = value;
            Changed(nameof(StatusMessage));
        }
    }

    public string ErrorDetails
    {
        get => _errorDetails;
        private set
        {
            _errorDetails = value;
            Changed(nameof(ErrorDetails));
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            _isBusy = value;
            Changed(nameof(IsBusy));
            // CanEdit is derived from IsBusy, so it needs its own notification.
            Changed(nameof(CanEdit));
            _command.Refresh();
        }
    }

    public bool CanEdit => !IsBusy;

    /// <summary>Signs in with the entered login and raises SignedIn on success.</summary>
    public async Task SignInAsync()
    {
        // This is the same guard the command uses, so a direct call cannot start a second
        // concurrent sign-in or run after Dispose.
        if (!_command.CanExecute(null))
        {
            return;
        }

        IsBusy = true;
        StatusMessage = "";
        ErrorDetails = "";

        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the property setters below
            // raise PropertyChanged on that thread. The password is passed untrimmed.
            User = await _authenticationService
                .SignInAsync(new AuthenticationCredentials(Login.Trim(), Password), _lifetime.Token)
                .ConfigureAwait(true);
        }
        catch (OperationCanceledException ex)
        {
            // This path also runs when Dispose cancels _lifetime during the request.
            StatusMessage = "Время ожидания истекло. Попробуйте войти ещё раз.";
            ErrorDetails = ex.Message;
        }
        catch (HttpRequestException ex)
        {
            StatusMessage = "Не удалось связаться с сервером. Повторите попытку позже.";
            ErrorDetails = ex.Message;
        }
        catch (InvalidOperationException ex)
        {
            // The exception message is shown as is. When Data holds an HttpStatusCode, the details
            // add it, for example 403 gives "HTTP: 403 (Forbidden).".
            StatusMessage = ex.Message;
            ErrorDetails = ex.Data["HttpStatusCode"] is HttpStatusCode status
                ? $"{ex.Message}\nHTTP: {(int)status} ({status})."
                : ex.Message;
        }
        catch (Exception ex)
        {
            StatusMessage = "Не удалось выполнить вход или сохранить сессию. Повторите попытку.";
            ErrorDetails = ex.Message;
        }
        finally
        {
            // The password is cleared on every outcome, so a retry needs it entered again. Its
            // setter also re-queries the command.
            Password = "";
            IsBusy = false;
        }

        // This runs after finally, so IsBusy is already false when handlers run.
        // SignInWindow.OnClosing would cancel a close made while busy.
        if (User is not null)
            SignedIn?.Invoke(this, EventArgs.Empty);
    }

    private void Changed(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    private void Register()
    {
        try
        {
            StatusMessage = "";
            ErrorDetails = "";

            var body = "Добрый день! Предоставьте, пожалуйста, доступ к сервису.";
            const string subject = "Запрос доступа к сервису";
            // The subject and body are escaped as query values. The whole mailto target is then
            // escaped again, as a single parameter of the compose URL.
            var target = "mailto:info@vendor.example" +
                "?subject=" + Uri.EscapeDataString(subject) +
                "&body=" + Uri.EscapeDataString(body);

            // UseShellExecute opens the URL through the shell's default handler instead of trying
            // to run it as an executable.
            Process.Start(new ProcessStartInfo(
                "https://e.mail.ru/compose/?mailto=" + Uri.EscapeDataString(target))
            { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Launch failures are reported through the status fields rather than thrown.
            StatusMessage = "Не удалось открыть письмо для запроса доступа. Повторите попытку.";
            ErrorDetails = ex.Message;
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Setting the flag first makes both commands' CanExecute return false from here on.
        _disposed = true;
        _lifetime.Cancel();
        _lifetime.Dispose();
        // Clearing the password still raises PropertyChanged and CanExecuteChanged after disposal.
        Password = "";
    }

    private sealed class SignInCommandImpl : ICommand
    {
        private readonly SignInViewModel _owner;

        public SignInCommandImpl(SignInViewModel owner) => _owner = owner;

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) =>
            !_owner._disposed &&
            !_owner.IsBusy &&
            !string.IsNullOrWhiteSpace(_owner.Login) &&
            !string.IsNullOrWhiteSpace(_owner.Password);

        /// <summary>
        /// ICommand.Execute is void, so the task is awaited inside an async void method.
        /// SignInAsync catches the service call's exceptions itself.
        /// </summary>
        public async void Execute(object? parameter) => await _owner.SignInAsync();

        public void Refresh() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    private sealed class RegisterCommandImpl : ICommand
    {
        private readonly SignInViewModel _owner;

        public RegisterCommandImpl(SignInViewModel owner) => _owner = owner;

        public event EventHandler? CanExecuteChanged
        {
            // Subscribers are discarded, so bound controls never re-query this command.
            add { }
            remove { }
        }

        public bool CanExecute(object? parameter) => !_owner._disposed;

        public void Execute(object? parameter)
        {
            if (CanExecute(parameter))
            {
                _owner.Register();
            }
        }
    }
}
