using System;
using System.Windows.Threading;

namespace ContentManager.UI.Deployment
{
    /// <summary>
    /// Runs a delegate on the thread that owns the view (the deployment view model reports its status through it).
    /// </summary>
    public interface ISynchronizeContext
    {
        /// <summary>Whether the caller is on another thread than the view's.</summary>
        bool InvokeRequired { get; }

        object Invoke(Delegate method, object[] args);
    }

    /// <summary>
    /// The context of a WPF view: its dispatcher.
    /// </summary>
    public class DispatcherContext : ISynchronizeContext
    {
        readonly Dispatcher _dispatcher;

        public DispatcherContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        public bool InvokeRequired => !_dispatcher.CheckAccess();

        public object Invoke(Delegate method, object[] args) => _dispatcher.Invoke(method, args);
    }
}
