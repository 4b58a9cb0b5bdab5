// Stand-in for Microsoft.Xaml.Behaviors.Interaction (the package is not served here).
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Holds the behaviors of any object as an attached collection; in XAML,
/// &lt;b:Interaction.Behaviors&gt; adds to it.
/// </summary>
public static class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

    /// <summary>
    /// The behaviors of <paramref name="obj"/>, created and attached to it on first use.
    /// </summary>
    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        if (obj.GetValue(BehaviorsProperty) is BehaviorCollection behaviors)
            return behaviors;

        behaviors = new BehaviorCollection();
        obj.SetValue(BehaviorsProperty, behaviors);
        behaviors.Attach(obj);
        return behaviors;
    }
}
