using System;
using ContentManager.Util;

namespace ZalvaTro.ContentPlayerShared
{
    public abstract partial class AppCore
    {
        /// <summary>
        /// Brings the given window to the front, restoring it first when it is minimised. A zero
        /// handle (window not found) does nothing.
        /// </summary>
        protected internal static void FocusApplication(IntPtr hWnd)
        {
            if (IntPtr.Zero != hWnd)
            {
                if (PInvoke.IsIconic(hWnd))
                {
                    PInvoke.ShowWindowAsync(hWnd, PInvoke.SW_RESTORE);
                }
                PInvoke.SetForegroundWindow(hWnd);
            }
        }
    }
}
