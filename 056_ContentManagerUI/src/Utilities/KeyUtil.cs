/*
 * Converts a WPF key event into a Windows Forms KeyEventArgs, so WinForms-style key handling can
 * run on WPF input.
 */
using System.Windows.Forms;
using WpfKeyEventArgs = System.Windows.Input.KeyEventArgs;
using WpfKeys = System.Windows.Input.Key;
using WpfModifierKeys = System.Windows.Input.ModifierKeys;

namespace ContentManager.UI.Utilities;

public static class KeyUtil
{
    public static KeyEventArgs ToWinForms(this WpfKeyEventArgs keyEventArgs)
    {
        // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
        var key = keyEventArgs.Key == WpfKeys.System ? keyEventArgs.SystemKey : keyEventArgs.Key;
        var mod = keyEventArgs.KeyboardDevice.Modifiers.ToWinForms();

        // Keys keeps the virtual-key code in its low bits and the modifier flags in its high bits,
        // so the Win32 code from KeyInterop is ORed with the modifiers.
        return new KeyEventArgs((Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(key) | mod);
    }

    /// <summary>
    /// Adds a Keys flag for Control, Shift and Alt; other modifiers add nothing.
    /// </summary>
    private static Keys ToWinForms(this WpfModifierKeys modifier)
    {
        var keys = Keys.None;
        if (modifier.HasFlag(WpfModifierKeys.Control))
        {
            keys |= Keys.Control;
        }

        if (modifier.HasFlag(WpfModifierKeys.Shift))
        {
            keys |= Keys.Shift;
        }

        if (modifier.HasFlag(WpfModifierKeys.None))
        {
            keys |= Keys.None;
        }

        if (modifier.HasFlag(WpfModifierKeys.Alt))
        {
            keys |= Keys.Alt;
        }

        if (modifier.HasFlag(WpfModifierKeys.Windows))
        {
            //Whould be Keys.win but it is not avaible.
        }

        return keys;
    }
}
