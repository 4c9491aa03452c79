// Stand-in for the ShaderEffectLibrary (not served by any registry): blend-mode effects, which blend the element
// (Input) with a second brush (BInput). No compiled pixel shader is loaded, so they don't render.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ShaderEffectLibrary
{
    public abstract class BlendModeEffect : ZalvatroShaderEffect
    {
        public static readonly DependencyProperty BInputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("BInput", typeof(BlendModeEffect), 1);

        public Brush BInput
        {
            get => (Brush) GetValue(BInputProperty);
            set => SetValue(BInputProperty, value);
        }
    }

    public class MultiplyEffect : BlendModeEffect
    {
    }
}
