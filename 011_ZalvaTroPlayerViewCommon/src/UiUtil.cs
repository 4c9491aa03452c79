/*
 * Static helpers for drawing and display metrics: one sets a GDI+ Graphics to its highest-quality
 * modes, one reads an image file's pixel size by loading it as a bitmap, and the rest report the
 * system DPI. DpiX and DpiY query the device capability once, cache it, and fall back to 96 on
 * failure, and the scale properties divide by 96.
 */
using ContentManager.Util;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Drawing = System.Drawing;

namespace ZalvaTro.PlayerViewCommon
{
    public class UiUtil
    {                                
        public static void SetHighQualityRendering(Drawing.Graphics g)
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        }

        public static void GetImageDimensionsGdi(string path, out int width, out int height)
        {            
            using (var file = File.OpenRead(path))
            using (var bitmap = new Drawing.Bitmap(file))
            {
                width = bitmap.Width;
                height = bitmap.Height;
            }
        }
        
        /// <summary>
        /// Scale relative to the 96 DPI baseline, e.g. 144 DPI gives 144 / 96 = 1.5; exactly 96
        /// returns 1 without dividing.
        /// </summary>
        public static double DpiScaleX =>
            DpiX == 96 ? 1d : (DpiX / 96d);

        public static double DpiScaleY =>
            DpiY == 96 ? 1d : (DpiY / 96d);

        /// <summary>
        /// -1 marks a value not yet queried; once set, from the device or the 96 fallback, it is
        /// reused for the life of the process.
        /// </summary>
        private static int _dpiX = -1;
        private static int _dpiY = -1;

        public static int DpiX
        {
            get
            {
                if (_dpiX < 0)
                {
                    try
                    {
                        _dpiX = GetDeviceCap(PInvoke.DeviceCap.LOGPIXELSX);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Presentation." + nameof(DpiX) + " failed. Defaulting to 96.", ex);
                        _dpiX = 96;
                    }
                }

                return _dpiX;
            }
        }

        public static int DpiY
        {
            get
            {
                if (_dpiY < 0)
                {
                    try
                    {
                        _dpiY = GetDeviceCap(PInvoke.DeviceCap.LOGPIXELSY);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Presentation." + nameof(DpiY) + " failed. Defaulting to 96.", ex);
                        _dpiY = 96;
                    }
                }

                return _dpiY;
            }
        }

        private static int GetDeviceCap(int index)
        {
            IntPtr hMonitor = IntPtr.Zero;
            // A zero window handle asks GetDC for the device context of the whole screen; a zero
            // result means it failed and is raised as a Win32Exception carrying the last error.
            IntPtr hDC = ContentManager.Util.PInvoke.GetDC(hMonitor);

            if (hDC == IntPtr.Zero)
            {
                throw new Win32Exception();
            }

            try
            {
                return PInvoke.GetDeviceCaps(new HandleRef(null, hDC), index);
            }
            finally
            {
                // The device context is released in finally so it is returned even if
                // GetDeviceCaps throws.
                ContentManager.Util.PInvoke.ReleaseDC(hMonitor, hDC);
            }            
        }
    }
}
