/*
 * Collects Win32 constants, structs and imports for message handling and for drawing
 * per-pixel-alpha layered windows. With these APIs the usual sequence is: create a compatible DC,
 * select a bitmap into it, and call UpdateLayeredWindow with a BLENDFUNCTION and ULW_ALPHA. Then
 * select the old object back and delete the DC.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ZalvaTro.PlayerManagerLink;
using ContentManager.Util;
using BOOL = ContentManager.Util.PInvoke.BOOL;

namespace ContentManager.UI.Controls
{
    public static class PInvoke
    {
        /// <summary>
        /// WM messages
        /// </summary>
        public const UInt32 WM_QUERYENDSESSION = 0x11;
        public const UInt32 WM_LBUTTONDBLCLK = 0x203;
        public const UInt32 WM_KEYDOWN = 0x0100;
        public const UInt32 WM_KEYUP = 0x0101;

        /// <summary>
        /// Layered window constants
        /// </summary>
        public const byte AC_SRC_OVER = 0;
        /// <summary>
        /// Makes the blend use the source bitmap's per-pixel alpha, which expects premultiplied
        /// colours.
        /// </summary>
        public const byte AC_SRC_ALPHA = 1;
        public const Int32 ULW_ALPHA = 2;
        /// <summary>
        /// A window must carry this extended style before UpdateLayeredWindow can draw it.
        /// </summary>
        public const uint WS_EX_LAYERED = 0x00080000;

        /// <summary>Window messages handled in WndProc overrides.</summary>
        public enum WindowMessages
        {
            /// <summary>
            /// WM_SIZING arrives while a window edge is dragged. Its lParam points to a RECT that a
            /// handler may change to constrain the size.
            /// </summary>
            WMSizing = 0x0214,
        }

        /// <summary>The edge a WM_SIZING message drags (its wParam).</summary>
        public enum WindowsMessageWParam
        {
            /// <summary>
            /// Each corner equals the sum of its two edges, for example bottom-right 8 = right 2 +
            /// bottom 6.
            /// </summary>
            WmszLeft = 1,
            WmszRight = 2,
            WmszTop = 3,
            Wmsz_TopLeft = 4,
            Wmsz_TopRight = 5,
            WmszBottom = 6,
            Wmsz_BottomLeft = 7,
            Wmsz_BottomRight = 8,
        }

        /// <summary>
        /// Sequential layout keeps the field order identical to the native struct, so it can be
        /// marshalled by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public Int32 Left;
            public Int32 Top;
            public Int32 Right;
            public Int32 Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public POINT(Int32 x, Int32 y)
            {
                this.x = x;
                this.y = y;
            }
            public Int32 x;
            public Int32 y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public SIZE(Int32 cx, Int32 cy)
            {
                this.cx = cx;
                this.cy = cy;
            }
            public SIZE(Size sz) : this(sz.Width, sz.Height) { }
            public Int32 cx;
            public Int32 cy;
        } 

        /// <summary>
        /// Pack = 1 keeps the four bytes contiguous, matching the native four-byte BLENDFUNCTION.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        } 

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(ContentManager.Util.PInvoke.SystemMetric smIndex);

        /// <summary>
        /// SetLastError = true lets callers read the Win32 error through Marshal.GetLastWin32Error
        /// after a failed call.
        /// </summary>
        [DllImportAttribute("user32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL UpdateLayeredWindow(
            IntPtr hwnd,
            IntPtr hdcDst,
            ref PInvoke.POINT pptDst,
            ref SIZE psize,
            IntPtr hdcSrc,
            ref PInvoke.POINT pprSrc,
            Int32 crKey,
            ref BLENDFUNCTION pblend,
            Int32 dwFlags);

        [DllImportAttribute("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImportAttribute("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL DeleteDC(IntPtr hdc);
    
        /// <summary>
        /// Returns the previously selected object, which has to be selected back before the DC is
        /// deleted.
        /// </summary>
        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
    }
}
