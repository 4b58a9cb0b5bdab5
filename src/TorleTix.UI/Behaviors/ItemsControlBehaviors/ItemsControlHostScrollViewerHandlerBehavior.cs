using TorleTix.UI.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using System.Windows.Media;

namespace TorleTix.UI.Behaviors.ItemsControlBehaviors
{
	/// <summary>
	/// Behavior designed for the TorleTix framework handles the scrolling of the host ScrollViewer when scrolling internally within the ItemsControl
	/// </summary>
	/// <remarks>This behavior can only be used with the TorleTix framework</remarks>
	public class ItemsControlHostScrollViewerHandlerBehavior : Behavior<ItemsControl>
	{
		#region Dependency properties

		/// <summary>
		/// Property <see cref="DependencyProperty"/> the host scrollviewer contains a <see cref="ScrollViewer"/> object
		/// </summary>
		public static readonly DependencyProperty HostScrollViewerProperty =
			DependencyProperty.Register("HostScrollViewer", typeof(ScrollViewer), typeof(ItemsControlHostScrollViewerHandlerBehavior),
			new PropertyMetadata(default));

		#endregion

		#region Fields

		private ScrollViewer? _internalScrollViewer = null;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the host <see cref="ScrollViewer"/> control that enables scrolling of the content within the viewer.
		/// </summary>
		/// <remarks>This property represents the local ScrollViewer of the TorleTix framework. Ensure that <see cref="ItemsControl"/> control is hosted by
		/// a <see cref="ScrollViewer"/> for proper scrolling behavior.</remarks>
		public ScrollViewer HostScrollViewer
		{
			get => (ScrollViewer)GetValue(HostScrollViewerProperty);
			set => SetValue(HostScrollViewerProperty, value);
		}

		#endregion

		#region Protected methods

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.Loaded += OnLoaded;
			AssociatedObject.Unloaded += OnUnloaded;

			// Pixel-based scrolling is forced on the items control, so its scroll offsets are in
			// the same pixel units as the host scrolling driven below.
			ScrollViewer.SetCanContentScroll(AssociatedObject, false);
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			OnUnloaded(AssociatedObject, new RoutedEventArgs());
			AssociatedObject.Loaded -= OnLoaded;
			AssociatedObject.Unloaded -= OnUnloaded;
		}

		#endregion

		#region Event handlers

		private void OnInternalScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// With no host set, the inner ScrollViewer handles the wheel in its normal way.
			if (HostScrollViewer == null) return;

			if (IsIgnoreScrollViewerHandle(e.OriginalSource)) return;

			// With Shift held, the wheel scrolls the host sideways. Subtracting Delta makes a
			// forward wheel turn, which has a positive Delta, scroll up or to the left.
			if (Keyboard.Modifiers == ModifierKeys.Shift)
				HostScrollViewer.ScrollToHorizontalOffset(HostScrollViewer.HorizontalOffset - e.Delta);
			else
				HostScrollViewer.ScrollToVerticalOffset(HostScrollViewer.VerticalOffset - e.Delta);

			// Marking the event as handled stops the inner ScrollViewer from also scrolling its
			// own content.
			e.Handled = true;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Only the inner ScrollViewer found at load time is hooked. If the template changes
			// later, the hook is not updated.
			_internalScrollViewer = AssociatedObject.GetChild<ScrollViewer>();
			if (_internalScrollViewer is not null)
			{
				_internalScrollViewer.PreviewMouseWheel += OnInternalScrollViewerPreviewMouseWheel;
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (_internalScrollViewer is not null)
			{
				_internalScrollViewer.PreviewMouseWheel -= OnInternalScrollViewerPreviewMouseWheel;
			}
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Determines whether internal ScrollViewers should be ignored when handling scroll events.
		/// </summary>
		/// <param name="source">The source object for the scroll event, typically the visual element that initiated the scrolling action. Can be null
		/// if the source is unknown.</param>
		/// <returns><see langword="true"/> if internal ScrollViewers should be ignored for the specified source; otherwise, <see
		/// langword="false"/>.</returns>
		private bool IsIgnoreScrollViewerHandle(object source)
		{
			// Only events whose nearest ScrollViewer ancestor is this control's own inner one are
			// forwarded. Events from nested scroll areas are left alone.
			ScrollViewer? scrollViewer = source is DependencyObject dependencyObject ? dependencyObject.GetVisualParent<ScrollViewer>() : null;
			if (scrollViewer is null) return true;

			if (_internalScrollViewer != scrollViewer) return true;

			// This stops the host from forwarding wheel events to itself when it is also the inner
			// ScrollViewer.
			if (scrollViewer == HostScrollViewer) return true;

			return !IsHostedByHostScrollViewer(scrollViewer);
		}

		/// <summary>
		/// Determines whether the specified element lies within the visual tree of the host ScrollViewer.
		/// </summary>
		/// <param name="dependencyObject">The element whose visual ancestors are searched. Cannot be null.</param>
		/// <returns>true if the host ScrollViewer is a visual ancestor of the element; otherwise, false.</returns>
		private bool IsHostedByHostScrollViewer(DependencyObject dependencyObject)
		{
			// Walks up the visual tree one parent at a time. It stops at the root, which returns
			// false, or at the host, which returns true.
			DependencyObject? parent = VisualTreeHelper.GetParent(dependencyObject);
			if (parent is null) return false;

			return HostScrollViewer == parent || IsHostedByHostScrollViewer(parent);
		}
		
		#endregion
	}
}
