/*
 * Image object whose properties all stay at their defaults: null, zero size and false.
 */
using ZalvaTro.Base;

namespace ContentPlayerService
{
    internal class DummyCachedImage : ICachedImage
    {
        public object NativeImage { get; }
        public SizeI Size { get; }
        public bool MaybeAnimatedGif { get; }
    }
}
