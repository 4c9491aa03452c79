// Stand-in for PInvoke.User32: the window messages, system commands and menu flags the player's window reads, and
// SetForegroundWindow (user32, as on Windows).
using System;
using System.Runtime.InteropServices;

namespace PInvoke
{
    public static partial class User32
    {
        public enum WindowMessage : int
        {
            WM_MOVE = 0x0003,
            WM_SIZE = 0x0005,
            WM_ACTIVATE = 0x0006,
            WM_QUERYENDSESSION = 0x0011,
            WM_SYSCOMMAND = 0x0112,
        }

        public enum SysCommands : int
        {
            SC_MINIMIZE = 0xF020,
            SC_MAXIMIZE = 0xF030,
            SC_CLOSE = 0xF060,
            SC_RESTORE = 0xF120,
        }

        [Flags]
        public enum MenuItemFlags : uint
        {
            MF_BYCOMMAND = 0x0000,
            MF_ENABLED = 0x0000,
            MF_GRAYED = 0x0001,
            MF_DISABLED = 0x0002,
            MF_BYPOSITION = 0x0400,
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
