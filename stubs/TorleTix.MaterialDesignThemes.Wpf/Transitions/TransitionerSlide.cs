// Stand-in for MaterialDesignThemes.Wpf.Transitions.TransitionerSlide, renamed
// TorleTix.MaterialDesignThemes.Wpf (the package is not served here).
using System.Windows.Controls;

namespace TorleTix.MaterialDesignThemes.Wpf.Transitions;

/// <summary>
/// One slide of a transition: the content a wipe moves in or out.
/// </summary>
public class TransitionerSlide : ContentControl
{
}
