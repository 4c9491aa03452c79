// Stand-in for the outside low-level keyboard hook: it keeps the parameters it is given; no OS hook is installed, so
// KeyIntercepted is never raised.
using System;

namespace ZalvaTro.ContentPlayerShared
{
    public class KeyboardHookEventArgs : EventArgs
    {
        public KeyboardHookEventArgs(int keyCode, char character, int modifiers)
        {
            KeyCode = keyCode;
            Character = character;
            Modifiers = modifiers;
        }

        /// <summary>The virtual-key code.</summary>
        public int KeyCode { get; }

        /// <summary>The character the key gives, 0 when none.</summary>
        public char Character { get; }

        /// <summary>The modifier keys held (1 Alt, 2 Ctrl, 4 Shift).</summary>
        public int Modifiers { get; }
    }

    public class KeyboardHook : IDisposable
    {
        [Flags]
        public enum Parameters
        {
            None = 0,
            AllowAltTab = 1,
            AllowWindowsKey = 2,
            PassAllKeysToNextApp = 4,
        }

        public Parameters CurrentParameters { get; private set; }

        public event EventHandler<KeyboardHookEventArgs> KeyIntercepted;

        public void SetParameters(Parameters parameters)
        {
            CurrentParameters |= parameters;
        }

        public void Dispose()
        {
            KeyIntercepted = null;
        }
    }
}
