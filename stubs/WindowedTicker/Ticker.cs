// Stand-in for WindowedTickerLib (ITickerInterface, TickerInterfaceClass), the interop library of the windowed ticker
// COM server, which no registry serves. Called members only, shaped from WindowedScrollingTextPlayerView. No native
// ticker window exists here: CreateTickerWindow hands back no window, and the text, speed, direction, bounds and
// visibility sent to it are only kept.
namespace WindowedTickerLib
{
    public interface ITickerInterface
    {
        void CreateTickerWindow(uint processId, ulong completeEventHandle, int x, int y, uint width, uint height, out ulong windowHandle, ulong parentWindowHandle);
        void SetWindowPosition(int x, int y, uint width, uint height);
        void SetScrollSpeed(float speed);
        void SetScrollDirection(bool scrollRight);
        /// <summary>fontSize is a fraction of the window height; color is ARGB.</summary>
        void SetText(string text, string fontFamily, uint color, float fontSize, uint fontWeight, uint fontStyle, uint fontStretch);
        /// <summary>0 stop, 1 play, 2 pause.</summary>
        void Action(byte action);
        void ShowWindow(bool show);
    }

    public class TickerInterfaceClass : ITickerInterface
    {
        private string _text;
        private float _speed;
        private bool _scrollRight;
        private byte _action;
        private bool _visible;
        private int _x, _y;
        private uint _width, _height;

        public void CreateTickerWindow(uint processId, ulong completeEventHandle, int x, int y, uint width, uint height, out ulong windowHandle, ulong parentWindowHandle)
        {
            SetWindowPosition(x, y, width, height);
            windowHandle = 0;
        }

        public void SetWindowPosition(int x, int y, uint width, uint height)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        public void SetScrollSpeed(float speed) { _speed = speed; }
        public void SetScrollDirection(bool scrollRight) { _scrollRight = scrollRight; }
        public void SetText(string text, string fontFamily, uint color, float fontSize, uint fontWeight, uint fontStyle, uint fontStretch) { _text = text; }
        public void Action(byte action) { _action = action; }
        public void ShowWindow(bool show) { _visible = show; }
    }
}
