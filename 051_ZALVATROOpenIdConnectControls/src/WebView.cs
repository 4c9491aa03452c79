/*
 * Entry point that builds one sign-in or sign-out operation per call. Window and browser factories
 * give each operation fresh instances. Operations call back into this class to create those
 * controls and to raise HiddenModeFailed when a hidden sign-in times out.
 */
using System;
using System.Threading.Tasks;
using ZALVATRO.OpenIdConnect.WebView;

namespace ZALVATRO.OpenIdConnectControls
{
    public class WebView : IWebView
    {
        private readonly Func<IWindow> _windowFactory;
        private readonly Func<IWebBrowser> _webBrowserFactory;

        public WebView(Func<IWindow> formFactory, Func<IWebBrowser> webBrowserFactory)
        {
            _windowFactory = formFactory;
            _webBrowserFactory = webBrowserFactory;
        }

        internal IWindow CreateWindow()
        {
            return _windowFactory();
        }

        internal IWebBrowser CreateBrowser()
        {
            return _webBrowserFactory();
        }

        public event EventHandler<HiddenModeFailedEventArgs> HiddenModeFailed;

        protected virtual void OnHiddenModeFailed(HiddenModeFailedEventArgs e)
        {
            HiddenModeFailed?.Invoke(this, e);
        }

        internal void RaiseHiddenModeFailed(HiddenModeFailedEventArgs e)
        {
            OnHiddenModeFailed(e);
        }

        /// <summary>
        /// Any operation type other than Logout runs the login flow. The returned task completes
        /// when the operation's TryComplete first succeeds.
        /// </summary>
        public Task<InvokeResult> InvokeAsync(InvokeOptions options)
        {
            WebViewOperation operation;
            if (options.Operation != OperationType.Logout)
            {
                operation = new LoginWebViewOperation(this, options);
            }
            else
            {
                operation = new LogoutWebViewOperation(this, options);
            }

            return operation.Run();
        }
    }
}
