
/*
 * Event data for showing a message box. Message and caption default to shared UI strings, and the
 * handler reports its answer through Result.
 */
namespace ContentManager.Loader;
public class ShowMessageBoxDialogEventArgs : System.EventArgs
{
    public string Message { get; set; } = UI.Strings.UnexpectedError;
    public string Caption { get; set; } = UI.Strings.HumanErrorTitle;

    public ShowMessageBoxDialogEventArgs() { }
    public ShowMessageBoxDialogEventArgs(string message, string caption)
    {
        Message = message;
        Caption = caption;
    }

    public bool Result { get; set; }
}
