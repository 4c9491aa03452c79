using System.Windows;

namespace ZalvaTro.ContentPlayer
{
    /// <summary>
    /// The player's WPF application: it ends when its main window closes.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
    }

    /// <summary>
    /// The player's main window; MainWindowHelper gives it its content, size, state and chrome.
    /// </summary>
    public class MainWindow : Window
    {
    }
}
