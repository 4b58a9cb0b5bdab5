/*
 * Slides the outgoing slide off screen while the incoming one slides in from the opposite side, on
 * the horizontal or vertical axis chosen by Direction. Wipe first turns Direction into offsets
 * based on the slides' laid-out sizes. It then builds paired key-frame animations that hold both
 * slides still for 200 ms and ease them into place over the next 200 ms, while the outgoing slide
 * fades out by 320 ms. Only the pair for the chosen axis is started, and each one clears its
 * slide's RenderTransform when it finishes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MaterialDesignThemes.Wpf.Transitions;

namespace TorleTix.UI.Transitions
{
    /// <inheritdoc />
    /// <summary>
    /// A typical Left/Right or Up/Down slide transition, similar to Xamarin's navigation transition, but provides easy configuration of direction.
    /// </summary>
    public class SlideWipe : ITransitionWipe
    {
        // Ease
        private readonly SineEase _ease = new();

        /// <summary>
        /// Timeline shared by every Wipe call: movement holds from _start to _mid and eases from
        /// _mid to _end, so each slide travels between 200 and 400 ms, and _endOfOpacity ends the
        /// fade before the travel does.
        /// </summary>
        private readonly KeyTime _start = KeyTime.FromTimeSpan(TimeSpan.Zero);
        private readonly KeyTime _mid = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200));
        private readonly KeyTime _end = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400));
        private readonly KeyTime _endOfOpacity = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(320));

        /// <summary>
        /// Gets or sets the slide direction.
        /// </summary>
        public SlideDirection Direction { get; set; }

        /// <summary>
        /// Wipes the specified transition slides revealing the toSlide over the fromSlide.
        /// </summary>
        /// <param name="fromSlide">The <see cref="TransitionerSlide" /> containing the existing content.</param>
        /// <param name="toSlide">The <see cref="TransitionerSlide" /> being revealed.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="zIndexController">The z index controller.</param>
        public void Wipe(TransitionerSlide fromSlide,
            TransitionerSlide toSlide,
            Point origin,
            IZIndexController zIndexController)
        {
            // fromX/fromY are where the outgoing slide ends up and toX/toY are where the incoming
            // one starts; the unused axis stays 0. Offsets come from ActualWidth/ActualHeight, so
            // a slide that has not been laid out yet has size 0 and only fades.
            double fromX = 0.0d, fromY = 0.0d, toX = 0.0d, toY = 0.0d;

            switch (Direction)
            {
                // Example: with 800-pixel-wide slides, CoverLeft moves the old slide from 0 to
                // -800 while the new one comes in from 800 to 0, so the content travels leftward.
                case SlideDirection.CoverLeft:
                    fromX = -fromSlide.ActualWidth;
                    toX = toSlide.ActualWidth;
                    break;

                case SlideDirection.CoverRight:
                    fromX = fromSlide.ActualWidth;
                    toX = -toSlide.ActualWidth;
                    break;

                case SlideDirection.CoverTop:
                    fromY = -fromSlide.ActualHeight;
                    toY = toSlide.ActualHeight;
                    break;

                case SlideDirection.CoverBottom:
                    fromY = fromSlide.ActualHeight;
                    toY = -toSlide.ActualHeight;
                    break;

                // Any value other than the four cover directions is rejected before any transform
                // or animation is touched.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var fromTranslate = new TranslateTransform();
            // The incoming slide is placed at its off-screen offset right away, so it stays hidden
            // during the 200 ms hold instead of showing at its final position.
            var toTranslate = new TranslateTransform(toX, toY);
            fromSlide.RenderTransform = fromTranslate;
            toSlide.RenderTransform = toTranslate;

            var easeStoryBoardX = new DoubleAnimationUsingKeyFrames();
            easeStoryBoardX.KeyFrames.Add(new EasingDoubleKeyFrame(0, _start));
            easeStoryBoardX.KeyFrames.Add(new EasingDoubleKeyFrame(0, _mid) { EasingFunction = _ease });
            easeStoryBoardX.KeyFrames.Add(new EasingDoubleKeyFrame(fromX, _end) { EasingFunction = _ease });
            // Removing the transform after the run leaves the outgoing slide with no leftover
            // translation.
            easeStoryBoardX.Completed += (_, _) => fromSlide.RenderTransform = null;

            var easeStoryBoardY = new DoubleAnimationUsingKeyFrames();
            easeStoryBoardY.KeyFrames.Add(new EasingDoubleKeyFrame(0, _start));
            easeStoryBoardY.KeyFrames.Add(new EasingDoubleKeyFrame(0, _mid) { EasingFunction = _ease });
            easeStoryBoardY.KeyFrames.Add(new EasingDoubleKeyFrame(fromY, _end) { EasingFunction = _ease });
            easeStoryBoardY.Completed += (_, _) => fromSlide.RenderTransform = null;


            var restoreEaseStoryBoardX = new DoubleAnimationUsingKeyFrames();
            restoreEaseStoryBoardX.KeyFrames.Add(new EasingDoubleKeyFrame(toX, _start));
            restoreEaseStoryBoardX.KeyFrames.Add(new EasingDoubleKeyFrame(toX, _mid) { EasingFunction = _ease });
            restoreEaseStoryBoardX.KeyFrames.Add(new EasingDoubleKeyFrame(0, _end) { EasingFunction = _ease });
            restoreEaseStoryBoardX.Completed += (_, _) => toSlide.RenderTransform = null;

            var restoreEaseStoryBoardY = new DoubleAnimationUsingKeyFrames();
            restoreEaseStoryBoardY.KeyFrames.Add(new EasingDoubleKeyFrame(toY, _start));
            restoreEaseStoryBoardY.KeyFrames.Add(new EasingDoubleKeyFrame(toY, _mid) { EasingFunction = _ease });
            restoreEaseStoryBoardY.KeyFrames.Add(new EasingDoubleKeyFrame(0, _end) { EasingFunction = _ease });
            restoreEaseStoryBoardY.Completed += (_, _) => toSlide.RenderTransform = null;


            // A single key frame at 320 ms animates from the slide's current opacity down to 0,
            // and the default HoldEnd fill keeps it at 0 afterwards.
            var opacityEaseStoryBoard = new DoubleAnimationUsingKeyFrames();
            opacityEaseStoryBoard.KeyFrames.Add(new EasingDoubleKeyFrame(0, _endOfOpacity));

            // Only the axis that matches Direction is animated, so the other axis's storyboards
            // and their Completed handlers never run. Top and bottom reach default because invalid
            // values have already thrown.
            switch (Direction)
            {
                case SlideDirection.CoverLeft:
                case SlideDirection.CoverRight:
                    fromTranslate.BeginAnimation(TranslateTransform.XProperty, easeStoryBoardX);
                    toTranslate.BeginAnimation(TranslateTransform.XProperty, restoreEaseStoryBoardX);
                    break;

                default:
                    fromTranslate.BeginAnimation(TranslateTransform.YProperty, easeStoryBoardY);
                    toTranslate.BeginAnimation(TranslateTransform.YProperty, restoreEaseStoryBoardY);
                    break;
            }

            fromSlide.BeginAnimation(UIElement.OpacityProperty, opacityEaseStoryBoard);

            // toSlide is passed before fromSlide, and MaterialDesign's Stack orders slides from
            // highest to lowest, so the incoming slide is drawn above the outgoing one while both
            // move.
            zIndexController.Stack(toSlide, fromSlide);
        }
    }
}
