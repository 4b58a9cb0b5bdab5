// Stand-in for MaterialDesignThemes.Wpf.Transitions.IZIndexController (the package is not served here).
namespace MaterialDesignThemes.Wpf.Transitions;

/// <summary>
/// Orders slides for drawing.
/// </summary>
public interface IZIndexController
{
    /// <param name="highestToLowest">The slides, topmost first.</param>
    void Stack(params TransitionerSlide[] highestToLowest);
}
