using System;

namespace ContentManager.UI
{
    /// <summary>
    /// A status line to show in the main window: the message, whether it is a warning, and the text shown in full on
    /// request.
    /// </summary>
    public class ShowStatusEventArgs : EventArgs
    {
        public ShowStatusEventArgs(string statusMessage, bool isWarning, string detailedText)
        {
            StatusMessage = statusMessage;
            IsWarning = isWarning;
            DetailedText = detailedText;
        }

        public string StatusMessage { get; }

        public bool IsWarning { get; }

        public string DetailedText { get; }
    }
}
