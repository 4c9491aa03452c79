using System;
using System.Windows;
using System.Windows.Threading;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.WpfBridge;

namespace ZalvaTro.ContentPlayer
{
    /// <summary>
    /// The splash screen over 054's SplashWindow. It is made and run on the splash thread (Run
    /// returns when the window closes); the core's calls from its own thread go through the
    /// window's dispatcher.
    /// </summary>
    internal class SplashScreen : ISplashScreen
    {
        private readonly SplashWindow _window = new SplashWindow
        {
            ProductName = ContentPlayerConstants.ContentPlayerAppName,
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };

        public bool Canceled => _window.Canceled;

        public void Run()
        {
            _window.Closed += (s, e) => _window.Dispatcher.InvokeShutdown();
            _window.Show();
            Dispatcher.Run();
        }

        public void Show() => Invoke(_window.Show);

        public void Hide() => Invoke(_window.Hide);

        public void Close() => Invoke(_window.Close);

        public void SetPhase(string text, int phaseNumber, int totalPhaseCount) => Invoke(() => _window.SetPhase(text, phaseNumber, totalPhaseCount));

        private void Invoke(Action action)
        {
            if (!_window.Dispatcher.HasShutdownStarted)
                _window.Dispatcher.Invoke(action);
        }
    }
}
