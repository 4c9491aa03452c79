using System.Windows.Threading;
using ZalvaTro.Contracts.PlayerViews;

namespace ZalvaTro.UtilWpf;

/// <summary>
/// Lets players invoke delegates on the thread of a WPF window or element (its dispatcher), as
/// FormsPlayerSynchronizer does for a Windows Forms control.
/// </summary>
public class WpfPlayerSynchronizer : IPlayerSynchronizer
{
    private readonly Dispatcher _dispatcher;

    public WpfPlayerSynchronizer(DispatcherObject dispatcherObject)
    {
        _dispatcher = dispatcherObject.Dispatcher;
    }

    /// <summary>Once the dispatcher is shutting down, queued calls would never run.</summary>
    public bool CanInvoke => !_dispatcher.HasShutdownStarted && !_dispatcher.HasShutdownFinished;

    public bool InvokeRequired => !_dispatcher.CheckAccess();

    public void BeginInvoke(Delegate method)
    {
        _ = _dispatcher.BeginInvoke(method);
    }

    public void BeginInvoke(Delegate method, params object[] args)
    {
        _ = _dispatcher.BeginInvoke(method, args);
    }
}
