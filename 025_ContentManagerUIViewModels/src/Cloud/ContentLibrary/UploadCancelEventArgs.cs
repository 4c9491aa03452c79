/*
 * Event data that carries a required, non-null message for cancelling an upload, plus a
 * DialogResult that handlers can set.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary
{
    public class UploadCancelEventArgs : EventArgs
    {
        public UploadCancelEventArgs(string message)
        {
            Message = message ?? throw new ArgumentNullException("message");
        }

        public string Message { get; private set; }
        public bool DialogResult { get; set; }
    }
}
