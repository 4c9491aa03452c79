// Stand-in for the ShaderEffectLibrary (not served by any registry): base class of the library's shader effects.
// No compiled pixel shader is loaded, so these effects don't render.
using System.Windows.Media.Effects;

namespace ShaderEffectLibrary
{
    public abstract class ZalvatroShaderEffect : ShaderEffect
    {
        /// <summary>
        /// Releases the effect's shader resources: the pixel shader is dropped.
        /// </summary>
        public void Release()
        {
            PixelShader = null;
        }
    }
}
