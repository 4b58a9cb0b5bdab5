using MediatR;

namespace TorleTix.NordeRo.Application.Desktop;

/// <summary>
/// Показать главное окно
/// </summary>
public sealed record ShowMainWindowRequest : IRequest;
