/*
 * Blends from an old brush to a new element with a shader effect whose Progress is animated from 0
 * to 1. Create maps a transition name to a TransitionEffect, returning null for names it has no
 * effect for. Start sets the brush as the effect's OldImage, attaches the effect to the new
 * element and begins the animation, unless the brush's Transitionability disallows the name.
 * Either way the run ends in RaiseCompleted, which clears the held state, removes the effect and
 * raises Completed with the old brush and new element.
 */
using ContentManager.DataModel;
using static Logging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using TransitionEffects;

namespace ZalvaTro.PlayerViewWpf.Transitions
{
    public class PixelShaderTransition
    {
        #region Fields

        readonly TransitionData _data;
        readonly TransitionEffect _effect;
        /// <summary>
        /// The old brush and new element are held only between Start and RaiseCompleted.
        /// </summary>
        Brush? _oldBrush;
        FrameworkElement? _newElement;

        #endregion

        #region Ctors and such

        /// <summary>
        /// Protected, so instances come from Create or a subclass; a null effect throws.
        /// </summary>
        protected PixelShaderTransition(TransitionData data, TransitionEffect effect)
        {
            _data = data;
            _effect = effect ?? throw new ArgumentNullException("effect");
        }

        /// <summary>
        /// Fields are copied and cleared before the event, so handlers see an idle instance and a
        /// Start called from a handler isn't undone. Removing the effect lets the new element
        /// render without the shader afterwards.
        /// </summary>
        protected void RaiseCompleted()
        {
            // Clear our reference to the old brush so that the TransitionPanel
            //  can make its determination of whether to remove the old content.
            Brush? oldBrush = _oldBrush;
            _oldBrush = null;

            FrameworkElement? newElement = _newElement;
            _newElement = null;

            if (newElement != null)
                newElement.Effect = null;

            OnCompleted(new TransitionEventArgs(oldBrush, newElement));
        }

        #endregion

        #region Events and such

