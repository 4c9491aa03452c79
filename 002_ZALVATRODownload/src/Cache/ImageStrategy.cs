/*
 * Strategy that turns a downloaded image stream into a cached image through a converter. The
 * converter comes from a static factory shared by all instances. The accessors read the native
 * image, its size and the animated-GIF hint from the loaded content.
 */
using System;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ZalvaTro.Download.Cache
{
    public class ImageStrategy : BaseStrategy
    {
        public SizeI? DesiredSize { get; set; }
        
        /// <summary>
        /// Static and shared, this must be set before any image is loaded, or CreateConverter
        /// throws.
        /// </summary>
        public static ICachedImageConverterFactory ConverterFactory { get; set; }

        /// <summary>
        /// Throws InvalidOperationException when the factory is missing or returns a null
        /// converter, so a successful call always yields a converter.
        /// </summary>
        public static ICachedImageConverter CreateConverter()
        {
            var factory = ConverterFactory
                          ?? throw new InvalidOperationException("ImageStrategy: ConverterFactory is null.");
            var converter =  factory.CreateImageConverter()
                   ?? throw new InvalidOperationException(
                       "ImageStrategy: Converter factory yielded a null converter.");
            return converter;
        }
        
        public override object LoadFromStream(Stream stream, DynamicUrl dynamicUrl)
        {
            ICachedImageConverter converter = CreateConverter();
            if (converter is null)
            {
                Logging.Logger.Error("ImageStrategy.LoadFromStream: Converter is null.");
                return null;
            }

            // DesiredSize is handed to the converter, which may scale the image. A null size
            // leaves that choice to the converter.
            return converter.Convert(stream, DesiredSize);
        }
        
        public object NativeImage => (Content as ICachedImage)?.NativeImage;
        /// <summary>
        /// The size is (-1, -1) whenever the content is not a loaded ICachedImage, for example
        /// before loading.
        /// </summary>
        public SizeI ImageSize => (Content as ICachedImage)?.Size ?? new SizeI(-1, -1);
        public bool MaybeAnimatedGif => (Content as ICachedImage)?.MaybeAnimatedGif == true;
    }
}
