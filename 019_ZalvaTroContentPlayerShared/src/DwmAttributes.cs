/*
 * Turns off Aero Peek handling and animated transitions for a window by setting Desktop Window
 * Manager attributes through DwmSetWindowAttribute in dwmapi.dll.
 */
using System;

using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace ZalvaTro.ContentPlayerShared
{
    internal static class DwmAttributes
    {
        private enum DWMNCRENDERINGPOLICY : uint
        {
            UseWindowStyle, 
            Disabled, 
            Enabled, 
            Last 
        }; 

        private enum DWMWINDOWATTRIBUTE : uint
        {
            /// <summary>
            /// Numbering starts at 1 so that each member matches the native DWMWINDOWATTRIBUTE
            /// value passed to dwmapi.
            /// </summary>
            NCRenderingEnabled = 1,
            NCRenderingPolicy,
            TransitionsForceDisabled,
            AllowNCPaint,
            CaptionButtonBounds,
            NonClientRtlLayout,
            ForceIconicRepresentation,
            Flip3DPolicy,
            ExtendedFrameBounds,
            HasIconicBitmap,
            DisallowPeek,
            ExcludedFromPeek,
            Cloak,
            Cloaked,
            FreezeRepresentation
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(
            IntPtr hwnd,
            DWMWINDOWATTRIBUTE attr,
            ref int attrValue,
            int attrSize);

        /// <summary>
        /// Each call passes an int 1, meaning true, by reference with its 4-byte size. The HRESULT
        /// from each call is discarded, so a failed attribute does not stop the next one.
        /// </summary>
        public static void DisableUnnecessaryDwmFeatures(IntPtr pWnd)
        {
            int disablePeek = 1; 
            DwmSetWindowAttribute(pWnd, DWMWINDOWATTRIBUTE.DisallowPeek, ref disablePeek, sizeof(int));

            int excludeFromPeek = 1;
            DwmSetWindowAttribute(pWnd, DWMWINDOWATTRIBUTE.ExcludedFromPeek, ref excludeFromPeek, sizeof(int));

            int forceDisableTransitions = 1;
            DwmSetWindowAttribute(pWnd, DWMWINDOWATTRIBUTE.TransitionsForceDisabled, ref forceDisableTransitions, sizeof(int));
        }
    }
}
