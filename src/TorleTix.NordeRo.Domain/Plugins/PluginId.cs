/*
 * Typed Guid identifier that keeps plugin ids apart from other id types.
 */
using TorleTix.NordeRo.Domain._common;

namespace TorleTix.NordeRo.Domain.Plugins;

public record PluginId : BaseValueObjectId<PluginId, Guid>
{
    public PluginId( Guid Value ) : base( Value )
    {
    } // PluginId( Guid )
} // PluginId
