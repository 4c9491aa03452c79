using System;

namespace ContentManager.UI
{
    /// <summary>
    /// The embedded Chromium engine the previews use, as the program's start (004) hands it to the main form.
    /// </summary>
    public interface IChromiumServices
    {
        /// <summary>Whether the engine has been started (so it needs shutting down).</summary>
        Boolean HasStarted { get; }

        /// <summary>Turns the engine's developer tools (remote debugging) on or off.</summary>
        void SetIsDebugEnabled(Boolean isEnabled);

        void Shutdown();
    }

    /// <summary>
    /// The Edge (WebView2) browser the previews use, as the program's start (004) hands it to the main form.
    /// </summary>
    public interface IEdgeServices
    {
        /// <summary>Turns the browser's developer tools on or off.</summary>
        void SetIsDebugEnabled(Boolean isEnabled);
    }
}
