// Stand-in for Microsoft.Xaml.Behaviors.Behavior<T> (the package is not served here).
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// A behavior that can only be attached to a <typeparamref name="T"/>.
/// </summary>
public abstract class Behavior<T> : Behavior
    where T : DependencyObject
{
    protected Behavior() : base(typeof(T))
    {
    }

    /// <summary>
    /// The object this behavior is attached to, or null while detached.
    /// </summary>
    protected new T AssociatedObject => (T)base.AssociatedObject!;
}
