/*
 * Ties a named, Guid-identified application to its optional group, optional install details and an
 * optional PluginPath string.
 */
using TorleTix.NordeRo.Domain._common;

namespace TorleTix.NordeRo.Domain.ModifiableApplications;

public class ModifiableApplication : BaseNamedEntity<ModifiableApplicationId, Guid>
{
    public ModifiableApplicationGroup? Group { get; set; }
    public ApplicationInfo? Info { get; set; }
    public string? PluginPath { get; set; }
} // ModifiableApplication
