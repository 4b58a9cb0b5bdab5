/*
 * Closes the running WPF application when an exit request is handled through MediatR.
 */
using MediatR;
using System.Windows;

namespace TorleTix.NordeRo.Application.Desktop;

/// <summary>
/// Обработчик запроса на закрытие приложения
/// </summary>
public class ExitApplicationRequestHandler : IRequestHandler<ExitApplicationRequest>
{
    public Task Handle(ExitApplicationRequest request, CancellationToken cancellationToken)
    {
        System.Windows.Application.Current.Shutdown();

        // Shutdown is requested synchronously, so a completed task is returned with no
        // asynchronous work left to await.
        return Task.CompletedTask;
    }
}
