/*
 * Ignores the stream and the requested size and returns a new empty image object on every call.
 */
using System;
using System.IO;
using ZalvaTro.Base;
using ZalvaTro.Download.Cache;

namespace ContentPlayerService
{
    internal class DummyCachedImageConverter : ICachedImageConverter
    {
        public ICachedImage Convert(Stream stream, SizeI? desiredSize)
        {
            return new DummyCachedImage();
        }
    }
}
