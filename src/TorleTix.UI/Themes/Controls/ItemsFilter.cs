/*
 * Filters a collection down to the items chosen in an embedded ItemsSelector part. When that part
 * raises Selected, the default collection view of ItemsSource gets a predicate that keeps only the
 * chosen items, and the view is refreshed. A bubbling Filtered event is then raised, which
 * FilterPopupButton uses to close its popup. The template must provide PART_ItemsSelector, because
 * the subscription made right after the lookup dereferences it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TorleTix.UI.Themes.Controls
{
    public class ItemsFilter : Control
    {
        /// <summary>
        /// Found by name in OnApplyTemplate, and read again by IsPass each time the view evaluates
        /// an item.
        /// </summary>
        private ItemsSelector _itemsSelector;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public static readonly DependencyProperty ItemsSourceProperty =
           DependencyProperty.Register(
               nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsFilter),
               new PropertyMetadata(Enumerable.Empty<object>())
           );

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register(
                nameof(DisplayMemberPath), typeof(string), typeof(ItemsFilter), new PropertyMetadata(null)
            );

        public static readonly RoutedEvent FilteredEvent =
            EventManager.RegisterRoutedEvent(
                nameof(Filtered), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ItemsFilter)
            );

        public event RoutedEventHandler Filtered
        {
            add
            {
                AddHandler(FilteredEvent, value);
            }
            remove
            {
                RemoveHandler(FilteredEvent, value);
            }
        }

        static ItemsFilter() =>
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ItemsFilter),
                new FrameworkPropertyMetadata(typeof(ItemsFilter)));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            GetCommonComponents();
            SubscribeEvents();
        }

        private void GetCommonComponents() => _itemsSelector = (ItemsSelector)GetTemplateChild("PART_ItemsSelector");

        private void SubscribeEvents() => _itemsSelector.Selected += OnItemsSelectorSelected;

        private void OnItemsSelectorSelected(object sender, RoutedEventArgs e)
        {
            // The default view is shared by every control bound directly to the same source, so
            // setting its Filter narrows all of them, not only this control.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(ItemsSource);
            collectionView.Filter = IsPass;
            // Refresh re-runs the predicate over all items, so the change shows at once.
            collectionView.Refresh();
            RaiseEvent(new RoutedEventArgs(FilteredEvent));
        }

        /// <summary>
        /// An empty selection lets every item through. Otherwise an item passes only if
        /// SelectedItems contains it; for example, with only A chosen, item B is hidden.
        /// </summary>
        private bool IsPass(object obj) =>
            _itemsSelector.SelectedItems.Count == 0 || _itemsSelector.SelectedItems.Contains(obj);
    }
}
