using TorleTix.NordeRo.Domain.ProductGroups;
using TorleTix.NordeRo.Domain.Plugins;

namespace TorleTix.NordeRo.Application.ProductGroups.Dtos;

/// <summary>
/// Represents a product group returned by endpoint
/// </summary>
public class RemoteProductGroupDto
{
    /// <summary>
    /// Identifier of the group.
    /// </summary>
    public required ProductGroupId Id { get; init; }
    public required string Name { get; init; }
    public required decimal Price { get; init; }
    public required string CurrencyCode { get; init; }
    public required string PurchaseUrl { get; init; }
    public required string Description { get; init; }
    public required List<PluginId> PluginIds { get; init; }
    /// <summary>
    /// The only optional member; every required member must be set when the object is created.
    /// </summary>
    public ProductGroupLicenseDto? License { get; init; }
}