        public event EventHandler<TransitionEventArgs>? Completed;
        protected virtual void OnCompleted(TransitionEventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        public void Start(Brush oldBrush, FrameworkElement newElement)
        {
            _oldBrush = oldBrush;
            _newElement = newElement;

            Transitionability? transitionability = Transitionability.GetTransitionability(oldBrush);
            // A brush with no attached Transitionability allows every name; a disallowed name
            // completes at once with no effect applied.
            if (transitionability == null || transitionability.IsAllowed(_data.Name))
            {
                // Begin pixel-shader transition animation
                var anim = new DoubleAnimation
                {
                    From = 0.0,
                    To = 1.0,
                    FillBehavior = FillBehavior.HoldEnd,
                };
                Transition.InitializeAnimation(anim, _data);
                // Each Start hooks a fresh animation, so its completion fires once per run.
                anim.Completed += Animation_Completed;
                _effect.OldImage = oldBrush;
                newElement.Effect = _effect;
                // OldImage and the effect are in place before Progress starts moving, and HoldEnd
                // keeps Progress at 1 until RaiseCompleted removes the effect.
                _effect.BeginAnimation(TransitionEffect.ProgressProperty, anim);
            }
            else
            {
                RaiseCompleted();
            }
        }

        /// <summary>
        /// Both the animation's end and the disallowed path finish through RaiseCompleted.
        /// </summary>
        void Animation_Completed(object? sender, EventArgs e)
        {
            RaiseCompleted();
        }

        /// <summary>
        /// Returns metadata for given transition data's name.
        /// </summary>
        /// <returns>Metadata or null if no match found.</returns>
        public static TransitionMetadata? GetMetadata(TransitionData data)
        {
            return TransitionMetadata.All.FirstOrDefault(x => x.Name.Equals(data.Name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// A null result, including for names that belong only to the Transitionals table, is what
        /// lets PanelTransitioner fall through to that table.
        /// </summary>
        public static PixelShaderTransition? Create(TransitionData data)
        {
            if (data is null)
                return null;

            if (string.IsNullOrEmpty(data.Name))
                return null;

            TransitionMetadata? metadata = GetMetadata(data);
            if (metadata == null)
                return null;

            TransitionEffect? effect;
            if (metadata == TransitionMetadata.BandedSwirl)
            {
                effect = new BandedSwirlTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Blinds)
            {
                effect = new BlindsTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Blood)
            {
                effect = new BloodTransitionEffect();
            }
            else if (metadata == TransitionMetadata.CircleReveal)
            {
                effect = new CircleRevealTransitionEffect();
            }
            else if (metadata == TransitionMetadata.CircleStretch)
            {
                effect = new CircleStretchTransitionEffect();
            }
            else if (metadata == TransitionMetadata.CircularBlur)
            {
                effect = new CircularBlurTransitionEffect();
            }
            else if (metadata == TransitionMetadata.CloudReveal)
            {
                effect = new CloudRevealTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Crumble)
            {
                effect = new CrumbleTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Dissolve)
            {
                effect = new DisolveTransitionEffect();
            }
            else if (metadata == TransitionMetadata.DropFade)
            {
                effect = new DropFadeTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Fade)
            {
                effect = new FadeTransitionEffect();
            }
            else if (metadata == TransitionMetadata.LeastBright)
            {
                effect = new LeastBrightTransitionEffect();
            }
            else if (metadata == TransitionMetadata.LineReveal)
            {
                effect = new LineRevealTransitionEffect();
            }
            else if (metadata == TransitionMetadata.MostBright)
            {
                effect = new MostBrightTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Pixelate)
            {
                effect = new PixelateTransitionEffect();
            }
            else if (metadata == TransitionMetadata.PixelateIn)
            {
                effect = new PixelateInTransitionEffect();
            }
            else if (metadata == TransitionMetadata.PixelateOut)
            {
                effect = new PixelateOutTransitionEffect();
            }
            else if (metadata == TransitionMetadata.RadialBlur)
            {
                effect = new RadialBlurTransitionEffect();
            }
            else if (metadata == TransitionMetadata.RadialWiggle)
            {
                effect = new RadialWiggleTransitionEffect();
            }
            else if (metadata == TransitionMetadata.RandomCircleReveal)
            {
                effect = new RandomCircleRevealTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Ripple)
            {
                effect = new RippleTransitionEffect();
            }
            else if (metadata == TransitionMetadata.RotateCrumble)
            {
                effect = new RotateCrumbleTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Saturate)
            {
                effect = new SaturateTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Shrink)
            {
                effect = new ShrinkTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Slide)
            {
                var tmp = new SlideInTransitionEffect();
                // The slide direction is fixed when the effect is created, so a Random setting is
                // resolved once per created transition, not once per Start.
                TransitionDirection dir = data.Direction(TransitionDirection.Random);
                // In case user has "default" 
                //  direction, select a 
                //  random (non-default) one.
                if (dir == TransitionDirection.Random)
                    dir = Transition.RandomDirection;
                // Uses the same direction vector helper as MoveTransition and stores the result on
                // the effect.
                tmp.SlideAmount = Transition.SlideAmount(dir);
                effect = tmp;
            }
            else if (metadata == TransitionMetadata.SmoothSwirlGrid)
            {
                effect = new SmoothSwirlGridTransitionEffect();
            }
            else if (metadata == TransitionMetadata.SwirlGrid)
            {
                effect = new SwirlGridTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Swirl)
            {
                effect = new SwirlTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Water)
            {
                effect = new WaterTransitionEffect();
            }
            else if (metadata == TransitionMetadata.Wave)
            {
                effect = new WaveTransitionEffect();
            }
            else
            {
                return null;
            }

            // The data is kept so that Start can check its name against the brush's
            // Transitionability and pass it to InitializeAnimation.
            return new PixelShaderTransition(data, effect);
        }

        #endregion
    }
}
