using TorleTix.NordeRo.Domain.Licenses;

namespace TorleTix.NordeRo.Application.Licenses.Dtos;

/// <summary>
/// Подписка
/// </summary>
public class LicenseDto
{
    /// <summary>
    /// Есть подписка на продукт или нет
    /// </summary>
    public required bool HasAccess { get; init; }
}
