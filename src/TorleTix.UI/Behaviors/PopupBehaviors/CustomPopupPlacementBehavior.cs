using System.Windows.Controls.Primitives;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace TorleTix.UI.Behaviors.PopupBehaviors
{
	/// <summary>
	/// Provides behavior that customizes the placement of a <see cref="Popup"/> control relative to its parent window,
	/// ensuring the popup is displayed within the visible area.
	/// </summary>
	/// <remarks>Attach this behavior to a <see cref="Popup"/> control to automatically position it so
	/// that it remains within the bounds of the containing window. The popup will be moved horizontally or vertically as
	/// needed to prevent overflow, prioritizing centering horizontally and avoiding overlap with the window edges. This
	/// is useful for popups that may otherwise be clipped or hidden when displayed near screen or window borders. The
	/// behavior does not require any additional configuration and works automatically when attached.</remarks>
	public class CustomPopupPlacementBehavior : Behavior<Popup>
	{
		#region Protected methods

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.CustomPopupPlacementCallback += CustomPopupPlacementCallback;
		}

		protected override void OnDetaching()
		{
			AssociatedObject.CustomPopupPlacementCallback -= CustomPopupPlacementCallback;
			base.OnDetaching();
		}

		#endregion

		#region Private methods

		private CustomPopupPlacement[] CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
		{
			// The placement target is expected to be a FrameworkElement inside a Window. With no
			// target or no window, the lines below throw.
			FrameworkElement? element = (FrameworkElement)AssociatedObject.PlacementTarget;
			Window? window = Window.GetWindow(element);

			// The target's top-left corner in window coordinates gives the space between the
			// target and each side of the window.
			Point location = element.TransformToAncestor(window).Transform(new Point(0, 0));
			double leftGap = location.X;
			double rightGap = window.ActualWidth - (location.X + targetSize.Width);

			// Priorytetowo centruje na osi poziomej chyba, Ĺĺ że powoduje to nakĹ‚adanie siÄ™ okna na krawÄ™dzie
			double targetSizeCenterX = targetSize.Width / 2;
			double popupSizeCenterX = popupSize.Width / 2;

			double x;
			PopupPrimaryAxis popupPrimaryAxis;

			// The popup is centred under the target only when half its width fits on both sides.
			// Otherwise it is aligned to the side with more room. For example, with a 200 wide
			// popup, centring needs at least 100 free on each side.
			if (leftGap < popupSizeCenterX || rightGap < popupSizeCenterX)
			{
				if (rightGap >= leftGap)
				{
					x = 0;
					popupPrimaryAxis = PopupPrimaryAxis.Horizontal;
				}
				else
				{
					// This right-aligns the popup with the target, so it extends to the left, into
					// the larger gap.
					x = targetSize.Width - popupSize.Width;
					popupPrimaryAxis = PopupPrimaryAxis.Horizontal;
				}
			}
			else
			{
				x = targetSizeCenterX - popupSizeCenterX;
				popupPrimaryAxis = PopupPrimaryAxis.Horizontal;
			}

			// The popup normally goes below the target, moved down by VerticalOffset. If it would
			// run past the window's bottom edge, it is flipped above the target, with the offset
			// mirrored.
			double y = targetSize.Height + AssociatedObject.VerticalOffset;
			if (location.Y + targetSize.Height + popupSize.Height > window.ActualHeight)
				y = -popupSize.Height - AssociatedObject.VerticalOffset;

			return [
				// Placement relative to the top-left corner of the placement target
				new CustomPopupPlacement(new Point(x, y), popupPrimaryAxis)
			];
		}

		#endregion
	}
}
