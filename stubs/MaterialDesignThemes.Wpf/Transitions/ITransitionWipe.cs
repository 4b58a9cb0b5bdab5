// Stand-in for MaterialDesignThemes.Wpf.Transitions.ITransitionWipe (the package is not served here).
using System.Windows;

namespace MaterialDesignThemes.Wpf.Transitions;

/// <summary>
/// An animation that replaces one slide with another.
/// </summary>
public interface ITransitionWipe
{
    /// <param name="fromSlide">The slide leaving.</param>
    /// <param name="toSlide">The slide arriving.</param>
    /// <param name="origin">The point the transition starts from, relative to the slides.</param>
    /// <param name="zIndexController">Puts the slides in drawing order.</param>
    void Wipe(TransitionerSlide fromSlide, TransitionerSlide toSlide, Point origin, IZIndexController zIndexController);
}
