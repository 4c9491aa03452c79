/*
 * Runs a splash screen on its own background STA thread and forwards calls to it. Run starts the
 * thread and returns at once. The factory creates the screen on that thread and onCreate sees it
 * first. Show, Hide, Close and SetPhase are silently dropped until the screen exists and again
 * after its Run returns, when Canceled is copied out.
 */
using ContentManager.Util;
using System;
using System.Threading;

namespace ZalvaTro.ContentPlayerShared
{
    internal class ThreadedSplashScreen : ISplashScreen
    {
        private readonly Thread _thread;
        private ISplashScreen _splashScreen;
        
        public bool Canceled {get; private set;}

        public ThreadedSplashScreen(Func<ISplashScreen> splashScreenFactory, Action<ISplashScreen> onCreate)
        {
            if (splashScreenFactory == null)
                throw new ArgumentNullException(nameof(splashScreenFactory));

            _thread = new Thread(() =>
            {
                _splashScreen = splashScreenFactory();
                onCreate?.Invoke(_splashScreen);
                _splashScreen.Run();
                Canceled = _splashScreen.Canceled;
                _splashScreen = null;
            })
            {
                IsBackground = true,
                Name = "Splash Screen"
            };
            
            _thread.SetApartmentState(ApartmentState.STA); //May not be necessary
        }


        public void Run()
        {
            // A Thread can be started only once, so a second call to Run throws
            // ThreadStateException.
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

        public void SetPhase(string text, int phaseNumber, int totalPhaseCount)
        {
            _splashScreen?.SetPhase(text, phaseNumber, totalPhaseCount);
        }
    }
}
