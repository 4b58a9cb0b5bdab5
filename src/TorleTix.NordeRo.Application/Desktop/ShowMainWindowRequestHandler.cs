using MediatR;

namespace TorleTix.NordeRo.Application.Desktop;

/// <summary>
/// Обработчик запроса на показ главного окна
/// </summary>
public class ShowMainWindowRequestHandler(
    IUiDispatcher dispatcher,
    IMainWindowActivator activator) : IRequestHandler<ShowMainWindowRequest>
{
    public Task Handle(ShowMainWindowRequest request, CancellationToken cancellationToken)
    {
        // The window belongs to the UI thread, so activation is marshalled there; no launch
        // arguments come with a request from the tray.
        dispatcher.Invoke(() => activator.Activate([]));

        return Task.CompletedTask;
    }
}
