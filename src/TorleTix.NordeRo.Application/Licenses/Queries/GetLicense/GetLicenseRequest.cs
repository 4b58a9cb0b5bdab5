using TorleTix.NordeRo.Application.Licenses.Dtos;
using MediatR;

namespace TorleTix.NordeRo.Application.Licenses.Queries.GetLicense;

/// <summary>
/// Запрос на получение подписки на группу продуктов; null в ответе значит, что вход не выполнен.
/// </summary>
public sealed record GetLicenseRequest(Guid ProductGroupId) : IRequest<LicenseDto?>;
