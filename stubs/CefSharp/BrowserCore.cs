// Stand-in for CefSharp's browser engine (not served by any registry). A browser engine is a renderer, so this is a
// plain stand-in: it keeps the address and the history, asks the request handlers before each navigation and
// reports each load the way CEF does (FrameLoadEnd, or LoadError when a handler cancels or a local file is
// missing). It fetches, renders, prints and runs nothing: a page that is not cancelled or missing counts as loaded.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;

namespace CefSharp
{
    /// <summary>The engine side of one browser, shared by the WPF, WinForms and off-screen controls.</summary>
    internal sealed class BrowserCore : IBrowser
    {
        private readonly IWebBrowser _owner;
        private readonly Frame _mainFrame = new Frame();
        private readonly Action<FrameLoadEndEventArgs> _raiseFrameLoadEnd;
        private readonly Action<LoadErrorEventArgs> _raiseLoadError;
        private readonly HashSet<string> _servedFromMemory = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _history = new List<string>();
        private int _historyIndex = -1;
        private string _pendingAddress;

        public BrowserCore(IWebBrowser owner, string address, Action<FrameLoadEndEventArgs> raiseFrameLoadEnd, Action<LoadErrorEventArgs> raiseLoadError)
        {
            _owner = owner;
            _raiseFrameLoadEnd = raiseFrameLoadEnd;
            _raiseLoadError = raiseLoadError;
            _pendingAddress = address;
            Address = address ?? string.Empty;
        }

        public IFrame MainFrame => _mainFrame;

        public bool IsInitialized { get; private set; }

        public bool IsClosed { get; private set; }

        public string Address { get; private set; }

        public bool CanGoBack => _historyIndex > 0;

        public bool CanGoForward => _historyIndex < _history.Count - 1;

        /// <summary>Marks the browser initialized and loads the address asked for before; false if it already was.</summary>
        public bool Initialize()
        {
            if (IsInitialized || IsClosed) return false;

            IsInitialized = true;
            _owner.LifeSpanHandler?.OnAfterCreated(_owner, this);

            var pendingAddress = _pendingAddress;
            _pendingAddress = null;
            if (!string.IsNullOrEmpty(pendingAddress))
            {
                Navigate(pendingAddress, addToHistory: true);
            }
            return true;
        }

        public void Load(string url)
        {
            if (IsClosed) return;
            if (!IsInitialized)
            {
                _pendingAddress = url;
                Address = url;
                return;
            }
            Navigate(url, addToHistory: true);
        }

        public void LoadHtml(string html, string url)
        {
            _servedFromMemory.Add(url);
            Load(url);
        }

        public void Reload()
        {
            if (IsInitialized && !IsClosed && _historyIndex >= 0) Navigate(_history[_historyIndex], addToHistory: false);
        }

        public void Back()
        {
            if (!CanGoBack || IsClosed) return;
            _historyIndex--;
            Navigate(_history[_historyIndex], addToHistory: false);
        }

        public void Forward()
        {
            if (!CanGoForward || IsClosed) return;
            _historyIndex++;
            Navigate(_history[_historyIndex], addToHistory: false);
        }

        /// <summary>Nothing is rendered, so no PDF is written.</summary>
        public Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings) => Task.FromResult(false);

        public void Close()
        {
            if (IsClosed) return;
            IsClosed = true;
            if (IsInitialized) _owner.LifeSpanHandler?.OnBeforeClose(_owner, this);
        }

        private void Navigate(string url, bool addToHistory)
        {
            Address = url;
            _mainFrame.Url = url;
            var request = new Request(url);
            var requestHandler = _owner.RequestHandler;

            if (requestHandler != null && requestHandler.OnBeforeBrowse(_owner, this, _mainFrame, request, userGesture: false, isRedirect: false))
            {
                Fail(CefErrorCode.Aborted, "The navigation was cancelled.", url);
                return;
            }

            var disableDefaultHandling = false;
            var resourceHandler = requestHandler?.GetResourceRequestHandler(_owner, this, _mainFrame, request,
                isNavigation: true, isDownload: false, requestInitiator: string.Empty, ref disableDefaultHandling);
            if (resourceHandler is null)
            {
                Complete(url, addToHistory);
                return;
            }

            var callback = new RequestCallback(allow =>
            {
                if (allow) Complete(url, addToHistory);
                else Fail(CefErrorCode.Aborted, "The request was cancelled.", url);
            });
            switch (resourceHandler.OnBeforeResourceLoad(_owner, this, _mainFrame, request, callback))
            {
                case CefReturnValue.Continue:
                    callback.Continue(true);
                    break;
                case CefReturnValue.Cancel:
                    callback.Continue(false);
                    break;
                // ContinueAsync: the handler calls the callback when it is done.
            }
        }

        private void Complete(string url, bool addToHistory)
        {
            if (IsClosed) return;

            if (!_servedFromMemory.Contains(url) && IsMissingLocalFile(url))
            {
                Fail(CefErrorCode.FileNotFound, "The file was not found.", url);
                return;
            }

            if (addToHistory)
            {
                _history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);
                _history.Add(url);
                _historyIndex = _history.Count - 1;
            }
            _raiseFrameLoadEnd(new FrameLoadEndEventArgs(this, _mainFrame, 200));
        }

        private void Fail(CefErrorCode errorCode, string errorText, string url)
        {
            if (IsClosed) return;
            _raiseLoadError(new LoadErrorEventArgs(this, _mainFrame, errorCode, errorText, url));
        }

        private static bool IsMissingLocalFile(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile && !File.Exists(uri.LocalPath);
        }

        private sealed class Frame : IFrame
        {
            public bool IsMain => true;

            public string Url { get; set; } = string.Empty;

            /// <summary>There is no JavaScript engine: the script is not run.</summary>
            public void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1)
            {
            }
        }

        private sealed class Request : IRequest
        {
            private NameValueCollection _headers = new NameValueCollection();

            public Request(string url)
            {
                Url = url;
            }

            public string Url { get; }

            public NameValueCollection Headers
            {
                get => new NameValueCollection(_headers);
                set => _headers = value is null ? new NameValueCollection() : new NameValueCollection(value);
            }
        }

        /// <summary>Runs its action on the first call only.</summary>
        private sealed class RequestCallback : IRequestCallback
        {
            private Action<bool> _action;

            public RequestCallback(Action<bool> action)
            {
                _action = action;
            }

            public void Continue(bool allow)
            {
                var action = _action;
                _action = null;
                action?.Invoke(allow);
            }
        }
    }
}
