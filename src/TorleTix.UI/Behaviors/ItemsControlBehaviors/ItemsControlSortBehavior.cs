/*
 * Sorts an ItemsControl's default collection view by one property and direction, both set through
 * dependency properties. The sort is applied when the control loads and reapplied whenever either
 * property changes after that. Each application first clears the view's existing sort
 * descriptions, and a null direction leaves the view with no sort descriptions.
 */
using Microsoft.Xaml.Behaviors;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TorleTix.UI.Behaviors.ItemsControlBehaviors;

public class ItemsControlSortBehavior : Behavior<ItemsControl>
{
    /// <summary>
    /// Null means no sort: SetSort then only clears the existing descriptions.
    /// </summary>
    public static readonly DependencyProperty ListSortDirectionProperty = DependencyProperty.Register("ListSortDirection", typeof(ListSortDirection?), typeof(ItemsControlSortBehavior), new PropertyMetadata(null, OnListSortDirectionChanged));
    public ListSortDirection? ListSortDirection
    {
        get => (ListSortDirection?)GetValue(ListSortDirectionProperty);
        set => SetValue(ListSortDirectionProperty, value);
    }

    private static void OnListSortDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var behavior = (ItemsControlSortBehavior)d;
        // Before attach or Loaded, changes are skipped, because OnLoaded applies the current values
        // then.
        if (behavior.AssociatedObject?.IsLoaded != true)
        {
            return;
        }
        behavior.SetSort();
    }
    /// <summary>
    /// Property path given to SortDescription. It defaults to an empty string.
    /// </summary>
    public static readonly DependencyProperty SortPropertyNameProperty = DependencyProperty.Register("SortPropertyName", typeof(string), typeof(ItemsControlSortBehavior), new PropertyMetadata(string.Empty, OnSortPropertyNameChanged));
    public string SortPropertyName
    {
        get => (string)GetValue(SortPropertyNameProperty);
        set => SetValue(SortPropertyNameProperty, value);
    }

    private static void OnSortPropertyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var behavior = (ItemsControlSortBehavior)d;
        if (behavior.AssociatedObject?.IsLoaded != true)
        {
            return;
        }
        behavior.SetSort();
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += OnLoaded;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.Loaded -= OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e) => SetSort();

    private void SetSort()
    {
        var collectionView = CollectionViewSource.GetDefaultView(AssociatedObject.ItemsSource);
        // Without an ItemsSource there is no view to sort.
        if (collectionView is null)
        {
            return;
        }
        // Clearing first keeps a single sort key. It replaces any earlier sort on the same default
        // view, including one set by other code sharing that view.
        collectionView.SortDescriptions.Clear();
        if (ListSortDirection is not { } direction)
        {
            return;
        }
        // For example, a SortPropertyName of "Name" with Descending adds one description that
        // orders the items by Name in descending order.
        collectionView.SortDescriptions.Add(new SortDescription(SortPropertyName, direction));
    }
}
