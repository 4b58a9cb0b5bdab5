using System.Windows;

namespace TorleTix.UI.Themes.Controls;

public partial class ItemsSelector
{
    /// <summary>
    /// Selects every value. Each change of IsSelected adds the value's items to SelectedItems.
    /// </summary>
    private void OnSelectAllButtonClicked(object sender, RoutedEventArgs e)
    {
        foreach (var item in SelectableItemsSource)
            item.IsSelected = true;
        _selectablePropertyValuesCollectionView?.Refresh();
    }

    /// <summary>
    /// Unselects every value. Each change of IsSelected removes the value's items from
    /// SelectedItems.
    /// </summary>
    private void OnUnselectAllButtonClick(object sender, RoutedEventArgs e)
    {
        foreach (var item in SelectableItemsSource)
            item.IsSelected = false;
        _selectablePropertyValuesCollectionView?.Refresh();
    }
}
