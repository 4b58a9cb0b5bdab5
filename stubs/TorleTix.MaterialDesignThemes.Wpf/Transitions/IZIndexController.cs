// Stand-in for MaterialDesignThemes.Wpf.Transitions.IZIndexController, renamed
// TorleTix.MaterialDesignThemes.Wpf (the package is not served here).
namespace TorleTix.MaterialDesignThemes.Wpf.Transitions;

/// <summary>
/// Orders slides for drawing.
/// </summary>
public interface IZIndexController
{
    /// <param name="highestToLowest">The slides, topmost first.</param>
    void Stack(params TransitionerSlide[] highestToLowest);
}
