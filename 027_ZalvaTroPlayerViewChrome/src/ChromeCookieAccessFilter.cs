/*
 * Gives CefSharp one fixed cookie answer for every cookie. Saving and sending are both allowed
 * when the constructor flag is true, and both refused when it is false.
 */
using CefSharp;

namespace ZalvaTro.PlayerViewChrome;

public class ChromeCookieAccessFilter(bool usesCookies) : ICookieAccessFilter
{
    private bool _usesCookies = usesCookies;

    public bool CanSaveCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, Cookie cookie)
    {
        return _usesCookies;
    }

    public bool CanSendCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, Cookie cookie)
    {
        return _usesCookies;
    }
}
