/*
 * Adds a button set, a default result and a result callback to the caption, text and icon held by
 * MessageInfo. ProcessCallback passes the user's chosen result to that callback.
 */
using System;

namespace ZalvaTro.UtilWpf.ViewModels.Dialogs;

#nullable disable

public class MessageCustom : MessageInfo
{
    public MessageButtons Buttons
    {
        get;
    }

    public MessageResult DefaultResult
    {
        get;
    }

    public Action<MessageResult> Callback
    {
        get;
    }

    public MessageCustom(string caption,
        string message,
        MessageButtons buttons,
        MessageImage icon,
        MessageResult defaultResult,
        Action<MessageResult> callback)
        : base(caption,
            message,
            icon)
    {
        Buttons = buttons;
        DefaultResult = defaultResult;
        Callback = callback;
    }

    /// <summary>
    /// Invokes Callback directly, so a null callback given to the constructor throws here.
    /// </summary>
    public void ProcessCallback(MessageResult result)
    {
        Callback(result);
    }
}
