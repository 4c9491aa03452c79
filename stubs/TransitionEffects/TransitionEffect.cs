// Stand-in for the TransitionEffects library (WPF pixel-shader transitions, not served by any registry): the base
// effect with the old content as a brush and a 0..1 Progress, and the effects PixelShaderTransition creates by name.
// No compiled pixel shader is loaded, so they don't render.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TransitionEffects
{
    public abstract class TransitionEffect : ShaderEffect
    {
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(
            nameof(Progress), typeof(double), typeof(TransitionEffect), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty OldImageProperty = DependencyProperty.Register(
            nameof(OldImage), typeof(Brush), typeof(TransitionEffect), new UIPropertyMetadata(null));

        /// <summary>0 shows the old image only, 1 the new content only.</summary>
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }

        public Brush OldImage { get => (Brush)GetValue(OldImageProperty); set => SetValue(OldImageProperty, value); }
    }

    public class SlideInTransitionEffect : TransitionEffect
    {
        public static readonly DependencyProperty SlideAmountProperty = DependencyProperty.Register(
            nameof(SlideAmount), typeof(Point), typeof(SlideInTransitionEffect), new UIPropertyMetadata(new Point(1.0, 0.0)));

        public Point SlideAmount { get => (Point)GetValue(SlideAmountProperty); set => SetValue(SlideAmountProperty, value); }
    }

    public class BandedSwirlTransitionEffect : TransitionEffect { }
    public class BlindsTransitionEffect : TransitionEffect { }
    public class BloodTransitionEffect : TransitionEffect { }
    public class CircleRevealTransitionEffect : TransitionEffect { }
    public class CircleStretchTransitionEffect : TransitionEffect { }
    public class CircularBlurTransitionEffect : TransitionEffect { }
    public class CloudRevealTransitionEffect : TransitionEffect { }
    public class CrumbleTransitionEffect : TransitionEffect { }
    public class DisolveTransitionEffect : TransitionEffect { }
    public class DropFadeTransitionEffect : TransitionEffect { }
    public class FadeTransitionEffect : TransitionEffect { }
    public class LeastBrightTransitionEffect : TransitionEffect { }
    public class LineRevealTransitionEffect : TransitionEffect { }
    public class MostBrightTransitionEffect : TransitionEffect { }
    public class PixelateTransitionEffect : TransitionEffect { }
    public class PixelateInTransitionEffect : TransitionEffect { }
    public class PixelateOutTransitionEffect : TransitionEffect { }
    public class RadialBlurTransitionEffect : TransitionEffect { }
    public class RadialWiggleTransitionEffect : TransitionEffect { }
    public class RandomCircleRevealTransitionEffect : TransitionEffect { }
    public class RippleTransitionEffect : TransitionEffect { }
    public class RotateCrumbleTransitionEffect : TransitionEffect { }
    public class SaturateTransitionEffect : TransitionEffect { }
    public class ShrinkTransitionEffect : TransitionEffect { }
    public class SmoothSwirlGridTransitionEffect : TransitionEffect { }
    public class SwirlGridTransitionEffect : TransitionEffect { }
    public class SwirlTransitionEffect : TransitionEffect { }
    public class WaterTransitionEffect : TransitionEffect { }
    public class WaveTransitionEffect : TransitionEffect { }
}
