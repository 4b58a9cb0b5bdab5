using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TorleTix.NordeRo.Infrastructure.DependencyInjection;
using TorleTix.NordeRo.Persistence.DependencyInjection;
using TorleTix.NordeRo.Application.DependencyInjection;
using TorleTix.NordeRo.ViewModels;
using TorleTix.NordeRo.ViewModels.DependencyInjection;
using Notification.Wpf;
using TorleTix.NordeRo.Licensing;
using TorleTix.NordeRo.Licensing.UI;
using TorleTix.NordeRo.Licensing.UI.Dialogs;
using TorleTix.NordeRo.Licensing.UI.ViewModels;
using TorleTix.NordeRo.Application.Desktop;
using TorleTix.UI.Themes.Controls.Base;
using TorleTix.UI.Windows;
using TorleTix.UI.Common.Events.RoutedEvents;
using TorleTix.UI.Common.Extensions;
using TorleTix.UI.Common.Enums;
using TorleTix.UI.Themes.Controls;
using TorleTix.UI.Themes.Controls.Dialogs;
using TorleTix.UI.Themes.Controls.Dialogs.Base;
using TorleTix.UI.Themes.Controls.Dialogs.Tray;
using TorleTix.UI.Themes.Controls.Dialogs.Tray.Base;

namespace TorleTix.NordeRo;

public partial class App : System.Windows.Application
{
    public static IHost Host { get; private set; } = null!;

    /// <summary>
    /// async void: exceptions after the first await surface on the dispatcher rather than to a
    /// caller, and startup continues only once each await completes.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // The app stays alive when all windows are closed.
        // The app only shuts down via the tray Exit button (Shutdown()).
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // The host is built before the instance check because the single-instance service comes
        // from the container. A second copy builds it but never starts it.
        Host = BuildHost();

        // Single-instance guard — second instance exits immediately.
        var singleInstance = Host.Services.GetRequiredService<ISingleInstanceService>();
        singleInstance.Initialize(e.Args);
        if (!singleInstance.IsFirstInstance)
        {
            // With explicit shutdown mode and no window open, only this call ends the process.
            Shutdown();
            return;
        }

        // Authenticate via email sign-in if not already authenticated
        if (!await AuthenticateAsync())
        {
            Shutdown();
            return;
        }

        // Start the host so background services begin.
        await Host.StartAsync();

        var hostWindow = Host.Services.GetRequiredService<BaseHostWindow>();

        // TryFindResource returns null when the key is absent, so the window keeps its default
        // style instead of throwing.
        var themeStyle = System.Windows.Application.Current.TryFindResource("TorleTixTheme.Windows.Soap") as Style;
        if (themeStyle is not null)
            hostWindow.Style = themeStyle;

        hostWindow.Title = "ХАБ";
        hostWindow.IsCloseDialogHostOnClickAway = true;

        hostWindow.Version = typeof(App).Assembly.GetName().Version;
        hostWindow.Content = Host.Services.GetRequiredService<ShellViewModel>();
        hostWindow.Width = 1499;

        // Intercept the X button — hide instead of close so the app stays alive.
        hostWindow.Closing += OnWindowClosing;

        MainWindow = hostWindow;
        hostWindow.Show();
    }

    /// <summary>
    /// Shows the onboarding Sign-In screen if not already authenticated.
    /// Returns true if authenticated (user signed in or already had valid token).
    /// </summary>
    private async Task<bool> AuthenticateAsync()
    {
        var authService = Host.Services.GetRequiredService<TorleTix.NordeRo.Licensing.Authentication.IAuthenticationService>();
        var logger = Host.Services.GetRequiredService<Microsoft.Extensions.Logging.ILogger<App>>();

        // A valid existing session skips the dialog entirely.
        if (await authService.TryRestoreSessionAsync())
        {
            logger.LogInformation("Already authenticated, proceeding to shell");
            return true;
        }

        logger.LogInformation("Not authenticated, showing sign-in dialog");

        // Starts false so closing the dialog with the window's own close button, without signing
        // in, counts as a failed sign-in and the app shuts down.
        var result = false;
        var signInService = Host.Services.GetRequiredService<ISignInService>();
        var window = signInService.CreateWindow();
        window.Title = "Вход в Хаб";
        // Give the tall email/password layout headroom so the "Войти" button isn't cropped.
        window.Height = 560;

        // Center on the primary screen rather than over an owner window.
        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // ShowDialog blocks until the window closes; it returns true only after a successful
        // sign-in.
        result = window.ShowDialog() == true;

        if (result)
        {
            logger.LogInformation("User signed in successfully");
            return true;
        }

        logger.LogInformation("Sign-in dialog closed without authentication");
        return false;
    }

    private IHost BuildHost()
    {
        return Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
            .ConfigureAppConfiguration((context, config) =>
            {
                // The base file is required, so Build throws if it is missing. The
                // environment-specific file is optional and overrides matching keys.
                config.SetBasePath(AppContext.BaseDirectory)
                    .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                    .AddJsonFile($"appsettings.{context.HostingEnvironment.EnvironmentName}.json", optional: true, reloadOnChange: true);
            })
            .ConfigureServices((context, services) =>
            {
                services
                    .AddInfrastructureServices(context.Configuration, context.HostingEnvironment)
                    .AddPersistenceServices(context.Configuration)
                    .AddApplicationServices(context.Configuration)
                    .AddViewModelsServices()
                    .AddSingleton<INotificationManager, NotificationManager>()
                    .AddSingleton<IUiDispatcher, UiDispatcher>()
                    .AddSingleton<IMainWindowActivator, MainWindowActivator>()
                    .AddSingleton<ISignInService>(provider =>
                    {
                        var authService = provider.GetRequiredService<TorleTix.NordeRo.Licensing.Authentication.IAuthenticationService>();
                        return new SignInService(authService);
                    });
            })
            .Build();
    }

    /// <summary>
    /// Because close is always cancelled here, the window can only be hidden. Shutdown is the only
    /// way out.
    /// </summary>
    private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Cancel close and hide to tray so background services keep running.
        e.Cancel = true;
        ((Window)sender).Hide();
    }
}
