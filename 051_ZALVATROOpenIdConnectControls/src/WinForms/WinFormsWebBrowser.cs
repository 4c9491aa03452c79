/*
 * Wraps a WinForms web browser control behind IWebBrowser and re-raises its navigation,
 * document-complete and error events with this wrapper as sender. Other calls pass straight
 * through to the inner control. Callers register tag and class pairs with AddItemsToRemove, then
 * call RemoveUnwantedItems after a document has loaded.
 */
namespace ZALVATRO.OpenIdConnectControls.WinForms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public class WinFormsWebBrowser : IWebBrowser
    {
        private readonly ExtendedWebBrowser _browser;

        public WebBrowser Browser
        {
            get { return _browser; }
        }

        /// <summary>
        /// Each entry pairs an HTML tag name with the class names whose elements of that tag get
        /// hidden.
        /// </summary>
        private readonly List<Tuple<String, IEnumerable<String>>> _itemsToRemove = new List<Tuple<string, IEnumerable<string>>>();

        public WinFormsWebBrowser()
        {
            _browser = new ExtendedWebBrowser();

            // The inner control's sender is dropped, so subscribers see this wrapper as the event
            // source.
            _browser.BeforeNavigate += (o, e) => OnBeforeNavigate (e);
            _browser.DocumentComplete += (o, e) => OnDocumentComplete (e);
            _browser.NavigateError += (o, e) => OnNavigateError(e);
            _itemsToRemove = new List<Tuple<string, IEnumerable<string>>>();
        }

        public event EventHandler<BeforeNavigateEventArgs> BeforeNavigate;

        protected virtual void OnBeforeNavigate(BeforeNavigateEventArgs e)
        {
            BeforeNavigate?.Invoke(this, e);
        }

        public event EventHandler<NavigateErrorEventArgs> NavigateError;

        protected virtual void OnNavigateError(NavigateErrorEventArgs e)
        {
            NavigateError?.Invoke(this, e);
        }

        public event EventHandler<DocumentCompleteEventArgs> DocumentComplete;

        protected virtual void OnDocumentComplete(DocumentCompleteEventArgs e)
        {
            DocumentComplete?.Invoke(this, e);
        }

        public void Show()
        {
            _browser.Show();
        }

        public void Hide()
        {
            _browser.Hide();
        }

        /// <summary>
        /// Navigation is only started here; the returned task is already complete, so callers learn
        /// the outcome from DocumentComplete or NavigateError.
        /// </summary>
        public Task NavigateAsync(string uri)
        {
            _browser.Navigate(uri);
            return Task.CompletedTask;
        }

        public void Stop()
        {
            _browser.Stop();
        }

        public void Dispose()
        {
            _browser.Dispose();
        }

        public void AddItemsToRemove(IEnumerable<Tuple<string, IEnumerable<string>>> itemsToRemove)
        {
            // Clearing first replaces any earlier registration, and a null argument leaves nothing
            // registered.
            _itemsToRemove.Clear();
            if (itemsToRemove != null)
            {
                _itemsToRemove.AddRange(itemsToRemove);
            }
        }

        public void RemoveUnwantedItems()
        {
            foreach (var selectors in _itemsToRemove)
            {
                foreach (HtmlElement element in Browser.Document.GetElementsByTagName(selectors.Item1))
                {
                    // The whole class attribute must equal one listed name, ignoring case, so an
                    // element with class "a b" does not match "a".
                    String className = element.GetAttribute("className");
                    if (className != null && selectors.Item2.Any(x => x.Equals(className, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // Appending visibility:hidden hides the element but keeps its layout
                        // space.
                        element.Style += "; visibility:hidden";
                    }
                }
            }
        }
    }
}
