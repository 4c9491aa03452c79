/*
 * Carries the URL, target frame, post body and headers of a navigation about to start, plus a
 * Cancel flag that handlers may set.
 */
using System;

namespace ZALVATRO.OpenIdConnectControls
{
    public class BeforeNavigateEventArgs : EventArgs
    {
        public BeforeNavigateEventArgs(string url, string targetFrameName, byte[] postData, string headers)
        {
            Url = url;
            TargetFrameName = targetFrameName;
            // PostData may be null; the login handler treats null as an empty body.
            PostData = postData;
            Headers = headers;
        }

        public string Url { get; }
        public string TargetFrameName { get; }
        public byte[] PostData { get; }
        public string Headers { get; }
        public bool Cancel { get; set; }
    }
}
