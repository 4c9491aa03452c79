/*
 * Declares a factory that creates new cached image converters.
 */
namespace ZalvaTro.Download.Cache
{
    public interface ICachedImageConverterFactory
    {
        ICachedImageConverter CreateImageConverter();
    }
}
