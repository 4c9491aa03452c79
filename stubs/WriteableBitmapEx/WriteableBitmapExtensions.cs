// Stand-in for WriteableBitmapEx (WriteableBitmapExtensions.GetBitmapContext, Blit, BlendMode), a WriteableBitmap
// drawing library that no registry serves. Called members only, written from APNGHelper. Bitmaps are 32-bit
// premultiplied BGRA (Pbgra32). Blit scales the source rectangle to the destination rectangle (nearest pixel) and
// composites it: Alpha blends source over destination, None copies.
using System;

namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        public enum BlendMode
        {
            Alpha,
            None
        }

        /// <summary>Locks the bitmap's back buffer until the returned context is disposed.</summary>
        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp)
        {
            return new BitmapContext(bmp);
        }

        public static unsafe void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect, BlendMode blendMode = BlendMode.Alpha)
        {
            if (source == null)
                return;

            var srcWidth = source.PixelWidth;
            var srcHeight = source.PixelHeight;
            var srcPixels = new int[srcWidth * srcHeight];
            source.CopyPixels(srcPixels, srcWidth * 4, 0);

            var dstWidth = bmp.PixelWidth;
            var dstHeight = bmp.PixelHeight;
            var dx0 = (int)destRect.X;
            var dy0 = (int)destRect.Y;
            var dw = (int)destRect.Width;
            var dh = (int)destRect.Height;
            if (dw <= 0 || dh <= 0 || sourceRect.Width <= 0 || sourceRect.Height <= 0)
                return;

            var ownLock = !BitmapContext.IsLocked(bmp);
            if (ownLock)
                bmp.Lock();
            try
            {
                var dst = (int*)bmp.BackBuffer;
                var stride = bmp.BackBufferStride / 4;
                for (var y = 0; y < dh; y++)
                {
                    var ty = dy0 + y;
                    if (ty < 0 || ty >= dstHeight)
                        continue;
                    var sy = (int)(sourceRect.Y + y * sourceRect.Height / dh);
                    if (sy < 0 || sy >= srcHeight)
                        continue;
                    for (var x = 0; x < dw; x++)
                    {
                        var tx = dx0 + x;
                        if (tx < 0 || tx >= dstWidth)
                            continue;
                        var sx = (int)(sourceRect.X + x * sourceRect.Width / dw);
                        if (sx < 0 || sx >= srcWidth)
                            continue;

                        var s = srcPixels[sy * srcWidth + sx];
                        var d = dst + ty * stride + tx;
                        *d = blendMode == BlendMode.Alpha ? Over(s, *d) : s;
                    }
                }
                bmp.AddDirtyRect(new Int32Rect(0, 0, dstWidth, dstHeight));
            }
            finally
            {
                if (ownLock)
                    bmp.Unlock();
            }
        }

        /// <summary>Premultiplied "source over destination".</summary>
        private static int Over(int src, int dst)
        {
            var sa = (src >> 24) & 0xFF;
            if (sa == 255)
                return src;
            if (sa == 0)
                return dst;
            var inv = 255 - sa;
            int Channel(int shift) => Math.Min(255, ((src >> shift) & 0xFF) + (((dst >> shift) & 0xFF) * inv + 127) / 255);
            return (Channel(24) << 24) | (Channel(16) << 16) | (Channel(8) << 8) | Channel(0);
        }
    }

    /// <summary>Keeps a WriteableBitmap locked while drawing; Dispose unlocks it.</summary>
    public sealed class BitmapContext : IDisposable
    {
        [ThreadStatic] private static System.Collections.Generic.HashSet<WriteableBitmap> _locked;

        private readonly WriteableBitmap _bitmap;

        internal BitmapContext(WriteableBitmap bitmap)
        {
            _bitmap = bitmap;
            _locked ??= new System.Collections.Generic.HashSet<WriteableBitmap>();
            if (_locked.Add(bitmap))
                bitmap.Lock();
            else
                _bitmap = null;
        }

        internal static bool IsLocked(WriteableBitmap bitmap) => _locked != null && _locked.Contains(bitmap);

        public void Dispose()
        {
            if (_bitmap == null)
                return;
            _locked.Remove(_bitmap);
            _bitmap.Unlock();
        }
    }
}
