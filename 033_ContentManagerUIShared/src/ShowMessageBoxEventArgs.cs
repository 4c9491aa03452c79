/*
 * Carries a message and caption for a handler to show in a message box, and the handler's answer
 * back.
 */
using System;

namespace ContentManager.UI.Shared;

public class ShowMessageBoxEventArgs : EventArgs
{
    public ShowMessageBoxEventArgs(string message, string caption)
    {
        Message = message;
        Caption = caption;
    }

    /// <summary>
    /// A question: the box offers OK and Cancel, and only OK counts as confirmed.
    /// </summary>
    public ShowMessageBoxEventArgs(string message, string caption, bool okCancel) : this(message, caption)
    {
        MessageBoxButtons = okCancel ? System.Windows.Forms.MessageBoxButtons.OKCancel : System.Windows.Forms.MessageBoxButtons.OK;
    }

    /// <summary>
    /// OK unless the three-argument constructor asked for OKCancel.
    /// </summary>
    public System.Windows.Forms.MessageBoxButtons MessageBoxButtons { get; private set; } = System.Windows.Forms.MessageBoxButtons.OK;

    public string Message { get; private set; }

    public string Caption { get; private set; }

    /// <summary>
    /// Set by the handler; the raiser reads it after the event returns, and it stays false if no
    /// handler sets it.
    /// </summary>
    public bool MessageBoxResult { get; set; }
}
