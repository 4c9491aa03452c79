// Stand-in for CefSharp (not served by any registry): the load event arguments its browsers raise.
using System;

namespace CefSharp
{
    /// <summary>A frame finished loading.</summary>
    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame, int httpStatusCode)
        {
            Browser = browser;
            Frame = frame;
            Url = frame.Url;
            HttpStatusCode = httpStatusCode;
        }

        public IBrowser Browser { get; }

        public IFrame Frame { get; }

        public string Url { get; }

        public int HttpStatusCode { get; }
    }

    /// <summary>A load failed or was cancelled.</summary>
    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(IBrowser browser, IFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            Browser = browser;
            Frame = frame;
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public IBrowser Browser { get; }

        public IFrame Frame { get; }

        public CefErrorCode ErrorCode { get; }

        public string ErrorText { get; }

        public string FailedUrl { get; }
    }
}
