/*
 * Event argument types that carry an exception for error and warning events, or an integer
 * progress value, each fixed at construction.
 */
using System;
using ContentManager.DataModel;

namespace ZALVATRO.ContentManagerShared.Audit
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception ex)
        {
            Exception = ex;
        }
        public Exception Exception { get; private set; }
    }

    public class WarnEventArgs : ErrorEventArgs
    {
        public WarnEventArgs(Exception ex)
            : base(ex)
        {
            Cancel = false;
        }
        /// <summary>
        /// Unlike Exception and Progress, Cancel stays settable by handlers and starts false.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int progress)
        {
            Progress = progress;
        }
        public int Progress { get; private set; }
    }
}
