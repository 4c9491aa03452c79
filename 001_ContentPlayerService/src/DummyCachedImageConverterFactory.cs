/*
 * Hands out a new converter on each call; it yields images that have only default properties.
 */
using ZalvaTro.Download.Cache;

namespace ContentPlayerService
{
    internal class DummyCachedImageConverterFactory : ICachedImageConverterFactory
    {
        public ICachedImageConverter CreateImageConverter()
        {
            return new DummyCachedImageConverter();
        }
    }
}
