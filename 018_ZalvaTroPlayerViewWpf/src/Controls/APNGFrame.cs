using ContentManager.DataModel;
using ZalvaTro.Base;
using LibAPNG;
using Signage;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using SystemColors = System.Windows.SystemColors;


namespace ZalvaTro.PlayerViewWpf.Controls
{
    /// <summary>
    /// One frame of an animated PNG. The encoded frame stays in memory and is decoded on first
    /// access to FrameTexture.
    /// </summary>
    internal class APNGFrame : IDisposable
    {
        internal BlendOps BlendOp;
        internal TimeSpan DelayTime;
        internal DisposeOps DisposeOp;

        internal MemoryStream _TextureStream; // Texture raw data

        internal bool _CacheTexture;
        internal WriteableBitmap _FrameTexture;

        internal int Height; // Frame height
        internal int Width; // Frame width

        internal int X; // X offset of this frame
        internal int Y; // Y offset of this frame

        internal APNGFrame(Frame frame, bool cacheTexture)
        {
            BadImageFormat = false;
            _FrameTexture = null;
            _CacheTexture = cacheTexture;

            // If  not the default image
            if (frame.fcTLChunk != null)
            {
                // Geometry and timing come from the fcTL chunk. Without one, the frame is the
                // default image, covering the whole IHDR area with no delay.
                X = (int)frame.fcTLChunk.XOffset;
                Y = (int)frame.fcTLChunk.YOffset;

                Width = (int)frame.fcTLChunk.Width;
                Height = (int)frame.fcTLChunk.Height;

                BlendOp = frame.fcTLChunk.BlendOp;
                DisposeOp = frame.fcTLChunk.DisposeOp;

                // The delay is DelayNum/DelayDen seconds, expressed in 100 ns ticks. Example: 1/10
                // gives 10,000,000 × 1 / 10 = 1,000,000 ticks, which is 100 ms.
                // A denominator of 0 means 100 (hundredths of a second).
                DelayTime = new TimeSpan((long)(10000000UL * frame.fcTLChunk.DelayNum) / (frame.fcTLChunk.DelayDen == 0 ? 100L : (long)frame.fcTLChunk.DelayDen));
            }
            else
            {
                X = 0;
                Y = 0;

                Width = frame.IHDRChunk.Width;
                Height = frame.IHDRChunk.Height;

                BlendOp = BlendOps.APNGBlendOpSource;
                DisposeOp = DisposeOps.APNGDisposeOpNone;

                DelayTime = new TimeSpan(0);
            }

            // Create and save an in memory stream for the frame encoded as png
            _TextureStream = new MemoryStream(frame.GetStream().ToArray());
        }

        // Texture containing frame data
        internal WriteableBitmap FrameTexture
        {
            get
            {
                // A cached texture is returned as is. An uncached frame is decoded again on every
                // access and yields a new bitmap each time.
                if (_FrameTexture != null)
                    return _FrameTexture;

                WriteableBitmap NewFrameTexture = null;

                // The stream is rewound because an earlier decode leaves it at the end. Frames are
                // converted to Pbgra32 so they all share one premultiplied pixel format.
                try
                {
                    // Check if no sizes fields in the IHDR or fcTL chunks
                    if (Width == 0 || Height == 0)
                    {
                        // if so, the format is wrong, no need to continue
                        BadImageFormat = true;

                        return null;
                    }

                    // Go back to the beginning of the stream
                    _TextureStream.Seek(0, SeekOrigin.Begin);

                    // Create the new texture as WriteableBitmap
                    NewFrameTexture =
                        new WriteableBitmap(
                            new FormatConvertedBitmap(
                                BitmapDecoder.Create(_TextureStream, BitmapCreateOptions.None, BitmapCacheOption.None).Frames[0],
                                PixelFormats.Pbgra32,
                                null,
                                0));
                }
                // X and Y and Width and Height fields don't exist
                catch (NullReferenceException bif)
                {
                    // The image format is bad
                    BadImageFormat = true;
                    NewFrameTexture = null;

                    Console.WriteLine(bif);
                }
                catch(Exception e)
                {
                    NewFrameTexture = null;

                    Console.WriteLine(e);
                }

                // If the texture exists and it must be cached
                if (_CacheTexture && NewFrameTexture != null)
                {
                    // Cache it
                    _FrameTexture = NewFrameTexture;

                    // Close and dispose of the texture stream
                    _TextureStream?.Close();
                    // The encoded stream is dropped only once a texture is cached; uncached frames
                    // keep it for the next decode.
                    _TextureStream?.Dispose();
                    _TextureStream = null;
                }

                // Return the texture
                return NewFrameTexture;
            }
        }

        internal bool BadImageFormat { get; set; }

        // Tells if the frame is cached in RAM
        internal bool IsCachedInRam => _CacheTexture;

        public void Dispose()
        {
            // Only the cached texture is dropped.
            _FrameTexture = null;
        }
    }
}
