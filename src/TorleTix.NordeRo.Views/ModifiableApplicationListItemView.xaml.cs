/*
 * Shows a settings popup while the pointer is over the item or over the popup, and hides it after
 * a short grace period once the pointer has left both. Entering either element cancels a pending
 * close, and leaving either restarts a 120 ms timer. On its tick, the popup closes only if neither
 * element still has the mouse. Opening and closing share one helper that fades opacity and slides
 * the popup horizontally over 180 ms.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace TorleTix.NordeRo.Views;

/// <summary>
/// Interaction logic for ModifiableApplicationListItemView.xaml
/// </summary>
public partial class ModifiableApplicationListItemView : UserControl
{
    /// <summary>
    /// The delay lets the pointer cross the gap between item and popup without the popup closing.
    /// </summary>
    private readonly DispatcherTimer _closeTimer = new()
    {
        Interval = TimeSpan.FromMilliseconds(120)
    };
    public ModifiableApplicationListItemView()
    {
        InitializeComponent();
        _closeTimer.Tick += CloseTimer_OnTick;
    }

    private void ItemHost_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        OpenPopup();
    }

    private void ItemHost_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        StartCloseTimer();
    }

    private void PopupRoot_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        _closeTimer.Stop();
    }

    private void PopupRoot_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        StartCloseTimer();
    }

    private void StartCloseTimer()
    {
        // Stopping before starting makes a second leave restart the full interval instead of
        // keeping the earlier countdown.
        _closeTimer.Stop();
        _closeTimer.Start();
    }

    private void CloseTimer_OnTick(object? sender, EventArgs e)
    {
        // Stopping here makes the timer fire once per leave rather than every 120 ms.
        _closeTimer.Stop();

        if (ItemHost.IsMouseOver || PopupRoot.IsMouseOver)
        {
            return;
        }

        ClosePopup();
    }

    private void OpenPopup()
    {
        _closeTimer.Stop();

        if (!SettingsPopup.IsOpen)
        {
            SettingsPopup.IsOpen = true;
        }

        AnimatePopup(1, 0, EasingMode.EaseOut);
    }

    private void ClosePopup()
    {
        // Closing fades to 0 while sliding 12 units right, and IsOpen is cleared only after the
        // fade completes, so the popup stays visible while it fades.
        AnimatePopup(0, 12, EasingMode.EaseIn, () => SettingsPopup.IsOpen = false);
    }

    private void AnimatePopup(
        double toOpacity,
        double toX,
        EasingMode easingMode,
        Action? onCompleted = null)
    {
        var easing = new CubicEase
        {
            EasingMode = easingMode
        };

        var opacityAnimation = new DoubleAnimation
        {
            To = toOpacity,
            Duration = TimeSpan.FromMilliseconds(180),
            EasingFunction = easing
        };

        var translateAnimation = new DoubleAnimation
        {
            To = toX,
            Duration = TimeSpan.FromMilliseconds(180),
            EasingFunction = easing
        };

        if (onCompleted is not null)
        {
            // Only the opacity animation reports completion, and both animations use the same 180
            // ms duration.
            opacityAnimation.Completed += (_, _) => onCompleted();
        }

        PopupRoot.BeginAnimation(OpacityProperty, opacityAnimation);
        PopupTranslate.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, translateAnimation);
    }
}
