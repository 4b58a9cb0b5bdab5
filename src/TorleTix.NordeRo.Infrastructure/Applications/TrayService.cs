/*
 * Runs as a hosted service that puts a tray icon, using the default application icon, in the
 * notification area. A left click or the "Открыть" item sends a show-main-window request through
 * MediatR, and the "Выход" item sends an exit request. Creating and disposing the WinForms icon
 * both go through the UI dispatcher. StopAsync disposes the icon.
 */
using System.Drawing;
using System.Windows.Forms;
using TorleTix.NordeRo.Application.Desktop;
using MediatR;
using Microsoft.Extensions.Hosting;

namespace TorleTix.NordeRo.Infrastructure.Applications;

public sealed class TrayService : IHostedService, IDisposable
{
    private readonly IMediator _mediator;
    private readonly IUiDispatcher _dispatcher;

    private NotifyIcon _notifyIcon;

    public TrayService(IMediator mediator, IUiDispatcher dispatcher)
    {
        _mediator = mediator;
        _dispatcher = dispatcher;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _dispatcher.Invoke(CreateTrayIcon);

        return Task.CompletedTask;
    }

    private void CreateTrayIcon()
    {
        _notifyIcon = new NotifyIcon
        {
            Icon = LoadIcon(),
            Text = "NordeRo",
            Visible = true,
            ContextMenuStrip = BuildMenu()
        };

        // Only left clicks act here; right clicks open the attached context menu instead.
        _notifyIcon.MouseClick += async (_, args) =>
        {
            if (args.Button == MouseButtons.Left)
            {
                await _mediator.Send(new ShowMainWindowRequest());
            }
        };
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        Dispose();

        return Task.CompletedTask;
    }

    private ContextMenuStrip BuildMenu()
    {
        var menu = new ContextMenuStrip();

        menu.Items.Add("Открыть", null, async (_, _) =>
        {
            await _mediator.Send(new ShowMainWindowRequest());
        });

        menu.Items.Add(new ToolStripSeparator());

        menu.Items.Add("Выход", null, async (_, _) =>
        {
            await _mediator.Send(new ExitApplicationRequest());
        });

        return menu;
    }

    private static Icon LoadIcon()
    {
        return SystemIcons.Application;
    }

    public void Dispose()
    {
        _dispatcher.Invoke(DisposeTrayIcon);
    }

    /// <summary>
    /// The null check turns repeat calls into no-ops, since StopAsync and the host's own Dispose
    /// can both reach this. Hiding the icon first takes it out of the tray before its resources are
    /// released.
    /// </summary>
    private void DisposeTrayIcon()
    {
        if (_notifyIcon is null)
        {
            return;
        }

        _notifyIcon.Visible = false;
        _notifyIcon.ContextMenuStrip?.Dispose();
        _notifyIcon.Dispose();
        _notifyIcon = null;
    }
}
