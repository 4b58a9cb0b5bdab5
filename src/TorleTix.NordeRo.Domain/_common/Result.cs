/*
 * Carries an operation's success flag, optional value and optional message.
 */
namespace TorleTix.NordeRo.Domain._common;

public class Result<T>
{
    public bool IsSuccess { get; init; }
    public T? Value { get; init; }
    public string? Message { get; init; }

    /// <summary>
    /// Prints the value only when it succeeded and is non-null, and prints an empty string
    /// otherwise.
    /// </summary>
    public override string ToString()
        => IsSuccess && Value != null ? Value.ToString()! : string.Empty;


    #region Operators

    /// <summary>
    /// Converts to Value without consulting IsSuccess.
    /// </summary>
    public static implicit operator T?( Result<T> result )
        => result.Value;

    #endregion
} // Result<T>
