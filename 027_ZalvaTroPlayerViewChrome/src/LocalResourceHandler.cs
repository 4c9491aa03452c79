/*
 * Serves a browser request from the disk file named by the request URL's local path, reading it
 * into memory on a background task and answering as HTML with status 200, or cancelling when no
 * such file exists.
 */
namespace ZalvaTro.PlayerViewChrome
{
    using CefSharp;
    using System.Threading.Tasks;
    using System.IO;
    using System;

    public class LocalResourceHandler : CefSharp.ResourceHandler
    {
        public override CefSharp.CefReturnValue ProcessRequestAsync(CefSharp.IRequest request, CefSharp.ICallback callback)
        {
            Uri url = new Uri(request.Url);
            string str = url.LocalPath;
            Task.Run(()=> 
            {
                // The callback is disposed once Continue or Cancel has run.
                using (callback)
                {
                    Stream stream = null;

                    if (File.Exists(str))
                    {
                        stream = new MemoryStream(File.ReadAllBytes(str));
                        stream.Position = 0;
                        // The response fields are set before Continue so that CEF reads them
                        // complete.
                        ResponseLength = stream.Length;
                        
                        MimeType = "text/html";
                        StatusCode = 200;
                        Stream = stream;
                        callback.Continue();                        
                        return;
                    }

                    callback.Cancel();
                }
            });
            // This makes CEF wait for the background task's callback.
            return CefReturnValue.ContinueAsync;
        }

        public LocalResourceHandler() : base("text/html", null, false, null)
        {
        }
    }
}
