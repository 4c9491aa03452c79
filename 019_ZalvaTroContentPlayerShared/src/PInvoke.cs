using System;
using System.Runtime.InteropServices;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// Win32 functions and structures (user32) the player's window uses: the key event the keyboard
    /// hook posts to it, the foreground window, and the window's system menu.
    /// </summary>
    public static class PInvoke
    {
        /// <summary>
        /// A key the keyboard hook intercepted, marshalled to unmanaged memory and posted to the
        /// player's window (which reads and frees it).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct KeyEvent
        {
            public int KeyCode;
            public char Character;
            public int Modifiers;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bRevert);

        [DllImport("user32.dll")]
        public static extern int GetMenuItemCount(IntPtr hMenu);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool InsertMenu(IntPtr hMenu, uint uPosition, uint uFlags, uint uIDNewItem, string lpNewItem);
    }
}
