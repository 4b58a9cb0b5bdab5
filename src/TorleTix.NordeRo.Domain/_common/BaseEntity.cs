/*
 * Base classes for entities whose identity is a typed id record. Equality and hashing depend only
 * on Id and the exact runtime type, and the named variant adds a required Name.
 */
namespace TorleTix.NordeRo.Domain._common;

public abstract class BaseEntity<TId, TValue>
    where TId : BaseValueObjectId<TId, TValue>
{
    public required TId Id { get; init; }

    #region Operators

    public override bool Equals(object? obj)
    {
        // The exact runtime type must match, so two different entity classes never compare equal
        // even if their ids match.
        if ((obj == null) ||
            (GetType() != obj.GetType()))
        {
            return false;
        } // if

        var other = (BaseEntity<TId, TValue>)obj;

        // Record value equality on the id compares both its Guid and its id type.
        return Id.Equals(other.Id);
    } // Equals( object? )

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    } // GetHashCode()

    #endregion
} // BaseEntity<TId, TValue>


public abstract class BaseNamedEntity<TId, TValue> : BaseEntity<TId, TValue>
    where TId : BaseValueObjectId<TId, TValue>
{
    public required string Name { get; init; }
} // BaseNamedEntity<TId, TValue>
