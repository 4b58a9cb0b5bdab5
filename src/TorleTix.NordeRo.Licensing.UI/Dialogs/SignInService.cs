using System;
using System.Windows;
using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.UI.ViewModels;
using TorleTix.NordeRo.Licensing.UI.Views;

namespace TorleTix.NordeRo.Licensing.UI.Dialogs;

/// <summary>Creates the modal <see cref="SignInWindow"/> over a new <see cref="SignInViewModel"/>.</summary>
public sealed class SignInService : ISignInService
{
    private readonly IAuthenticationService _authenticationService;

    public SignInService(IAuthenticationService authenticationService)
    {
        _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
    }

    public Window CreateWindow()
    {
        var viewModel = new SignInViewModel(_authenticationService);
        var window = new SignInWindow(viewModel);
        // Each window gets its own view model, which is disposed once the window has closed.
        window.Closed += (_, _) => viewModel.Dispose();
        return window;
    }
}
