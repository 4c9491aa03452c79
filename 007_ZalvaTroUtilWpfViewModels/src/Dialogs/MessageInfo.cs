/*
 * Holds a dialog's caption, message text and icon. All three are read-only and fixed at
 * construction.
 */
namespace ZalvaTro.UtilWpf.ViewModels.Dialogs;

#nullable disable

public class MessageInfo
{
    public string Caption
    {
        get;
    }

    public string Message
    {
        get;
    }

    public MessageImage Icon
    {
        get;
    }

    public MessageInfo(string caption,
        string message,
        MessageImage icon)
    {
        Caption = caption;
        Message = message;
        Icon = icon;
    }
}
