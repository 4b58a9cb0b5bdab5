namespace TorleTix.UI.Transitions
{
    /// <summary>
    /// Where the new slide of a <see cref="SlideWipe"/> comes from: it covers the old one moving
    /// toward the named side.
    /// </summary>
    public enum SlideDirection
    {
        CoverLeft,
        CoverRight,
        CoverTop,
        CoverBottom,
    }
}
