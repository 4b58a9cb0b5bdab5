using TorleTix.NordeRo.Application.Licenses.Dtos;
using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.Licenses;
using MediatR;

namespace TorleTix.NordeRo.Application.Licenses.Queries.GetLicense;

/// <summary>
/// Обработчик запроса на получение подписки
/// </summary>
public class GetLicenseRequestHandler : IRequestHandler<GetLicenseRequest, LicenseDto?>
{
    private ILicenseService _licenseService;

    public GetLicenseRequestHandler(ILicenseService licenseService)
    {
        _licenseService = licenseService;
    }

    /// <summary>
    /// Обрабатывает запрос на получение подписки по идентификатору.
    /// </summary>
    /// <param name="request">Объект запроса GetLicenseRequest.
    /// Содержит Id группы продуктов, подписку на которую необходимо получить.</param>
    /// <param name="cancellationToken">Токен для отмены асинхронной операции.</param>
    /// <returns>
    /// задача, которая по завершении работы вернёт объект LicenseDto с информацией о подписке.
    /// </returns>
    public async Task<LicenseDto?> Handle(GetLicenseRequest request, CancellationToken cancellationToken)
    {
        // The license check is wrapped so that a missing login does not surface as an exception to
        // the caller.
        try
        {
            return new LicenseDto
            {
                HasAccess = await _licenseService.HasProductGroupAccessAsync(
                    request.ProductGroupId,
                    cancellationToken)
            };
        }
        catch (AuthenticationRequiredException)
        {
            // Null means "not authenticated", unlike a dto with HasAccess set to false, which
            // means the user is signed in but has no subscription for the group.
            return null;
        }
    }
}
