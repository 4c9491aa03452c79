/*
 * Starts and stops the process-wide CEF runtime. Start sets a flag and initializes CEF unless it
 * already is. ShutDown calls Cef.Shutdown only after Start, and only once per Start.
 */
using CefSharp;
using CefSharp.WinForms;
using ContentManager.Util;

namespace ZalvaTro.PlayerViewChrome;

public static class ChromeLifecycle
{
    private static bool _needsShutdown;

    public static void Start()
    {
        _needsShutdown = true;
        InitializeCef();
    }

    public static bool HasStarted => Cef.IsInitialized == true;

    public static bool IsDebugEnabled { get; set; }

    private static void InitializeCef()
    {
        if (Cef.IsInitialized == true)
        {
            return;
        }

        var cefSettings = new CefSettings();

        // Remote debugging on port 8080 is turned on only when IsDebugEnabled is set before CEF is
        // first initialized.
        if (IsDebugEnabled)
        {
            cefSettings.RemoteDebuggingPort = 8080;
        }

        cefSettings.CefCommandLineArgs.Add("auth-server-whitelist", "*");
        cefSettings.CefCommandLineArgs.Add("auth-delegate-whitelist", "*");
        cefSettings.WindowlessRenderingEnabled = true;
        cefSettings.RootCachePath = Paths.CefSharpRootDataPath;

        Cef.Initialize(cefSettings);
    }

    public static void ShutDown()
    {
        if (_needsShutdown)
        {
            Cef.Shutdown();
            _needsShutdown = false;
        }
    }
}
