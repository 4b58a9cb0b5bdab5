using System.Windows;

namespace TorleTix.NordeRo.Licensing.UI.Dialogs;

/// <summary>Creates the sign-in window shown before the hub opens.</summary>
public interface ISignInService
{
    /// <summary>
    /// Creates a sign-in window; its ShowDialog returns true once the user has signed in, and false
    /// or null when it is closed without signing in.
    /// </summary>
    Window CreateWindow();
}
