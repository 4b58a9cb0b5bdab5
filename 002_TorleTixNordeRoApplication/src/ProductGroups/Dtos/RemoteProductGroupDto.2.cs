namespace TorleTix.NordeRo.Application.ProductGroups.Dtos;

/// <summary>
/// Represents a product group returned by endpoint
/// </summary>
public class RemoteProductGroupDto
{
    /// <summary>
    /// Identifier of the group.
    /// </summary>
    public string Id { get; set; }
}
