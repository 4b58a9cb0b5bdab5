using System;
using System.Windows;
using System.Windows.Media.Animation;
using MaterialDesignThemes.Wpf.Transitions;

namespace TorleTix.UI.Transitions
{
    /// <inheritdoc />
    /// <summary>
    /// A typical Cross-Fade transition.
    /// </summary>
    public class FadeWipe : ITransitionWipe
    {
        /// <summary>
        /// Gets or sets the time to fade in/out.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IEasingFunction"/> used to perform this animation.
        /// </summary>
        public IEasingFunction EasingFunction { get; set; }

        /// <summary>
        /// Wipes the specified transition slides revealing the toSlide over the fromSlide.
        /// </summary>
        /// <param name="fromSlide">The <see cref="TransitionerSlide"/> containing the existing content.</param>
        /// <param name="toSlide">The <see cref="TransitionerSlide"/> being revealed.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="zIndexController">The z index controller.</param>
        public void Wipe(TransitionerSlide fromSlide,
            TransitionerSlide toSlide,
            Point origin,
            IZIndexController zIndexController)
        {
            // These base values are the starting frame. They are also what the slides would fall
            // back to once the FillBehavior.Stop animations end, if the completion handler did not
            // overwrite them.
            fromSlide.Opacity = 1.0d;
            toSlide.Opacity = 0.0d;

            // A zero Duration, the default for an unset TimeSpan, makes both fades finish
            // immediately. A null EasingFunction gives a linear fade.
            var duration = new Duration(this.Duration);

            var fadeOutAnimation = new DoubleAnimation()
            {
                From = 1.0d,
                To = 0.0d,
                Duration = duration,
                EasingFunction = this.EasingFunction,
                FillBehavior = FillBehavior.Stop
            };

            var fadeInAnimation = new DoubleAnimation()
            {
                From = 0.0d,
                To = 1.0d,
                Duration = duration,
                EasingFunction = this.EasingFunction,
                FillBehavior = FillBehavior.Stop
            };

            // Only the fade-in is hooked. Both fades share one duration, so it also marks the end
            // of the fade-out. Clearing the animations and then writing 0 and 1 as base values
            // keeps the slides at their final opacity after Stop releases them.
            fadeInAnimation.Completed += (_, _) =>
            {
                fromSlide.BeginAnimation(UIElement.OpacityProperty, null);
                toSlide.BeginAnimation(UIElement.OpacityProperty, null);

                fromSlide.Opacity = 0.0d;
                toSlide.Opacity = 1.0d;
            };

            fromSlide.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
            toSlide.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
        }
    }
}
