/*
 * Gives a host application process-level helpers: its paths and product name, shutdown and
 * restart, and a last-chance handler for unhandled dispatcher exceptions. Exit and restart are
 * marshalled onto the UI dispatcher when called from another thread. The handler only runs once
 * ApplicationAvailable has subscribed it. It logs the exception, raises UnhandledException so the
 * app can clean up, and then restarts unless a debugger is attached. Content player names and
 * window-class prefixes are re-exposed from shared constants.
 */
using ZalvaTro.PlayerViewWpf;
using static Logging;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace ZalvaTro.WpfBridge
{
    public class AppCoreWpfHelper
    {
        #region Constructor

        public AppCoreWpfHelper() { }

        #endregion Constructor

        #region Application Control

        public string ApplicationExecutablePath
        {
            // This is the location of the assembly that contains this class, which may differ from
            // the host executable's path.
            get { return Assembly.GetExecutingAssembly().Location; }
        }

        public string ApplicationStartupPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public string ApplicationProductName
        {
            get { return System.Windows.Forms.Application.ProductName; }
        }

        public void ApplicationRestart()
        {
            // A call from a non-UI thread queues this same method on the dispatcher and returns at
            // once, so the restart happens later on the UI thread.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(ApplicationRestart));
            }
            else
            {
                // The Windows Forms restart is deferred to the Exit event, and the handler is
                // attached before Shutdown so that it is in place when Exit fires.
                System.Windows.Application.Current.Exit += (sender, e) => System.Windows.Forms.Application.Restart();
                System.Windows.Application.Current.Shutdown();
            }
        }

        public void ApplicationExit()
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(ApplicationExit));
            }
            else
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Hooks the Current_DispatcherUnhandledException event.
        /// </summary>
        public void ApplicationAvailable()
        {
            // Each call adds another subscription, so the handler would run once per call for a
            // single exception.
            System.Windows.Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        /// <summary>
        /// Last chance exception catcher before restarting the application.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The empty catch stops a failing logger or subscriber from skipping the restart in
            // finally.
            try
            {
                // Logging.
                Logger.Error("Application restarting due to an unhandled exception.", e.Exception);

                // Run custom activities for apps that do things like clearing their cache.
                OnUnhandledException(e);
            }
            catch
            {
            }
            finally
            {
                // With a debugger attached, the exception is left unhandled so it surfaces there.
                // Otherwise, marking it handled stops WPF's default crash, and the app restarts
                // instead.
                if (!Debugger.IsAttached)
                {
                    e.Handled = true;
                    ApplicationRestart();
                }
            }
        }

        /// <summary>
        /// Occurs when an unhandled exception has occurred.  Useful for apps that wish to clear their cache
        /// before the application is restarted.
        /// </summary>
        public event EventHandler UnhandledException;
        protected virtual void OnUnhandledException(EventArgs e)
        {
            // The dispatcher arguments arrive typed as plain EventArgs, so subscribers must cast
            // them to reach the exception.
            UnhandledException?.Invoke(this, e);
        }

        #endregion Application Control

        #region Player Wpf

        public string ContentPlayerExeFileName { get { return ContentManager.Util.ContentPlayerConstants.ContentPlayerExeFileName; } }
        public string ContentPlayerProcessName { get { return ContentManager.Util.ContentPlayerConstants.ContentPlayerProcessName; } }
        public string ContentPlayerWindowClassPrefix { get { return ContentManager.Util.ContentPlayerUtil.WpfWindowClassNamePrefix; } }
        /// <summary>
        /// This returns the same prefix as ContentPlayerWindowClassPrefix.
        /// </summary>
        public string ContentPlayerMonitorWindowClassPrefix { get { return ContentManager.Util.ContentPlayerUtil.WpfWindowClassNamePrefix; } }

        #endregion Player Wpf
    }
}
