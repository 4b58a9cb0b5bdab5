/*
 * Holds a license's state: the free and access flags are fixed when the object is created, and
 * HasAccess must be given then.
 */
namespace TorleTix.NordeRo.Domain.Licenses;

public record LicenseInfo
{
    private readonly bool _isFree;
    private readonly bool _hasAccess;
    private DateTimeOffset? _expireTime;


    public bool IsFree
    {
        get => _isFree;
        init => _isFree = value;
    } // IsFree

    public required bool HasAccess
    {
        get => _hasAccess;
        init => _hasAccess = value;
    } // HasAccess

    /// <summary>
    /// Unlike the two flags, the expiry can be changed after creation; it stays null unless it is
    /// set.
    /// </summary>
    public DateTimeOffset? ExpireTime
    {
        get => _expireTime;
        set => _expireTime = value;
    } // ExpireTime
} // LicenseInfo
