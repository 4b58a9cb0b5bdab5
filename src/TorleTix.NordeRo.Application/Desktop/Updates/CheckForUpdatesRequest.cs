using MediatR;

namespace TorleTix.NordeRo.Application.Desktop.Updates;

/// <summary>
/// Проверить и скачать обновление приложения
/// </summary>
public sealed record CheckForUpdatesRequest : IRequest<UpdateCheckResult>;
