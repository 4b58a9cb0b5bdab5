using MediatR;

namespace TorleTix.NordeRo.Application.Licenses.Queries.GetLicenseExpireTime;

/// <summary>
/// Запрос на получение даты окончания подписки на группу продуктов.
/// </summary>
public sealed record GetLicenseExpireTimeRequest(Guid ProductGroupId) : IRequest<DateTimeOffset?>;
