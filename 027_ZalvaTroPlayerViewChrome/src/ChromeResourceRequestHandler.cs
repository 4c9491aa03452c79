/*
 * Per-request CefSharp handler that applies a cookie policy and a block of extra headers. Each
 * request gets a new cookie filter with the same flag.
 */
using CefSharp;
using CefSharp.Handler;

namespace ZalvaTro.PlayerViewChrome;

public class ChromeResourceRequestHandler(bool usesCookies, string additionalHeaders = "", bool isRedirect = false) : ResourceRequestHandler
{
    private bool _usesCookies = usesCookies;
    private bool _isRedirect = isRedirect;
    private string _additionalHeaders { get; set; } = additionalHeaders;

    protected override ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
    {
        return new ChromeCookieAccessFilter(_usesCookies);
    }

    protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
    {
        if (!string.IsNullOrEmpty(_additionalHeaders))
        {
            var headers = request.Headers;
            // Headers arrive as lines split on Environment.NewLine. Each line is split at its
            // first colon only, so "Authorization: Basic a:b" gives the key Authorization and the
            // value "Basic a:b". Lines with no colon are skipped.
            foreach (var header in _additionalHeaders.Split([Environment.NewLine], StringSplitOptions.None))
            {
                var kv = header.Split([':'], 2);
                if (kv.Length == 2)
                {
                    var key = kv[0].Trim();
                    var value = kv[1].Trim();
                    // On a redirect the listed keys are removed instead of set, so the extra
                    // headers are dropped from the redirected request.
                    if (_isRedirect)
                    {
                        headers.Remove(key);
                    }
                    else
                    {
                        headers[key] = value;
                    }
                }
            }
            request.Headers = headers;
        }

        return CefReturnValue.Continue;
    }
}
