/*
 * Runs one transition on a panel, wrapping either the project's Transition, a
 * PixelShaderTransition, or a Transitionals.Transition. TryCreate picks the kind from
 * TransitionData, checking in turn the fly-out flag, the fade flag, the pixel-shader name table
 * and the Transitionals name table. It fetches old content lazily through caller callbacks. The
 * constructor subscribes to that kind's events, and Perform starts it. The completion handlers
 * turn each kind's finish into a TransitionCompleted event that carries the old content.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.PlayerViewWpf.Transitions;
using static Logging;
using System;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Transitions
{
    public class PanelTransitioner
    {
        #region Fields

        readonly Panel _panel;
        /// <summary>
        /// Held as object because it is one of three unrelated types; the same type test picks the
        /// branch both in the constructor and in Perform.
        /// </summary>
        readonly object _transition;
        /// <summary>
        /// Set only for pixel-shader transitions, where both construction paths in TryCreate supply
        /// a non-null brush.
        /// </summary>
        readonly Brush? _oldBrush;
        /// <summary>
        /// Old content for the element-based kinds; for a pixel-shader transition it is set only
        /// when the brush was built from it.
        /// </summary>
        readonly FrameworkElement? _oldElement;
        readonly FrameworkElement _newElement;

        /// <summary>
        /// True only when TryCreate built the old brush itself from the old element. Perform then
        /// takes that element out of the panel, and completion detaches the element from the brush
        /// and reports it as the old content.
        /// </summary>
        readonly bool _createdVisualBrush;

        #endregion

        #region Ctors and such

        /// <summary>
        /// Used for the kinds that work on elements rather than brushes.
        /// </summary>
        PanelTransitioner(Panel panel, object transition, FrameworkElement? oldElement, FrameworkElement newElement)
            : this(panel,
                   transition,
                   null,
                   oldElement,
                   newElement,
                   false)
        { }

        PanelTransitioner(Panel panel, object transition, Brush? oldBrush, FrameworkElement? oldElement, FrameworkElement newElement, bool createdVisualBrush)
        {
            _panel = panel;
            _transition = transition ?? throw new ArgumentNullException("transition");

            _oldBrush = oldBrush;
            _oldElement = oldElement;
            _newElement = newElement;

            _createdVisualBrush = createdVisualBrush;

            // Subscribes to the completion event of whichever kind was given; a
            // Transitionals.Transition also asks this object, through events, to add, remove or
            // hide panel children.
            if (_transition is Transition transitionx)
            {
                transitionx.Completed += ZalvatroTransition_Completed;
            }
            else if (_transition is PixelShaderTransition shaderTransition)
            {
                shaderTransition.Completed += PixelShaderTransition_Completed;
            }
            else if (_transition is Transitionals.Transition transitions)
            {
                transitions.AddRequested += TransitionalTransition_AddRequested;
                transitions.RemoveRequested += TransitionalTransition_RemoveRequested;
                transitions.HideRequested += TransitionalTransition_HideRequested;
                transitions.Completed += TransitionalTransition_Completed;
            }
            else
            {
                throw new InvalidOperationException("TryPerformTransition: Unexpected transition type: " + _transition.GetType());
            }
        }

        #endregion

        #region Properties and such

        /// <summary>
        /// Read only by Perform for Transition kinds, which pass it to Start; set it before calling
        /// Perform.
        /// </summary>
        public bool IsInTransition
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The first kind that applies decides the outcome, so a name known to both the
        /// pixel-shader and Transitionals tables resolves to a pixel-shader transition. A null
        /// callback counts as returning null, and on false the result stays null.
        /// </summary>
        public static bool TryCreate(Panel panel, TransitionData transitionData, FrameworkElement newElement, Func<Brush?> oldBrushNeeded, Func<FrameworkElement?> oldElementNeeded, out PanelTransitioner? result)
        {
            if (transitionData is null)
                throw new ArgumentNullException("transitionData");

            result = null;

            if (transitionData.IsFlyOut)
            {
                // A fly-out needs the panel to allow it and also needs an old element; without
                // either, no transitioner is made.
                if (!Transitionability.GetCanFlyOut(panel))
                    return false;

                // Make sure this transition type needs an old element
                FrameworkElement? oldElement = oldElementNeeded == null ? null : oldElementNeeded();
                if (oldElement == null)
                {
                    Logging.Logger.Error("Fly-out transition requires old content of type FrameworkElement, but none was supplied.");
                    return false;
                }

                var transition = Transition.Create(transitionData);
                result = new PanelTransitioner(panel, transition, oldElement, newElement);
                return true;
            }

            if (transitionData.IsFade)
            {
                // A fade accepts a missing old element; the transitioner then reports null old
                // content on completion.
                FrameworkElement? oldElement = oldElementNeeded == null ? null : oldElementNeeded();
                var transition = new FadeTransition(transitionData);
                result = new PanelTransitioner(panel, transition, oldElement, newElement);
                return true;
            }

            PixelShaderTransition? shaderTransition = PixelShaderTransition.Create(transitionData);
            if (shaderTransition != null)
            {
                // A brush from the caller is preferred; otherwise a BitmapCacheBrush targeting the
                // old element is built, and the final true argument records that this object made
                // it.
                Brush? oldBrush = oldBrushNeeded == null ? null : oldBrushNeeded();
                if (oldBrush != null)
                {
                    result = new PanelTransitioner(panel, shaderTransition, oldBrush, null, newElement, false);
                }
                else
                {
                    FrameworkElement? oldElement = oldElementNeeded == null ? null : oldElementNeeded();
                    if (oldElement == null)
                    {
                        Logging.Logger.Error("Pixel shader transition needed old content of type Brush or FrameworkElement, but couldn't get either.");
                        return false;
                    }

                    oldBrush = new BitmapCacheBrush(oldElement)
                    {
                        BitmapCache = new BitmapCache(),
                    };
                    RenderOptions.SetCachingHint(oldBrush, CachingHint.Cache);
                    RenderOptions.SetCacheInvalidationThresholdMinimum(oldBrush, 40.0);

                    result = new PanelTransitioner(panel, shaderTransition, oldBrush, oldElement, newElement, true);
                }

                return true;
            }

            Transitionals.Transition? transitional = CreateTransitional(transitionData);
            if (transitional != null)
            {
                newElement.UpdateLayout();

                FrameworkElement? oldElement = oldElementNeeded == null ? null : oldElementNeeded();
                // Unlike the fly-out case, a missing old element here is logged as a warning, not
                // an error.
                if (oldElement == null)
                {
                    Logging.Logger.Warn("Transitional transition needed old content of type FrameworkElement, but none was supplied. Ignoring.");
                    return false;
                }

                result = new PanelTransitioner(panel, transitional, oldElement, newElement);

                return true;
            }

            // Reached when neither flag is set and neither name table knows the name.
            Logging.Logger.Warn("TransitionPanel didn't understand transition name '" + transitionData.Name + "'");
            return false;
        }

        /// <summary>
        /// Works on instances from TryCreate, the only creator, which guarantees the non-null old
        /// brush or old element that each branch relies on.
        /// </summary>
        internal void Perform()
        {
            if (_transition is Transition transitionx)
            {
                transitionx.Start(_newElement, _oldElement, IsInTransition);
            }
            else if (_transition is PixelShaderTransition shaderTransition)
            {
                // If we created visual brush, remove old content from our panel
                if (_createdVisualBrush && _oldElement != null && _panel.Children.Contains(_oldElement))
                {
                    _panel.Children.Remove(_oldElement);
                }
                // The null-forgiving operator relies on TryCreate always supplying a brush for
                // pixel-shader transitions.
                shaderTransition.Start(_oldBrush!, _newElement);
            }
            else if (_transition is Transitionals.Transition transitions)
            {
                var tp = _newElement.GetType();
                // _oldElement is non-null here because TryCreate refuses Transitionals transitions
                // without one.
                transitions.BeginTransition(_panel, _oldElement!, _newElement);
            }
            else
            {
                throw new InvalidOperationException("TryPerformTransition: Unexpected transition type: " + _transition.GetType());
            }
        }

        /// <summary>
        /// Reports the old element, which is null for a fade created without old content.
        /// </summary>
        void ZalvatroTransition_Completed(object? sender, EventArgs e)
        {
            // Currently, only Fade transition is signaling the end of its transition.
            //  Don't remove old content or we'd destroy what's fading-in.
            // Newer note: Now that we use the workaround to handle the flicker, we can
            //  always remove old content.
            OnTransitionCompleted(new FieldEventArgs<DependencyObject>(_oldElement));
        }

        /// <summary>
        /// When this object built the brush, the old element is recovered from it and the brush's
        /// link is cleared: Visual for a VisualBrush, Target for a BitmapCacheBrush, and any other
        /// brush type yields null. A brush that the caller supplied is itself reported as the old
        /// content.
        /// </summary>
        void PixelShaderTransition_Completed(object? sender, TransitionEventArgs e)
        {
            DependencyObject? oldContent;
            if (_createdVisualBrush)
            {
                var brush = e.OldBrush as VisualBrush;
                if (brush != null)
                {
                    oldContent = brush.Visual;
                    brush!.Visual = null;
                }
                else
                {
                    var brush2 = e.OldBrush as BitmapCacheBrush;
                    if (brush2 != null)
                    {
                        oldContent = brush2.Target;
                        brush2!.Target = null;
                    }
                    else
                    {
                        oldContent = null;
                    }
                }
            }
            else
            {
                oldContent = e.OldBrush;
            }

            // Currently, only Fade transition is signaling the end of its transition.
            //  Don't remove old content or we'd destroy what's fading-in.
            // Newer note: Now that we use the workaround to handle the flicker, we can
            //  always remove old content.
            OnTransitionCompleted(new FieldEventArgs<DependencyObject>(oldContent));
        }

        void TransitionalTransition_AddRequested(object? sender, Transitionals.ElementEventArgs e)
        {
            // Checked first because WPF throws when adding an element that already has this panel
            // as its parent.
            if (!_panel.Children.Contains(e.Element))
            {
                // Add new element to panel (invisible, just after old element).
                _panel.Children.Add(e.Element);
            }
        }

        void TransitionalTransition_RemoveRequested(object? sender, Transitionals.ElementEventArgs e)
        {
            // Remove element from our panel
            if (_panel.Children.Contains(e.Element))
            {
                _panel.Children.Remove(e.Element);
            }
        }

        void TransitionalTransition_HideRequested(object? sender, Transitionals.ElementEventArgs e)
        {
            // Hides by removing the element from the panel, except for a TemplatePlayerView during
            // a RotateTransition, which stays in the panel.
            if (!(e.Element is TemplatePlayerView) || !(_transition is Transitionals.Transitions.RotateTransition))
            {
                // Hide/remove element from our panel
                if (_panel.Children.Contains(e.Element))
                {
                    _panel.Children.Remove(e.Element);
                }
            }
        }

        /// <summary>
        /// Unsubscribes all four handlers so this transition no longer drives the panel, then makes
        /// sure the new content ends up a child of the panel even if an earlier request removed it,
        /// and finally reports the transition's old content.
        /// </summary>
        void TransitionalTransition_Completed(object? sender, Transitionals.Transition.CompletedEventArgs e)
        {
            var transition = (Transitionals.Transition)sender!;
            transition.HideRequested -= TransitionalTransition_HideRequested;
            transition.AddRequested -= TransitionalTransition_AddRequested;
            transition.RemoveRequested -= TransitionalTransition_RemoveRequested;
            transition.Completed -= TransitionalTransition_Completed;


            var t = _newElement.GetType();
            if (!_panel.Children.Contains(e.NewContent))
            {
                // Add new element to panel (invisible, just after old element).
                _panel.Children.Add(e.NewContent);
            }

            OnTransitionCompleted(new FieldEventArgs<DependencyObject>(e.OldContent));
        }

        /// <summary>
        /// Carries the old content that the listener should deal with: an element, a caller's
        /// brush, or null.
        /// </summary>
        public event EventHandler<FieldEventArgs<DependencyObject>>? TransitionCompleted;

        protected virtual void OnTransitionCompleted(FieldEventArgs<DependencyObject> e)
        {
            TransitionCompleted?.Invoke(this, e);
        }

        #endregion

        #region CreateTransitional

        /// <summary>
        /// Matches the name case-insensitively under the current culture and builds the matching
        /// Transitionals transition; unknown names and metadata that is not in this list give null.
        /// </summary>
        static Transitionals.Transition? CreateTransitional(TransitionData transitionData)
        {
            TransitionMetadata? metadata = TransitionMetadata.All.FirstOrDefault(x =>
                x.Name.Equals(transitionData.Name, StringComparison.CurrentCultureIgnoreCase)
            );

            if (metadata == null)
                return null;

            Transitionals.Transition? transition;
            if (metadata == TransitionMetadata.Checkerboard)
            {
                transition = new Transitionals.Transitions.CheckerboardTransition();
            }
            else if (metadata == TransitionMetadata.DiagonalWipe)
            {
                transition = new Transitionals.Transitions.DiagonalWipeTransition();
            }
            else if (metadata == TransitionMetadata.Diamonds)
            {
                transition = new Transitionals.Transitions.DiamondsTransition();
            }
            else if (metadata == TransitionMetadata.Door)
            {
                transition = new Transitionals.Transitions.DoorTransition();
            }
            else if (metadata == TransitionMetadata.Dots)
            {
                transition = new Transitionals.Transitions.DotsTransition();
            }
            else if (metadata == TransitionMetadata.DoubleRotateWipe)
            {
                transition = new Transitionals.Transitions.DoubleRotateWipeTransition();
            }
            else if (metadata == TransitionMetadata.Explosion)
            {
                transition = new Transitionals.Transitions.ExplosionTransition();
            }
            else if (metadata == TransitionMetadata.FadeAndBlur)
            {
                transition = new Transitionals.Transitions.FadeAndBlurTransition();
            }
            else if (metadata == TransitionMetadata.FadeAndGrow)
            {
                transition = new Transitionals.Transitions.FadeAndGrowTransition();
            }
            else if (metadata == TransitionMetadata.Flip)
            {
                transition = new Transitionals.Transitions.FlipTransition();
            }
            else if (metadata == TransitionMetadata.HorizontalBlinds)
            {
                transition = new Transitionals.Transitions.HorizontalBlindsTransition();
            }
            else if (metadata == TransitionMetadata.HorizontalWipe)
            {
                transition = new Transitionals.Transitions.HorizontalWipeTransition();
            }
            else if (metadata == TransitionMetadata.Melt)
            {
                transition = new Transitionals.Transitions.MeltTransition();
            }
            else if (metadata == TransitionMetadata.Page)
            {
                transition = new Transitionals.Transitions.PageTransition();
            }
            else if (metadata == TransitionMetadata.Roll)
            {
                transition = new Transitionals.Transitions.RollTransition();
            }
            else if (metadata == TransitionMetadata.Rotate)
            {
                transition = new Transitionals.Transitions.RotateTransition();
            }
            else if (metadata == TransitionMetadata.RotateWipe)
            {
                transition = new Transitionals.Transitions.RotateWipeTransition();
            }
            else if (metadata == TransitionMetadata.Star)
            {
                transition = new Transitionals.Transitions.StarTransition();
            }
            else if (metadata == TransitionMetadata.VerticalBlinds)
            {
                transition = new Transitionals.Transitions.VerticalBlindsTransition();
            }
            else if (metadata == TransitionMetadata.VerticalWipe)
            {
                transition = new Transitionals.Transitions.VerticalWipeTransition();
            }
            else
            {
                // The metadata exists but belongs to another kind, such as a pixel-shader effect.
                return null;
            }

            // All of the following were built on top of the Animation class, which has a Duration.
            // Only some were built upon DoubleAnimation, which supports a From and To, though.
            if (metadata.CanSetDuration && transition != null)
            {
                transition.Duration = transitionData.Duration;
            }
            return transition;
        }

        #endregion
    }
}
