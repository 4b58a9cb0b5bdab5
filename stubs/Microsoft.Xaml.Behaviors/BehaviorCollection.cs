// Stand-in for Microsoft.Xaml.Behaviors.BehaviorCollection (the package is not served here).
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// The behaviors of one object: a behavior added is attached to that object, one removed is
/// detached.
/// </summary>
public sealed class BehaviorCollection : FreezableCollection<Behavior>
{
    /// <summary>
    /// The attached behaviors; Reset (Clear) carries no old items, so they are kept here.
    /// </summary>
    private readonly List<Behavior> _attached = [];

    internal BehaviorCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
    }

    /// <summary>
    /// The object the behaviors are attached to.
    /// </summary>
    public DependencyObject? AssociatedObject { get; private set; }

    internal void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
        foreach (var behavior in this)
        {
            behavior.Attach(dependencyObject);
            _attached.Add(behavior);
        }
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (var behavior in _attached.Except(this).ToList())
        {
            behavior.Detach();
            _attached.Remove(behavior);
        }

        if (AssociatedObject is null)
            return;

        foreach (var behavior in this.Except(_attached).ToList())
        {
            behavior.Attach(AssociatedObject);
            _attached.Add(behavior);
        }
    }

    protected override Freezable CreateInstanceCore() => new BehaviorCollection();
}
