/*
 * Holds the shared lifecycle of one browser operation. The constructor creates a window and
 * browser, wires disposal and navigation-error events, and captures the caller's synchronization
 * context. Run starts navigation and returns a task. Whichever source calls TryComplete first sets
 * the result: page events, window disposal or the timeout. Cleanup is then posted back to the
 * captured context. Subclasses decide visibility, timeout use and error handling.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVATRO.OpenIdConnect.WebView;

namespace ZALVATRO.OpenIdConnectControls
{
    internal abstract class WebViewOperation
    {
        private readonly WebView _webView;
        protected readonly IWindow _window;
        private readonly IWebBrowser _browser;
        private readonly InvokeOptions _options;

        /// <summary>
        /// Completed at most once; TrySetResult returning false means a later result is ignored.
        /// </summary>
        private readonly TaskCompletionSource<InvokeResult> _taskSource;
        /// <summary>
        /// Captured on the constructing thread; UI work is posted here because the timer callback
        /// runs on a thread-pool thread.
        /// </summary>
        private readonly SynchronizationContext _syncContext;
        private Timer _timeoutTimer;        

        public WebViewOperation(WebView webView, InvokeOptions options)
        {
            _webView = webView;
            _window = webView.CreateWindow();
            _browser = webView.CreateBrowser();
            _options = options;
            _taskSource = new TaskCompletionSource<InvokeResult>();
            _syncContext = SynchronizationContext.Current;

            _window.Disposed += Window_Disposed;

            _browser.NavigateError += Browser_NavigateError;

            _window.AddBrowser(_browser);            
        }        

        /// <summary>
        /// If the window is disposed before any other result arrives, the operation ends as
        /// Canceled. The Dispose inside cleanup comes after a result is already set, so this call
        /// then returns false.
        /// </summary>
        private void Window_Disposed(object sender, EventArgs e)
        {            
            TryComplete(new InvokeResult() { ResultType = InvokeResultType.Canceled });
        }

        protected bool TryComplete(InvokeResult taskResult, Action successAction = null)
        {
            var success = _taskSource.TrySetResult(taskResult);
            if (success)
            {
                if (_timeoutTimer != null)
                {
                    _timeoutTimer.Dispose();
                }

                // Closing and disposing are posted to the captured context because the timeout
                // path reaches here from a thread-pool thread.
                PostToSynchronizationContext(() =>
                {
                    successAction?.Invoke();
                    _window.Close();
                    _browser.Dispose();
                    _window.Dispose();                    
                });
            }

            return success;
        }

        public Task<InvokeResult> Run()
        {
            _browser.Show();

            // Not awaited: the task is returned at once, and later navigation events complete it.
            _browser.NavigateAsync(_options.StartUrl);

            if (ShowWindow)
            {
                _window.Show();
            }
            else if (InvisibleModeTimeoutEnabled)
            {                
                // Fires once after the timeout truncated to whole seconds, e.g. 2.5 s gives 2000
                // ms. A period of -1 disables repeats.
                _timeoutTimer = new Timer(TimeoutTimerCallback, null, (int)_options.InvisibleModeTimeout.TotalSeconds * 1000, -1);
            }

            return _taskSource.Task;
        }

        protected IWebBrowser Browser => _browser;
        protected InvokeOptions Options => _options;

        protected virtual bool ShowWindow => _options.InitialDisplayMode == DisplayMode.Visible;

        protected virtual bool InvisibleModeTimeoutEnabled => true;

        private void Browser_NavigateError(object sender, NavigateErrorEventArgs e)
        {
            HandleNavigateError(e);            
        }

        protected virtual void HandleNavigateError(NavigateErrorEventArgs e)
        {            
        }

        private void TimeoutTimerCallback(object state)
        {
            var taskResult = new InvokeResult { ResultType = InvokeResultType.HiddenFailed };
            var args = new HiddenModeFailedEventArgs(taskResult);
            _webView.RaiseHiddenModeFailed(args);
            // If a handler sets Cancel, the operation ends as HiddenFailed and the browser is
            // stopped during cleanup. Otherwise the window is shown so the user can continue.
            if (args.Cancel)
            {
                TryComplete(taskResult, _browser.Stop);
            }
            else
            {
                PostToSynchronizationContext(_window.Show);
            }
        }

        private void PostToSynchronizationContext(Action action)
        {
            _syncContext.Post(obj =>
            {
                action();
            }, null);
        }
    }
}
