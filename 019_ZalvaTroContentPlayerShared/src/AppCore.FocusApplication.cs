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
                if (ContentManager.Util.PInvoke.IsIconic(hWnd))
                {
                    ContentManager.Util.PInvoke.ShowWindowAsync(hWnd, ContentManager.Util.PInvoke.SW_RESTORE);
                }
                ContentManager.Util.PInvoke.SetForegroundWindow(hWnd);
            }
        }
    }
}
