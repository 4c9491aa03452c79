/*
 * Wraps a WebClient and exposes only its encoding, headers and OpenRead. Every member is virtual,
 * so a subclass can replace the network call.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ZALVATRO.ContentManagerShared.ContentStore
{
    public class WebRequestWrapper : MarshalByRefObject
    {
        private WebClient _webClient;

        public WebRequestWrapper()
        {
            _webClient = new WebClient();
        }

        public virtual Encoding Encoding { get { return _webClient.Encoding; } set { _webClient.Encoding = value; } }
        public virtual WebHeaderCollection Headers { get { return _webClient.Headers; } set { _webClient.Headers = value; } }

        public virtual Stream OpenRead(string address)
        {
            // The caller owns the returned stream and must dispose it.
            return _webClient.OpenRead(address);
        }

    }
}
