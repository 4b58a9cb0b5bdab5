/*
 * Base record for typed ids wrapping a single value; derived ids inherit value equality and this
 * text form.
 */
namespace TorleTix.NordeRo.Domain._common;

public abstract record BaseValueObjectId<TDerived, TValue>
    where TDerived : BaseValueObjectId<TDerived, TValue>
{
    protected BaseValueObjectId(TValue Value)
    {
        this.Value = Value;
    } // BaseValueObjectId( TValue )


    public TValue Value { get; init; }


    /// <summary>
    /// Sealing stops derived records from generating their own ToString, so every id prints just
    /// its value, or an empty string when the value is null.
    /// </summary>
    public sealed override string ToString()
        => Value?.ToString() ?? string.Empty;
} // BaseValueObjectId<TDerived, TValue>
