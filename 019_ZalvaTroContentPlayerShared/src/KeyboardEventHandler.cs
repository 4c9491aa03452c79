using System;
using System.Runtime.InteropServices;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// Carries a key the keyboard hook intercepted to the player's window: the key event is
    /// marshalled to unmanaged memory and posted with the hook's message ID (Post); the window's
    /// message handler reads it back and frees it (Receive).
    /// </summary>
    public static class KeyboardEventHandler
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct KeyEvent
        {
            public int KeyCode;
            public char Character;
            public int Modifiers;
        }

        /// <summary>
        /// Posts the key to the window; the memory is freed here when the post fails.
        /// </summary>
        public static bool Post(IntPtr hWnd, int messageId, int keyCode, char character, int modifiers)
        {
            var keyEvent = new KeyEvent { KeyCode = keyCode, Character = character, Modifiers = modifiers };
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(KeyEvent)));
            Marshal.StructureToPtr(keyEvent, ptr, false);
            if (!ContentManager.Util.PInvoke.PostMessage(hWnd, messageId, ptr, IntPtr.Zero))
            {
                Marshal.FreeHGlobal(ptr);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the posted key and frees its memory.
        /// </summary>
        public static KeyEvent Receive(IntPtr wParam)
        {
            var keyEvent = (KeyEvent)Marshal.PtrToStructure(wParam, typeof(KeyEvent));
            Marshal.FreeHGlobal(wParam);
            return keyEvent;
        }
    }
}
