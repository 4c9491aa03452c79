using System;

namespace ContentManager.UI.Shared;

/// <summary>
/// Event data for a message-box request; the handler writes its answer back into MessageBoxResult.
/// </summary>
public class ShowMessageBoxEventArgs : EventArgs
{
    public ShowMessageBoxEventArgs(string message, string caption)
    {
        Message = message;
        Caption = caption;
    }

    public string Message { get; private set; }

    public string Caption { get; private set; }

    /// <summary>
    /// Defaults to false, so a request nobody handles reads as not confirmed.
    /// </summary>
    public bool MessageBoxResult { get; set; }
}
