/*
 * Animates the Expander's "ExpandSite" template part open and closed by easing its height and
 * opacity together, or snaps it straight to the final state when system client-area animation is
 * off. The Loaded handler finds the part and matches it to the current IsExpanded value. The
 * Expanded and Collapsed handlers start animations from whatever height and opacity the part has
 * at that moment. A version counter, shared with ApplyExpansionState, makes the Completed callback
 * of any superseded animation do nothing.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TorleTix.NordeRo.Views
{
    public partial class PluginProductGroupView
    {
        /// <summary>
        /// Used for both the height and the opacity animation, so the two finish at the same
        /// moment.
        /// </summary>
        private static readonly Duration ExpansionAnimationDuration = TimeSpan.FromMilliseconds(300);

        private ContentPresenter? _expandSite;
        /// <summary>
        /// Raised by every animation start and every direct state change; a Completed callback acts
        /// only if no later change has raised it.
        /// </summary>
        private int _animationVersion;

        public PluginProductGroupView()
        {
            InitializeComponent();
        }

        private void OnProductGroupExpanderLoaded(object sender, RoutedEventArgs e)
        {
            if (!TryInitializeExpandSite())
            {
                return;
            }

            ApplyExpansionState(ProductGroupExpander.IsExpanded);
        }

        private void OnProductGroupExpanderExpanded(object sender, RoutedEventArgs e)
        {
            AnimateExpansion(isExpanded: true);
        }

        private void OnProductGroupExpanderCollapsed(object sender, RoutedEventArgs e)
        {
            AnimateExpansion(isExpanded: false);
        }

        private bool TryInitializeExpandSite()
        {
            if (_expandSite is not null)
            {
                return true;
            }

            ProductGroupExpander.ApplyTemplate();
            // Stays null when the template has no such part, and then every caller skips its work.
            _expandSite = ProductGroupExpander.Template.FindName("ExpandSite", ProductGroupExpander) as ContentPresenter;

            if (_expandSite is null)
            {
                return false;
            }

            // Clipping keeps the content from drawing past the shrinking height during an
            // animation.
            _expandSite.ClipToBounds = true;
            return true;
        }

        private void AnimateExpansion(bool isExpanded)
        {
            // Before Loaded the template may not be applied yet; the Loaded handler sets the state
            // at that point.
            if (!ProductGroupExpander.IsLoaded || !TryInitializeExpandSite())
            {
                return;
            }

            if (!SystemParameters.ClientAreaAnimation)
            {
                ApplyExpansionState(isExpanded);
                return;
            }

            var expandSite = _expandSite!;
            // These are read before the animations are cleared, so a toggle in mid-animation
            // continues from the current values, e.g. collapsing at 120 of 200 pixels starts from
            // 120.
            var startHeight = expandSite.ActualHeight;
            var startOpacity = expandSite.Opacity;
            expandSite.BeginAnimation(FrameworkElement.HeightProperty, null);
            expandSite.BeginAnimation(UIElement.OpacityProperty, null);
            expandSite.Visibility = Visibility.Visible;
            expandSite.IsHitTestVisible = isExpanded;

            var targetHeight = isExpanded ? MeasureExpandedHeight(expandSite) : 0d;
            var targetOpacity = isExpanded ? 1d : 0d;
            expandSite.Height = startHeight;
            expandSite.Opacity = startOpacity;
            var easing = new SineEase { EasingMode = EasingMode.EaseInOut };
            var heightAnimation = new DoubleAnimation
            {
                From = startHeight,
                To = targetHeight,
                Duration = ExpansionAnimationDuration,
                EasingFunction = easing
            };
            var opacityAnimation = new DoubleAnimation
            {
                From = startOpacity,
                To = targetOpacity,
                Duration = ExpansionAnimationDuration,
                EasingFunction = easing
            };
            // The local copy is captured by the callback and compared later to tell whether this
            // animation is still the latest.
            var animationVersion = ++_animationVersion;

            heightAnimation.Completed += (_, _) =>
            {
                if (animationVersion == _animationVersion)
                {
                    ApplyExpansionState(isExpanded);
                }
            };

            expandSite.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation, HandoffBehavior.SnapshotAndReplace);
            expandSite.BeginAnimation(UIElement.OpacityProperty, opacityAnimation, HandoffBehavior.SnapshotAndReplace);
        }

        private double MeasureExpandedHeight(ContentPresenter expandSite)
        {
            // NaN removes any fixed height, so Measure at the expander's width with unbounded
            // height reports the content's natural height.
            expandSite.Height = double.NaN;
            expandSite.Measure(new Size(ProductGroupExpander.ActualWidth, double.PositiveInfinity));
            return expandSite.DesiredSize.Height;
        }

        private void ApplyExpansionState(bool isExpanded)
        {
            if (_expandSite is not { } expandSite)
            {
                return;
            }

            // Raising the version here stops a running animation's Completed callback from
            // overriding this state.
            _animationVersion++;
            expandSite.BeginAnimation(FrameworkElement.HeightProperty, null);
            expandSite.BeginAnimation(UIElement.OpacityProperty, null);
            // NaN lets the expanded content size itself again once no animation holds the height.
            expandSite.Height = isExpanded ? double.NaN : 0;
            expandSite.Opacity = isExpanded ? 1 : 0;
            expandSite.IsHitTestVisible = isExpanded;
            expandSite.Visibility = isExpanded ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
