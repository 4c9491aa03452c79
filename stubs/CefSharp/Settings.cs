// Stand-in for CefSharp (not served by any registry): the settings objects its callers fill in.
using System.Collections.Generic;

namespace CefSharp
{
    /// <summary>Process-wide settings given to <see cref="Cef.Initialize"/>.</summary>
    public abstract class CefSettingsBase
    {
        /// <summary>Command-line switches, by name, without the leading dashes.</summary>
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();

        /// <summary>Port for remote debugging; 0 turns it off.</summary>
        public int RemoteDebuggingPort { get; set; }

        public bool WindowlessRenderingEnabled { get; set; }

        /// <summary>Folder under which every cache folder must lie.</summary>
        public string RootCachePath { get; set; }
    }

    /// <summary>Settings of one browser.</summary>
    public class BrowserSettings : IBrowserSettings
    {
        public BrowserSettings(bool autoDispose = false)
        {
        }

        /// <summary>Frames a second an off-screen browser paints.</summary>
        public int WindowlessFrameRate { get; set; }
    }

    /// <summary>Settings of a request context: where its cache and cookies are kept.</summary>
    public class RequestContextSettings
    {
        /// <summary>Cache folder; empty keeps everything in memory.</summary>
        public string CachePath { get; set; }

        /// <summary>Whether session cookies are saved with the cache.</summary>
        public bool PersistSessionCookies { get; set; }
    }

    /// <summary>A set of browsers sharing cache and cookies; the stand-in fetches nothing, so keeps neither.</summary>
    public class RequestContext : IRequestContext
    {
        public RequestContext(RequestContextSettings settings)
        {
        }
    }

    /// <summary>Page settings for printing to PDF; the defaults are used.</summary>
    public class PdfPrintSettings { }

    /// <summary>How an object is bound to JavaScript; the defaults are used.</summary>
    public class BindingOptions { }
}
