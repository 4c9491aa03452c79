/*
 * Runs another splash screen on its own background STA thread, so its blocking message loop leaves
 * the caller free and does not keep the process alive. The factory runs on that thread. Show, Hide
 * and Close forward to the screen it creates and do nothing before it exists or after its Run
 * returns.
 */
using System;
using System.Threading;

namespace ContentManager.UI.Wpf.Opening
{
	public class ThreadedSplashScreen : ISplashScreen
	{
		public ThreadedSplashScreen(Func<ISplashScreen> splashScreenFactory)
		{
			if (splashScreenFactory == null)
				throw new ArgumentNullException("splashScreenFactory");

			_thread = new Thread(() =>
			{
				_splashScreen = splashScreenFactory();
				_splashScreen.Run();
				_splashScreen = null;
			}) { IsBackground = true, Name = @"Splash Screen" };

			// WPF windows require an STA thread
			_thread.SetApartmentState(ApartmentState.STA);
		}

		private readonly Thread _thread;

		private ISplashScreen _splashScreen;

		public void Run()
		{
			_thread.Start();
		}

		public void Show()
		{
			_splashScreen?.Show();
		}

		public void Hide()
		{
			_splashScreen?.Hide();
		}

		public void Close()
		{
			_splashScreen?.Close();
		}
	}
}
