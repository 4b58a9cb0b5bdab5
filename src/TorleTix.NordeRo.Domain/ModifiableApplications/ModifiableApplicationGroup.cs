/*
 * Groups applications under a name and Guid id, with a description and Revit settings that start
 * as a fresh default instance.
 */
using TorleTix.NordeRo.Domain._common;

namespace TorleTix.NordeRo.Domain.ModifiableApplications;

public class ModifiableApplicationGroup : BaseNamedEntity<ModifiableApplicationGroupId, Guid>
{
    public string? Description { get; set; }
    /// <summary>
    /// Must be supplied at creation, while Applications starts empty; the two lists are set
    /// independently of each other.
    /// </summary>
    public required List<ModifiableApplicationId> ModifiableApplicationIds { get; set; }
    public List<ModifiableApplication> Applications { get; set; } = [];
    public RevitSettings RevitSettings { get; set; } = new();
} // ModifiableApplicationGroup
