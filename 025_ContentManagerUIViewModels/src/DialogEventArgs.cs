using System;

namespace ContentManager.UI.ViewModels
{
    /// <summary>
    /// Event data for events that indicate a dialog result has been provided.
    /// </summary>
    public class DialogEventArgs : EventArgs
    {
        /// <summary>
        /// Null means the dialog closed without an explicit accept or cancel.
        /// </summary>
        public bool? DialogResult { get; set; }
    }
}
