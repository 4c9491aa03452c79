namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// A startup splash window: run on its own thread, shown, hidden and closed, showing the phase of
    /// start-up; Canceled tells whether the user cancelled start-up from it.
    /// </summary>
    public interface ISplashScreen
    {
        bool Canceled { get; }

        void Run();

        void Show();

        void Hide();

        void Close();

        void SetPhase(string text, int phaseNumber, int totalPhaseCount);
    }
}
