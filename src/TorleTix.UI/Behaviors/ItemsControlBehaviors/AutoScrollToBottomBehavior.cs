using TorleTix.UI.Extensions;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace TorleTix.UI.Behaviors.ItemsControlBehaviors
{
	/// <summary>
	/// Defines a WPF and Blend behavior that enables automatic scrolling to the bottom of the associated <see
	/// cref="ItemsControl"/> when new items are added, as long as the view is already at the bottom.
	/// </summary>
	/// <remarks>Attach this behavior to an <see cref="ItemsControl"/> to ensure that the user interface
	/// always displays the most recently added items, such as in log output or chat scenarios. If the user scrolls away
	/// from the bottom, new items no longer trigger auto-scrolling until the view returns to the bottom. The behavior
	/// utilizes the first <see cref="ScrollViewer"/> present in the visual tree and does not require code-behind
	/// support.</remarks>
	public class AutoScrollToBottomBehavior : Behavior<ItemsControl>
	{
		/// <summary>
		/// Starts as true, so items added before the user first scrolls keep the view at the end.
		/// </summary>
		private bool _isPinnedToBottom = true;

		#region Fields

		private ScrollViewer? _scrollViewer;
		private INotifyCollectionChanged? _collection;
		private DependencyPropertyDescriptor? _itemsSourceDescriptor;

		#endregion

		#region Protected methods

		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.Loaded += OnLoaded;
			AssociatedObject.Unloaded += OnUnloaded;

			_itemsSourceDescriptor = DependencyPropertyDescriptor.FromProperty(
				ItemsControl.ItemsSourceProperty,
				typeof(ItemsControl));

			// ItemsSource can be swapped at any time, so the collection subscription is redone
			// whenever the property changes.
			_itemsSourceDescriptor?.AddValueChanged(AssociatedObject, OnItemsSourceChanged);

			// If the control is already loaded, Loaded will not fire again, so initialization runs
			// here at once.
			if (AssociatedObject.IsLoaded)
				Initialize();
		}

		protected override void OnDetaching()
		{
			AssociatedObject.Loaded -= OnLoaded;
			AssociatedObject.Unloaded -= OnUnloaded;

			// A DependencyPropertyDescriptor handler is kept alive by a static reference, so it
			// must be removed here, or the control is never released.
			_itemsSourceDescriptor?.RemoveValueChanged(AssociatedObject, OnItemsSourceChanged);

			_itemsSourceDescriptor = null;

			UnsubscribeFromScrollViewer();
			UnsubscribeFromCollection();

			base.OnDetaching();
		}

		#endregion

		#region Events handlers

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Initialize();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			UnsubscribeFromScrollViewer();
			UnsubscribeFromCollection();
		}

		private void OnItemsSourceChanged(object? sender, EventArgs e)
		{
			SubscribeToCollection();
		}

		#endregion

		#region Private methods

		private void Initialize()
		{
			// The template's ScrollViewer is looked up only once. Re-loading reuses the one found
			// first.
			if (_scrollViewer == null)
			{
				_scrollViewer = AssociatedObject.GetVisualChild<ScrollViewer>();
			}

			if (_scrollViewer != null)
			{
				// The handler is removed and then added, so repeated Loaded events do not attach
				// it twice.
				_scrollViewer.ScrollChanged -= OnScrollChanged;
				_scrollViewer.ScrollChanged += OnScrollChanged;

				// Whether the list is pinned is worked out again on each load, from the current
				// scroll position.
				_isPinnedToBottom = IsAtBottom(_scrollViewer);
			}

			SubscribeToCollection();
		}

		private void SubscribeToCollection()
		{
			// Unsubscribing first means a collection that is replaced never keeps a handler
			// pointing at this behavior.
			UnsubscribeFromCollection();

			// An ItemsSource that does not raise change notifications is ignored, so such lists do
			// not auto-scroll.
			_collection = AssociatedObject.ItemsSource as INotifyCollectionChanged;
			if (_collection != null)
			{
				_collection.CollectionChanged += OnCollectionChanged;
			}
		}

		private void UnsubscribeFromCollection()
		{
			if (_collection == null)
				return;

			_collection.CollectionChanged -= OnCollectionChanged;
			_collection = null;
		}

		private void UnsubscribeFromScrollViewer()
		{
			if (_scrollViewer != null)
				_scrollViewer.ScrollChanged -= OnScrollChanged;
		}

		private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (_scrollViewer == null)
				return;

			// Every scroll, whether by the user or by ScrollToEnd, updates whether the view is
			// still at the end.
			_isPinnedToBottom = IsAtBottom(_scrollViewer);
		}

		private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			if (!_isPinnedToBottom || _scrollViewer == null)
				return;

			// The scroll is queued at Loaded priority, so it runs after layout has measured the
			// new items. An earlier ScrollToEnd would stop short of them.
			AssociatedObject.Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Loaded,
				new Action(() =>
				{
					_scrollViewer?.ScrollToEnd();
				}));
		}

		private static bool IsAtBottom(ScrollViewer scrollViewer)
		{
			// A tolerance of one pixel allows for fractional offsets. For example, an offset of
			// 499.5 with a ScrollableHeight of 500 still counts as the bottom.
			return scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - 1;
		}

		#endregion
	}
}
