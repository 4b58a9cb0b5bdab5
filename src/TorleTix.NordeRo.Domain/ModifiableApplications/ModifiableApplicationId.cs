/*
 * Typed Guid identifier for a single modifiable application, kept distinct from other Guid-based
 * id types.
 */
using TorleTix.NordeRo.Domain._common;

namespace TorleTix.NordeRo.Domain.ModifiableApplications;

public record ModifiableApplicationId : BaseValueObjectId<ModifiableApplicationId, Guid>
{
    public ModifiableApplicationId( Guid Value ) : base( Value )
    {
    } // ModifiableApplicationId( Guid )
} // ModifiableApplicationId
