/*
 * Adapts the WinForms WebView2 control to IWebBrowser. WebView2's navigation-starting and
 * navigation-completed events become BeforeNavigate, DocumentComplete and NavigateError. The core
 * is created lazily on the first NavigateAsync, and its settings are restricted once
 * initialization succeeds. RemoveUnwantedItems builds one script per selector to hide matching
 * elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace ZALVATRO.OpenIdConnectControls.WinForms
{
    public class WinFormsEdgeWebBrowser : IWebBrowser
    {
        private readonly WebView2 _browser;        
        private readonly string _edgeDataPath;
        public WebView2 Browser => _browser;

        /// <summary>
        /// Selector and class-list pairs used by RemoveUnwantedItems; AddItemsToRemove replaces the
        /// whole list.
        /// </summary>
        private readonly List<Tuple<string, IEnumerable<string>>> _itemsToRemove = new List<Tuple<string, IEnumerable<string>>>();

        public WinFormsEdgeWebBrowser()
        {
            _browser = new WebView2();
            _browser.NavigationStarting += Browser_NavigationStarting;
            _browser.NavigationCompleted += Browser_NavigationCompleted;
            _browser.CoreWebView2InitializationCompleted += Browser_CoreWebView2InitializationCompleted;
            _itemsToRemove = new List<Tuple<string, IEnumerable<string>>>();
            // The user data folder passed to the WebView2 environment on the first navigation.
            _edgeDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZALVATRO", "EdgeCMD");
        }

        /// <summary>
        /// Raised after EnsureCoreWebView2Async in NavigateAsync. CoreWebView2 is usable only when
        /// IsSuccess is true, so settings are applied only then.
        /// </summary>
        private void Browser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {                
                _browser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                _browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                _browser.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;                
            }
        }

        private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {         
            // Completions with no Source are dropped. The reported URL is the control's current
            // Source. A failure carries WebView2's HTTP status code cast to int.
            if (_browser?.Source != null)
            {
                if (e.IsSuccess)
                {
                    OnDocumentComplete(new DocumentCompleteEventArgs(_browser.Source.ToString()));
                }
                else
                {
                    OnNavigateError(new NavigateErrorEventArgs(_browser.Source.ToString(), null, (int)e.HttpStatusCode));                    
                }
            }
        }

        public event EventHandler<DocumentCompleteEventArgs> DocumentComplete;

        protected virtual void OnDocumentComplete(DocumentCompleteEventArgs e)
        {
            DocumentComplete?.Invoke(this, e);
        }

        public event EventHandler<NavigateErrorEventArgs> NavigateError;

        protected virtual void OnNavigateError(NavigateErrorEventArgs e)
        {
            NavigateError?.Invoke(this, e);
        }

        public event EventHandler<BeforeNavigateEventArgs> BeforeNavigate;

        protected virtual void OnBeforeNavigate(BeforeNavigateEventArgs e)
        {
            BeforeNavigate?.Invoke(this, e);
        }        

        public void AddItemsToRemove(IEnumerable<Tuple<string, IEnumerable<string>>> itemsToRemove)
        {
            // Clears first so each call replaces the list; a null argument leaves it empty.
            _itemsToRemove.Clear();
            if (itemsToRemove != null)
            {
                _itemsToRemove.AddRange(itemsToRemove);
            }
        }

        public void SetDockStyle(DockStyle dockStyle)
        {
            Browser.Dock = dockStyle;
        }

        /// <summary>
        /// The first call creates the environment and core, which raises
        /// CoreWebView2InitializationCompleted, before setting Source; later calls only set Source.
        /// A relative or malformed uri makes the Uri constructor throw, faulting the returned task.
        /// </summary>
        public async Task NavigateAsync(string uri)
        {
            if (_browser != null)
            {
                if (_browser.CoreWebView2 == null)
                {
                    var environment = await CoreWebView2Environment.CreateAsync(null, _edgeDataPath);
                    await this.Browser.EnsureCoreWebView2Async(environment);
                }
                _browser.Source = new Uri(uri);
            }
        }

        private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Only the URI is forwarded; frame, post body and headers are null, so a login handler
            // in form-post mode decodes an empty body.
            OnBeforeNavigate(new BeforeNavigateEventArgs(e.Uri, null, null, null));
        }

        /// <summary>
        /// For each pair, builds a script that selects elements by the selector and hides any that
        /// carry one of the listed classes, then runs it without awaiting. For example, ('div',
        /// ['ad']) yields querySelectorAll('div') plus a check for class 'ad'.
        /// </summary>
        public void RemoveUnwantedItems()
        {
            foreach (var itemToRemove in _itemsToRemove)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("var divs = document.querySelectorAll('{0}');", itemToRemove.Item1);
                sb.AppendLine();
                sb.Append("[].forEach.call(divs, function(div) {");
                sb.AppendLine();
                foreach (var classToRemove in itemToRemove.Item2)
                {
                    sb.AppendFormat("  if (div.classList.contains('{0}')) div.style.display = 'none';", classToRemove);
                }
                sb.AppendLine();
                sb.Append("});");
                var script = sb.ToString();
                _browser?.ExecuteScriptAsync(script);
            }
        }

        public void Hide()
        {
            _browser?.Hide();
        }

        public void Show()
        {
            _browser?.Show();
        }

        public void Stop()
        {
            _browser?.Stop();
        }

        /// <summary>
        /// Stops navigation and detaches the three handlers so no events fire after disposal, then
        /// disposes the control.
        /// </summary>
        public void Dispose()
        {            
            Stop();

            if (_browser != null)
            {
                _browser.NavigationStarting -= Browser_NavigationStarting;
                _browser.NavigationCompleted -= Browser_NavigationCompleted;
                _browser.CoreWebView2InitializationCompleted -= Browser_CoreWebView2InitializationCompleted;
                _browser.Dispose();
            }
        }
    }
}
