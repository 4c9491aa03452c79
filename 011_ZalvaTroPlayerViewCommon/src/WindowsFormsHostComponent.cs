/*
 * Wraps a WPF WindowsFormsHost so WinForms content can sit inside a player view. The constructor
 * creates the host, hooks its layout, load and size events, adds it to the view host's children
 * and binds its Visibility to FormsHostVisibility, so setting that property shows or hides the
 * host. Work that needs a loaded host goes through InvokeWhenLoaded and runs at once or on the
 * host's first Loaded event, after which this class raises its own Loaded event. When the cursor
 * is hidden it is also moved to an edge of the virtual screen.
 */
using ContentManager.Util;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

namespace ZalvaTro.PlayerViewCommon
{
    public class WindowsFormsHostComponent : INotifyPropertyChanged, IDisposable
    {
        private readonly IPlayerViewHost _playerViewHost;
        private WinForms.Integration.WindowsFormsHost? _formsHost;
        /// <summary>
        /// Holds at most one deferred action; a second InvokeWhenLoaded call before the host loads
        /// replaces the first.
        /// </summary>
        private Action? _loadedAction;

        private const string FormsHostVisibilityPropertyName = nameof(FormsHostVisibility);
        /// <summary>
        /// Starts at the enum's default, Visible, so the bound host is visible until the property
        /// is changed.
        /// </summary>
        private Visibility _formsHostVisibility;

        public WinForms.Integration.WindowsFormsHost? FormsHost => _formsHost;

        public WindowsFormsHostComponent(IPlayerViewHost playerViewHost)
        {
            _playerViewHost = playerViewHost;

            _formsHost = new WinForms.Integration.WindowsFormsHost()
            {
                Name = "_formsHost",
                Background = Brushes.Transparent
            };

            _formsHost.LayoutError += FormsHost_LayoutError;
            _formsHost.Loaded += FormsHost_Loaded;
            _formsHost.SizeChanged += FormsHost_SizeChanged;

            // Only runs when WPF's override cursor is None, i.e. the cursor is hidden
            // application-wide.
            if (Mouse.OverrideCursor == Cursors.None)
            {
                MoveCursorOffScreen();
            }

            _playerViewHost.Children.Add(_formsHost);
            // The binding uses this object as source; each FormsHostVisibility change raised
            // through PropertyChanged updates the host's Visibility.
            _formsHost.SetBinding(WindowsFormsHost.VisibilityProperty, new Binding(FormsHostVisibilityPropertyName) { Source = this });
        }

        public Visibility FormsHostVisibility
        {
            get => _formsHostVisibility;
            set
            {
                if (_formsHostVisibility != value)
                {
                    _formsHostVisibility = value;
                    InvokePropertyChanged(FormsHostVisibilityPropertyName);
                }
            }
        }

        private void FormsHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnSizeChanged(e);
        }

        public event SizeChangedEventHandler? SizeChanged;

        protected void OnSizeChanged(SizeChangedEventArgs e) =>
            SizeChanged?.Invoke(this, e);

        public void InvokeWhenLoaded(Action action)
        {
            // If the host is already loaded the action runs synchronously on the caller; otherwise
            // it is stored for HandleFormsHostLoaded.
            if (_formsHost!.IsLoaded)
            {
                action.Invoke();
            }
            else
            {
                _loadedAction = action;
            }
        }

        private void FormsHost_LayoutError(object? sender, LayoutExceptionEventArgs e)
        {
           // Marks layout exceptions from the hosted WinForms content as handled so they are not
           // rethrown.
           e.ThrowException = false;
        }

        private void InvokePropertyChanged(string propertyName) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) =>
            PropertyChanged?.Invoke(this, e);

        private void FormsHost_Loaded(object? sender, RoutedEventArgs e)
        {
            HandleFormsHostLoaded();
        }

        protected virtual void HandleFormsHostLoaded()
        {
            // Unsubscribing makes this run only for the first Loaded event, even if the host is
            // later unloaded and loaded again.
            _formsHost!.Loaded -= FormsHost_Loaded; 

            // The action is cleared before it runs so it cannot be invoked twice.
            Action? loadedAction = _loadedAction;
            _loadedAction = null;

            if (loadedAction is not null)
            {
                try
                {
                    loadedAction.Invoke();
                }
                catch (Exception ex)
                {
                    // A failing action is reported to the player as unable to play, and this
                    // class's Loaded event is then not raised.
                    _playerViewHost.Player.InvokeUnableToPlay(ex);
                    return;
                }
            }

            OnLoaded(EventArgs.Empty);
        }
        
        public event EventHandler? Loaded;
        private void OnLoaded(EventArgs e) => Loaded?.Invoke(this, e);

        private void MoveCursorOffScreen()
        {
            if (Logging.IsDebugEnabled) Logging.Logger.Debug("Moving cursor off screen.");

            double x;
            double y;

            try
            {
                TaskbarInfo taskBar = new TaskbarInfo();

                // Picks a spot away from the taskbar: Left or Bottom puts the cursor at the right
                // edge and virtual-screen top, Top or Right at the left edge and virtual-screen
                // height.
                switch (taskBar.Position)
                {
                    case TaskbarInfo.TaskbarPosition.Left:
                    case TaskbarInfo.TaskbarPosition.Bottom:
                        {
                            x = SystemParameters.VirtualScreenWidth;
                            y = SystemParameters.VirtualScreenTop;
                            break;
                        }
                    case TaskbarInfo.TaskbarPosition.Top:
                    case TaskbarInfo.TaskbarPosition.Right:
                        {
                            x = SystemParameters.VirtualScreenLeft;
                            y = SystemParameters.VirtualScreenHeight;
                            break;
                        }
                    default:
                        {
                            Logging.Logger.Warn("Unknown task bar position.");
                            x = SystemParameters.VirtualScreenWidth;
                            // Right edge at the vertical midpoint, e.g. top 0 and height 1080 give
                            // y = 0 + (1080 - 0) / 2 = 540.
                            y = SystemParameters.VirtualScreenTop + (SystemParameters.VirtualScreenHeight - SystemParameters.VirtualScreenTop) / 2d;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("TaskbarInfo failed.", ex);
                // If the taskbar cannot be queried, falls back to the right-edge, top position
                // used for a left or bottom taskbar.
                x = SystemParameters.VirtualScreenWidth;
                y = SystemParameters.VirtualScreenTop;
            }

            // Coordinates are truncated to whole pixels for the Win32 call.
            PInvoke.SetCursorPos((int)x, (int)y);
        }

        #region IDisposable Support

        /// <summary>Determines whether the object has been disposed.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>Releases unmanaged resources.</summary>
        ~WindowsFormsHostComponent() => Dispose(false);

        /// <summary>Releases all resources used.</summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases the managed and unmanaged resources used.</summary>
        /// <param name="disposing">
        /// True when releasing the managed and unmanaged resources used;
        /// otherwise, false when releasing only the unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            // Managed cleanup happens only on explicit Dispose, while the finalizer path just sets
            // IsDisposed; nulling the host makes FormsHost return null afterward.
            if (disposing && _formsHost is not null)
            {
                _formsHost.LayoutError -= FormsHost_LayoutError;
                _formsHost.Loaded -= FormsHost_Loaded;
                _formsHost.SizeChanged -= FormsHost_SizeChanged;
                _formsHost.Dispose();
                _formsHost = null;
            }

            IsDisposed = true;
        }

        #endregion IDisposable Support
    }
}
