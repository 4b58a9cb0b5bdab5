/*
 * Brings the current main window to the foreground: shown if hidden, restored if minimized, then
 * activated.
 */
using TorleTix.NordeRo.Application.Desktop;
using System.Windows;
using TorleTix.UI.Themes.Controls.Base;

namespace TorleTix.NordeRo;

public class MainWindowActivator : IMainWindowActivator
{
    public void Activate(string[] args)
    {
        // Returns silently when there is no main window or it is not a BaseHostWindow.
        if (System.Windows.Application.Current.MainWindow is not BaseHostWindow window) return;

        if (!window.IsVisible)
        {
            window.Show();
        }

        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        window.Activate();
    }
}
