using TorleTix.NordeRo.Licensing.Authentication;
using TorleTix.NordeRo.Licensing.Licenses;
using MediatR;

namespace TorleTix.NordeRo.Application.Licenses.Queries.GetLicenseExpireTime;

/// <summary>
/// Обработчик запроса на получение подписки.
/// </summary>
/// <param name="licenseService">Сервис для работы с лицензией.</param>
public sealed class GetLicenseExpireTimeRequestHandler(
    ILicenseService licenseService) : IRequestHandler<GetLicenseExpireTimeRequest, DateTimeOffset?>
{
    /// <summary>
    /// Обрабатывает запрос на получение подписки по идентификатору.
    /// </summary>
    /// <param name="request">Содержит Id группы продуктов, подписку на которую необходимо получить.</param>
    /// <param name="cancellationToken">Токен для отмены асинхронной операции.</param>
    /// <returns>Задача, которая по завершении работы вернёт дату окончания подписки.</returns>
    public async Task<DateTimeOffset?> Handle(GetLicenseExpireTimeRequest request, CancellationToken cancellationToken)
    {
        // Only the missing-login case is caught; any other failure from the license service
        // propagates.
        try
        {
            return await licenseService.GetProductGroupExpireTimeAsync(
                request.ProductGroupId,
                cancellationToken);
        }
        catch (AuthenticationRequiredException)
        {
            // Null stands for "not authenticated"; a null from the service itself passes through
            // as is, so the two cases cannot be told apart here.
            return null;
        }
    }
}
