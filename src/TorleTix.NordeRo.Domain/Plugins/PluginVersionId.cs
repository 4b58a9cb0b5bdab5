/*
 * Typed Guid identifier for plugin versions, separate from the plugin's own id.
 */
using TorleTix.NordeRo.Domain._common;

namespace TorleTix.NordeRo.Domain.Plugins;

public record PluginVersionId : BaseValueObjectId<PluginVersionId, Guid>
{
    public PluginVersionId( Guid Value ) : base( Value )
    {
    } // PluginVersionId( Guid )
} // PluginVersionId
