using System;
using System.Threading;
using System.Windows.Threading;

namespace ContentManager.UI.Wpf.Opening
{
	public class SplashScreenWpf : ISplashScreen
	{
		/// <summary>
		/// Must run on the splash thread itself, since the window and its dispatcher bind to the
		/// constructing thread.
		/// </summary>
		public SplashScreenWpf()
		{
			// the dispatcher of the current thread must be the synchronization context of the splash thread
			SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
			_splashWindow = new SplashWindow();
			// shut down the dispatcher loop once the splash window is closed
			_splashWindow.Closed += (s, e) => SplashWindowDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
		}

		private readonly SplashWindow _splashWindow;

		private Dispatcher SplashWindowDispatcher
		{
			get { return _splashWindow.Dispatcher; }
		}

		/// <summary>
		/// Only valid on the thread that built this object; other threads use Show, Hide or Close.
		/// </summary>
		public void Run()
		{
			Show();

			// blocks until the dispatcher is shut down
			Dispatcher.Run();
		}

		public void Show()
		{
			// Calls from other threads are queued asynchronously, so they return before the window
			// actually changes.
			if (SplashWindowDispatcher.CheckAccess())
				ShowInvoked();
			else
				SplashWindowDispatcher.BeginInvoke(new Action(ShowInvoked));
		}

		private void ShowInvoked()
		{
			_splashWindow.Show();
		}

		public void Hide()
		{
			if (SplashWindowDispatcher.CheckAccess())
				HideInvoked();
			else
				SplashWindowDispatcher.BeginInvoke(new Action(HideInvoked));
		}

		private void HideInvoked()
		{
			_splashWindow.Hide();
		}

		public void Close()
		{
			if (SplashWindowDispatcher.CheckAccess())
				CloseInvoked();
			else
				SplashWindowDispatcher.BeginInvoke(new Action(CloseInvoked));
		}

		private void CloseInvoked()
		{
			_splashWindow.Close();
		}
	}
}
