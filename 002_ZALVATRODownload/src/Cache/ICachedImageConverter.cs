/*
 * Declares conversion of a stream into a cached image, with an optional size.
 */
using System.IO;
using ZalvaTro.Base;

namespace ZalvaTro.Download.Cache
{
    public interface ICachedImageConverter
    {
        ICachedImage Convert(Stream stream, SizeI? desiredSize);
    }
}
