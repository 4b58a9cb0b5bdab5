/*
 * Replaces a DataGrid's built-in column sorting with sorting done by a bound TreeGridModel. Each
 * header click toggles the column's direction and passes the column's sort member path and
 * direction to the model's Sort. The event is then marked handled so the grid does not sort its
 * own view.
 */
using TorleTix.UI.Components;

using Microsoft.Xaml.Behaviors;

using System.Windows;
using System.Windows.Controls;

namespace TorleTix.UI.Behaviors.DataGridBehaviors;

public class NestedDataGridSortBehavior : Behavior<DataGrid>
{
    public static readonly DependencyProperty TreeGridModelProperty = DependencyProperty.Register("TreeGridModel", typeof(TreeGridModel), typeof(NestedDataGridSortBehavior), new PropertyMetadata(null));

    public TreeGridModel TreeGridModel
    {
        get => (TreeGridModel)GetValue(TreeGridModelProperty);
        set => SetValue(TreeGridModelProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Sorting += OnSorting;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.Sorting -= OnSorting;
    }

    private void OnSorting(object sender, DataGridSortingEventArgs e)
    {
        if (AssociatedObject.ItemsSource is null)
        {
            return;
        }
        // An unsorted or descending column becomes ascending, and only an ascending one becomes
        // descending, so repeated clicks cycle ascending, descending, ascending.
        var direction = e.Column.SortDirection is null or not System.ComponentModel.ListSortDirection.Ascending ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending;
        e.Column.SortDirection = direction;
        // TreeGridModel must be bound once an ItemsSource exists. The column's SortMemberPath is
        // handed on as it is.
        TreeGridModel.Sort(e.Column.SortMemberPath!, direction);
        e.Handled = true;
    }
}
