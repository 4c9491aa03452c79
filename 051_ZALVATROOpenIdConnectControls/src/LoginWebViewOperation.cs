/*
 * Drives a sign-in by watching navigations. When the browser heads to a urn: address, it cancels
 * that navigation and completes the operation with the response. After each loaded page it hides
 * the configured unwanted elements.
 */
using System.Text;
using ZALVATRO.OpenIdConnect.WebView;

namespace ZALVATRO.OpenIdConnectControls
{
    internal class LoginWebViewOperation : WebViewOperation
    {
        public LoginWebViewOperation(WebView webView, InvokeOptions options) : base(webView, options)
        {            
            Browser.BeforeNavigate += Browser_BeforeNavigate;
            Browser.DocumentComplete += Browser_DocumentComplete;
        }

        private void Browser_BeforeNavigate(object sender, BeforeNavigateEventArgs e)
        {            
            // The scheme is matched case-insensitively, so an address starting with URN: also ends
            // the flow.
            if (e.Url.StartsWith("urn:", System.StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                // In form-post mode the response is the post body decoded as UTF-8; otherwise it
                // is the full URL.
                var taskResult = new InvokeResult
                {
                    ResultType = InvokeResultType.Success, 
                    Response = Options.ResponseMode == ResponseMode.FormPost ? Encoding.UTF8.GetString(e.PostData ?? new byte[0]) : e.Url
                };

                TryComplete(taskResult);
            }
        }

        private void Browser_DocumentComplete(object sender, DocumentCompleteEventArgs e)
        {
            Browser.RemoveUnwantedItems();
        }        
    }
}
