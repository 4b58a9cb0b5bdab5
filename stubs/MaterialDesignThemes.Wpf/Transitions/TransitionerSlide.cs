// Stand-in for MaterialDesignThemes.Wpf.Transitions.TransitionerSlide (the package is not served here).
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf.Transitions;

/// <summary>
/// One slide of a transition: the content a wipe moves in or out.
/// </summary>
public class TransitionerSlide : ContentControl
{
}
