/*
 * Typed Guid identifier for application groups; it keeps group ids from being confused with other
 * Guid-based ids.
 */
using TorleTix.NordeRo.Domain._common;

namespace TorleTix.NordeRo.Domain.ModifiableApplications;

public record ModifiableApplicationGroupId : BaseValueObjectId<ModifiableApplicationGroupId, Guid>
{
    /// <summary>
    /// Equality comes from the record, so this id never equals a ModifiableApplicationId holding
    /// the same Guid.
    /// </summary>
    public ModifiableApplicationGroupId( Guid Value ) : base( Value )
    {
    } // ModifiableApplicationGroupId( Guid )
} // ModifiableApplicationGroupId
