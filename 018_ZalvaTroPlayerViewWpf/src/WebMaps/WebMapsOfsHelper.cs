/*
 * Gives page script a COM-visible object that calls into the host. Every method here forwards
 * unchanged to the IWebMapsOfs view given to the constructor, while the browser component goes to
 * the BrowserOfsHelper base. WebMapsPlayerView creates a new instance each time the browser asks
 * for its scripting object.
 */
namespace ZalvaTro.PlayerViewWpf.WebMaps;

using System.Runtime.InteropServices;
using PlayerViewCommon;
using Signage.Browser;
using Signage.WebMaps;

/// <summary>
/// ComVisible exposes the public methods to the browser's COM scripting bridge.
/// </summary>
[ComVisible(true)]
public class WebMapsOfsHelper : BrowserOfsHelper
{
    private IWebMapsOfs _view;

    public WebMapsOfsHelper(IWebMapsOfs view, IBrowserOfs browserOfs) : base(browserOfs)
    {
        _view = view;
    }

    public void Body_OnLoad()
    {
        _view.Body_OnLoad();
    }

    public string GetKey()
    {
        return _view.GetKey();
    }

    public string GetLanguage()
    {
        return _view.GetLanguage();
    }

    public string GetDistanceUnit()
    {
        return _view.GetDistanceUnit();
    }

    public int GetZoomLevel()
    {
        return _view.GetZoomLevel();
    }

    public virtual string GetRouteStartIconPath()
    {
        return _view.GetRouteStartIconPath();
    }

    public virtual string GetRouteEndIconPath()
    {
        return _view.GetRouteEndIconPath();
    }

    public void PrintMap(string directions)
    {
        _view.PrintMap(directions);
    }

    public virtual void Log(string message)
    {
        _view.Log(message);
    }
}
