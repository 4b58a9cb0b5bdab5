/*
 * License data for a product group: a required paid flag and an optional expiry time.
 */
namespace TorleTix.NordeRo.Application.ProductGroups.Dtos;

public sealed class ProductGroupLicenseDto
{
    public required bool IsPaid { get; init; }
    public DateTimeOffset? ExpireTime { get; init; }
}
