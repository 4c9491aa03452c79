/*
 * Carries the address of a page that has finished loading after a successful navigation.
 */
using System;

namespace ZALVATRO.OpenIdConnectControls
{
    public class DocumentCompleteEventArgs : EventArgs
    {
        public DocumentCompleteEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }
}
