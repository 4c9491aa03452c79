/*
 * Slides the new element into view, or out of it, by animating a TranslateTransform on its
 * RenderTransform. HandleStart resolves the direction and finds the element's template view and
 * region view; if either is missing, it logs and completes at once. It then lifts the region's
 * clipping, computes an offset that lies outside the template view, and starts one animation for
 * each nonzero axis. Each animation's Completed lowers a shared counter, and the last one raises
 * completion. OnCompleted then undoes the clipping and transform changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ContentManager.DataModel;
using static Logging;

namespace ZalvaTro.PlayerViewWpf.Transitions
{
    public class MoveTransition : Transition
    {
        #region Fields

        /// <summary>
        /// Region view of NewElement, whose clipping is lifted during the slide; set in
        /// HandleStart, then restored and cleared in OnCompleted, and null when HandleStart stops
        /// before finding it.
        /// </summary>
        FrameworkElement _elementParent;
        bool _wasClipped;
        /// <summary>
        /// Number of axis animations still running, from 0 to 2; each animation's Completed lowers
        /// it, and reaching 0 raises the transition's completion.
        /// </summary>
        int _renderAnimationCount;

        /// <summary>
        /// NewElement's RenderTransform from before the slide, put back in OnCompleted because
        /// HandleStart replaces it with its own TranslateTransform rather than composing with it.
        /// </summary>
        Transform _origTransform;

        #endregion

        #region Ctors and such

        public MoveTransition(TransitionData data)
            : base(data)
        { }

        #endregion

        #region Overridden methods

        override protected void HandleStart()
        {
            // Forces a layout pass so that the ActualWidth, ActualHeight and TranslatePoint values
            // read below match the element's current placement.
            NewElement.UpdateLayout();

            TransitionDirection direction = Data.Direction(TransitionDirection.Random);

            // In case user has "default" 
            //  direction, select a 
            //  random (non-default) one.
            if (direction == TransitionDirection.Random)
                direction = RandomDirection;

            var newTemplateView = TemplatePlayerView.GetTemplateView(NewElement);
            if (newTemplateView == null)
            {
                Logger.Error(
                    "MoveTransition: TemplateView property was not set for element " +
                    NewElement);
                RaiseCompleted();
                return;
            }

            // Get parent of new content
            _elementParent = RegionPlayerView.GetRegionView(NewElement);
            if (_elementParent == null)
            {
                Logger.Error(
                    "MoveTransition: RegionView property was not set for element " +
                    NewElement);
                RaiseCompleted();
                return;
            }

            // Clipping is touched only when the workaround flag is off; OnCompleted checks the
            // same flag, so the restore mirrors this step.
            if (!GpuIssueWorkaround.IsClippingDisabled)
            {
                // Set parent to not clip 'cause we're about to move the new content outside of it.
                _wasClipped = _elementParent.ClipToBounds;
                _elementParent.ClipToBounds = false;
            }

            // Create direction vector based on incoming or out-going and direction enum
            Point slide = SlideAmount(direction);

            // When transitioning out, invert our direction vector.
            if (!IsInTransition)
            {
                slide.X = -slide.X;
                slide.Y = -slide.Y;
            }

            // Have to use this workaroud 'cause somehow GetPosition() doesn't quite get it
            //  right during an initial, simultaneous transition.
            Point topLeft = NewElement.TranslatePoint(new Point(NewElement.ActualWidth, NewElement.ActualHeight), newTemplateView);

            // Translate vector to outside our content--even when content is bigger than we are.
            //  Ignore direction when v == 0.
            slide.X *= (slide.X > 0) ? newTemplateView.ActualWidth : topLeft.X;
            // Positive components scale by the template view's size, negative ones by the
            // element's bottom-right corner in template coordinates. For example, an element
            // spanning x 100..300 in an 800-wide view moves +800 for a rightward component, or
            // -300 for a leftward one, which puts its right edge at the view's left edge.
            slide.Y *= (slide.Y > 0) ? newTemplateView.ActualHeight : topLeft.Y;

            _origTransform = NewElement.RenderTransform;
            var transform = new TranslateTransform();
            NewElement.RenderTransform = transform;

            // The counter is reset and both animations are built before either starts, so the
            // count is final before any Completed can fire.
            _renderAnimationCount = 0;
            DoubleAnimation xAnimation = null;
            DoubleAnimation yAnimation = null;
            if (!slide.X.Equals(0))
            {
                xAnimation = CreateRenderAnimation(slide.X);
                ++_renderAnimationCount;
            }
            if (!slide.Y.Equals(0))
            {
                yAnimation = CreateRenderAnimation(slide.Y);
                ++_renderAnimationCount;
            }

            if (xAnimation != null)
                transform.BeginAnimation(TranslateTransform.XProperty, xAnimation);
            if (yAnimation != null)
                transform.BeginAnimation(TranslateTransform.YProperty, yAnimation);
        }

        /// <summary>
        /// Builds one axis animation: an in-transition runs from the outside offset to 0, and an
        /// out-transition from 0 to the offset; e.g. an offset of -300 coming in animates -300 → 0.
        /// </summary>
        DoubleAnimation CreateRenderAnimation(double outside)
        {
            var animation = new DoubleAnimation();
            InitializeAnimation(animation);
            if (IsInTransition)
            {
                animation.From = outside;
                animation.To = 0;
            }
            else
            {
                animation.From = 0;
                animation.To = outside;
            }
            animation.Completed += RenderAnimation_Completed;
            return animation;
        }

        void RenderAnimation_Completed(object sender, EventArgs e)
        {
            --_renderAnimationCount;
            if (_renderAnimationCount == 0)
                RaiseCompleted();
        }

        /// <summary>
        /// Undoes HandleStart before base completion. Hiding an outgoing element before its
        /// original transform is restored keeps it from reappearing at its unshifted place once the
        /// translation is dropped.
        /// </summary>
        override protected void OnCompleted(EventArgs e)
        {
            if (_elementParent != null)
            {
                // Necessary for the transition-out to work.
                if (!GpuIssueWorkaround.IsClippingDisabled)
                {
                    _elementParent.ClipToBounds = _wasClipped;
                }
                // Cleared so that a repeated completion leaves the parent alone.
                _elementParent = null;
            }

            if (NewElement != null)
            {
                if (!IsInTransition)
                    NewElement.Visibility = Visibility.Hidden;
                NewElement.RenderTransform = _origTransform;
            }
            _origTransform = null;

            base.OnCompleted(e);
        }

        #endregion
    }
}
