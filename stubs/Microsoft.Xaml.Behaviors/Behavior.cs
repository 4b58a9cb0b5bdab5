// Stand-in for Microsoft.Xaml.Behaviors.Behavior (the package is not served here). A behavior is Animatable, so it can hold dependency properties,
// bindings and animations of its own, and it is attached to one object at a time.
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Adds behaviour to the object it is attached to through <see cref="Interaction.GetBehaviors"/>.
/// </summary>
public abstract class Behavior : Animatable
{
    private readonly Type _associatedType;
    private DependencyObject? _associatedObject;

    /// <param name="associatedType">The type of object this behavior can be attached to.</param>
    internal Behavior(Type associatedType)
    {
        _associatedType = associatedType;
    }

    /// <summary>
    /// The object this behavior is attached to, or null while detached.
    /// </summary>
    protected DependencyObject? AssociatedObject => _associatedObject;

    /// <summary>
    /// Attaches to <paramref name="dependencyObject"/> and calls <see cref="OnAttached"/>.
    /// </summary>
    /// <exception cref="InvalidOperationException">Already attached to another object, or the object is
    /// not of the associated type.</exception>
    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, _associatedObject))
            return;
        if (_associatedObject is not null)
            throw new InvalidOperationException($"{GetType().Name} is already attached to another object.");
        if (!_associatedType.IsInstanceOfType(dependencyObject))
            throw new InvalidOperationException($"{GetType().Name} can only be attached to {_associatedType.Name}.");

        WritePreamble();
        _associatedObject = dependencyObject;
        WritePostscript();
        OnAttached();
    }

    /// <summary>
    /// Calls <see cref="OnDetaching"/> and detaches; does nothing while detached.
    /// </summary>
    public void Detach()
    {
        if (_associatedObject is null)
            return;

        OnDetaching();
        WritePreamble();
        _associatedObject = null;
        WritePostscript();
    }

    /// <summary>
    /// Called after the behavior is attached; <see cref="AssociatedObject"/> is set.
    /// </summary>
    protected virtual void OnAttached()
    {
    }

    /// <summary>
    /// Called before the behavior is detached; <see cref="AssociatedObject"/> is still set.
    /// </summary>
    protected virtual void OnDetaching()
    {
    }

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
}
