/*
 * Declares the run, show, hide and close operations of a splash screen.
 */
namespace ContentManager.UI.Wpf.Opening
{
    public interface ISplashScreen
    {
        void Run();

        void Show();

        void Hide();

        void Close();
    }
}
