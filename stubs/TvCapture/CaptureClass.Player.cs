// Stand-in for the members of ZalvaTroTvCapLib.ICapture / CaptureClass that the TV player views of
// ZalvaTro.PlayerViewWpf call (windowed and shared-texture rendering, volume, keep-alive). No capture device or
// window exists here: no render target is ever produced, the window settings are only kept, and the volume reads back
// what was set. Methods returning int return an HRESULT.
namespace ZalvaTroTvCapLib
{
    public partial interface ICapture
    {
        void Pause();
        int GetVolume(ref uint volume);
        void SetKeepAliveEvent(uint processId, ulong eventHandle);
        void SetFrameCompleteEvent(uint processId, ulong eventHandle);
        void EnableWindowedMode(ulong hwndParent);
        void UnlockAspectRatio(bool unlock);
        void SetWindowPosition(int x, int y, uint width, uint height, int zOrder);
        void ShowWindow(bool show);
        void RequestRenderTargetCount(int count);
        void GetRenderTargetInfo(out uint width, out uint height, out int pitch, out uint d3dFormat);
        void GetRenderTargetCount(ref uint count);
        void GetRenderTargetHandle(uint index, ref ulong handle);
        void GetLastRenderTargetIndex(out int index, out int frameNumber);
    }

    public partial class CaptureClass
    {
        private bool _windowVisible;

        public void Pause()
        {
            _playing = false;
        }

        public int GetVolume(ref uint volume)
        {
            volume = _volume;
            return 0;
        }

        public void SetKeepAliveEvent(uint processId, ulong eventHandle) { }
        public void SetFrameCompleteEvent(uint processId, ulong eventHandle) { }
        public void EnableWindowedMode(ulong hwndParent) { }
        public void UnlockAspectRatio(bool unlock) { }
        public void SetWindowPosition(int x, int y, uint width, uint height, int zOrder) { }
        public void ShowWindow(bool show) { _windowVisible = show; }
        public void RequestRenderTargetCount(int count) { }

        public void GetRenderTargetInfo(out uint width, out uint height, out int pitch, out uint d3dFormat)
        {
            width = 0;
            height = 0;
            pitch = 0;
            d3dFormat = 0;
        }

        public void GetRenderTargetCount(ref uint count) { count = 0; }
        public void GetRenderTargetHandle(uint index, ref ulong handle) { handle = 0; }

        public void GetLastRenderTargetIndex(out int index, out int frameNumber)
        {
            index = -1;
            frameNumber = -1;
        }
    }
}
