/*
 * Lists two effect source kinds, fixed to integer values zero and one.
 */
namespace ContentManager.Util;

public enum EffectSourceType
{
    System = 0,
    PixelShader = 1,
}
