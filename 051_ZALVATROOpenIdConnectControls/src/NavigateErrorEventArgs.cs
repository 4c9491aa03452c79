/*
 * Reports a failed navigation with its URL, frame name and HTTP status code, plus a Cancel flag
 * for handlers; the WebView2 wrapper passes a null frame.
 */
using System;

namespace ZALVATRO.OpenIdConnectControls
{
    public class NavigateErrorEventArgs : EventArgs
    {
        public NavigateErrorEventArgs(string url, string frame, int statusCode)
        {
            Url = url;
            Frame = frame;
            StatusCode = statusCode;
        }

        public string Url { get; }
        public string Frame { get; }
        public int StatusCode { get; }
        public bool Cancel { get; set; }
    }
}
