// Stand-in for the ShaderEffectLibrary (not served by any registry): the library's shader effects the callers create
// by name. No compiled pixel shader is loaded, so they don't render.
namespace ShaderEffectLibrary
{
    public class BandedSwirlEffect : ZalvatroShaderEffect { }
    public class BloomEffect : ZalvatroShaderEffect { }
    public class BrightExtractEffect : ZalvatroShaderEffect { }
    public class ColorKeyAlphaEffect : ZalvatroShaderEffect { }
    public class ColorToneEffect : ZalvatroShaderEffect { }
    public class ContrastAdjustEffect : ZalvatroShaderEffect { }
    public class DirectionalBlurEffect : ZalvatroShaderEffect { }
    public class EmbossedEffect : ZalvatroShaderEffect { }
    public class GloomEffect : ZalvatroShaderEffect { }
    public class GrowablePoissonDiskEffect : ZalvatroShaderEffect { }
    public class InvertColorEffect : ZalvatroShaderEffect { }
    public class LightStreakEffect : ZalvatroShaderEffect { }
    public class MagnifyEffect : ZalvatroShaderEffect { }
    public class MonochromeEffect : ZalvatroShaderEffect { }
    public class PinchEffect : ZalvatroShaderEffect { }
    public class PixelateEffect : ZalvatroShaderEffect { }
    public class RippleEffect : ZalvatroShaderEffect { }
    public class SharpenEffect : ZalvatroShaderEffect { }
    public class SmoothMagnifyEffect : ZalvatroShaderEffect { }
    public class SwirlEffect : ZalvatroShaderEffect { }
    public class ToneMappingEffect : ZalvatroShaderEffect { }
    public class ToonShaderEffect : ZalvatroShaderEffect { }
    public class ZoomBlurEffect : ZalvatroShaderEffect { }
}
