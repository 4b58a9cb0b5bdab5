/*
 * Positions a ComboBox's drop-down popup by a custom rule. Once the ComboBox has loaded, the
 * behavior finds the popup named PART_Popup in its template. It switches that popup to custom
 * placement with a callback that puts the popup just below the box, with its right edge aligned
 * near the box's right edge.
 */
using Microsoft.Xaml.Behaviors;

using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace TorleTix.UI.Behaviors.ComboBoxBehaviors;

public class ComboBoxPopupPlacementBehavior : Behavior<ComboBox>
{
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

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Requires the applied template to contain a Popup named PART_Popup, and it must already
        // be applied by Loaded.
        var popup = (Popup)AssociatedObject.Template.FindName("PART_Popup", AssociatedObject);
        popup.Placement = PlacementMode.Custom;
        popup.CustomPopupPlacementCallback = CustomPopupPlacementCallback;
    }

    private static CustomPopupPlacement[] CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
    {
        // The point is where the popup's top-left corner goes relative to the box. For example,
        // with a box 200 wide and a popup 300 wide, x = 200 - 300 + 5 = -95, so the popup's right
        // edge lands at 205, 5 past the box's right edge. y is the box height, so the popup opens
        // directly below it.
        var popupBottomLeftCorner = new Point(targetSize.Width - popupSize.Width + 5, targetSize.Height);

        var customPopupPlacements = new List<CustomPopupPlacement> {
            new(popupBottomLeftCorner, PopupPrimaryAxis.Vertical)
        };
        return customPopupPlacements.ToArray();
    }
}
