/*
 * Entry point that sets the localization culture, lets Velopack handle its install and uninstall
 * hooks, then starts the WPF application.
 */
using System;
using System.Globalization;
using TorleTix.NordeRo.Infrastructure.Applications;
using Velopack;
using WPFLocalizeExtension.Engine;

namespace TorleTix.NordeRo;

internal static class Program
{
    [STAThread]
    public static void Main()
    {
        LocalizeDictionary.Instance.Culture = CultureInfo.CurrentUICulture;

        // Runs before the WPF App is created, so install and uninstall hooks are handled first.
        VelopackApp.Build()
            .OnBeforeUninstallFastCallback(_ =>
            {
                var startupService = new WindowsStartupService();
                // Turns off launching with Windows before uninstall.
                startupService.SetEnabled(false);
            })
            .OnAfterInstallFastCallback(_ =>
            {
                var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Prepares root source settings under the roaming AppData folder on install, then
                // enables launching with Windows.
                RootSourceSettingsInitializer.Initialize(appDataDir);

                var startupService = new WindowsStartupService();
                startupService.SetEnabled(true);
            })
            .Run();

        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
