/*
 * Typed Guid identifier for product groups; as a record, it compares equal only to another
 * ProductGroupId.
 */
using TorleTix.NordeRo.Domain._common;

namespace TorleTix.NordeRo.Domain.ProductGroups;

public record ProductGroupId : BaseValueObjectId<ProductGroupId, Guid>
{
    public ProductGroupId( Guid Value ) : base( Value )
    {
    } // ProductGroupId( Guid )
} // ProductGroupId
