using System;

namespace ZALVATRO.OpenIdConnect.WebView
{
    public enum OperationType
    {
        Login,
        Logout
    }

    public enum DisplayMode
    {
        Visible,
        Hidden
    }

    /// <summary>
    /// How the identity provider hands the response back: in the redirect URL, or as a form post body.
    /// </summary>
    public enum ResponseMode
    {
        Redirect,
        FormPost
    }

    /// <summary>
    /// What a web view is asked to do: the page to start at, and how to show it.
    /// </summary>
    public class InvokeOptions
    {
        public InvokeOptions(string startUrl, OperationType operation)
        {
            StartUrl = startUrl;
            Operation = operation;
        }

        public string StartUrl { get; }
        public OperationType Operation { get; }
        public DisplayMode InitialDisplayMode { get; set; } = DisplayMode.Visible;
        /// <summary>
        /// How long a hidden login may run before the window is shown (or the login ends as HiddenFailed).
        /// </summary>
        public TimeSpan InvisibleModeTimeout { get; set; }
        public ResponseMode ResponseMode { get; set; } = ResponseMode.Redirect;
    }
}
