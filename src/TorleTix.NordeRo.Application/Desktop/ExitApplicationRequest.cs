using MediatR;

namespace TorleTix.NordeRo.Application.Desktop;

/// <summary>
/// Закрыть приложение
/// </summary>
public sealed record ExitApplicationRequest : IRequest;
