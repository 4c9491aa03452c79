/*
 * Drives a sign-out in a window that is never shown and has no hidden-mode timeout. The first
 * completed page load ends it with success and the page URL.
 */
using ZALVATRO.OpenIdConnect.WebView;

namespace ZALVATRO.OpenIdConnectControls
{
    internal class LogoutWebViewOperation : WebViewOperation
    {
        public LogoutWebViewOperation(WebView webView, InvokeOptions options) : base(webView, options)
        {
            Browser.DocumentComplete += Browser_DocumentComplete;
        }

        protected override bool ShowWindow => false;

        protected override bool InvisibleModeTimeoutEnabled => false;

        protected override void HandleNavigateError(NavigateErrorEventArgs e)
        {
            // Status codes of 400 or more end the operation with the code as error text, so 404
            // gives "404". Lower codes are ignored.
            if (e.StatusCode >= 400)
            {
                e.Cancel = true;
                _window.Hide();
                TryComplete(new InvokeResult { ResultType = InvokeResultType.Error, Error = e.StatusCode.ToString() });
                Browser.Stop();
            }
        }

        private void Browser_DocumentComplete(object sender, DocumentCompleteEventArgs e)
        {
            TryComplete(new InvokeResult { ResultType = InvokeResultType.Success, Response = e.Url });
        }        
    }
}
