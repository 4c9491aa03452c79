// Stand-in for ZalvatroMoviePlayerLib.PlaybackClass, the movie player COM server's class (no registry serves its
// interop library). No decoder exists here: RenderFile succeeds only for a file that exists, the play state follows
// Play/Pause/Stop, position and volume are kept, no frame or render target is ever produced.
using System.IO;

namespace ZalvatroMoviePlayerLib
{
    public class PlaybackClass : IPlayback
    {
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_FILE_NOT_FOUND = unchecked((int)0x80070002);

        private bool _rendered;
        private int _state;
        private uint _position;
        private uint _volume = 10000;

        public int RenderFile(string path)
        {
            _rendered = File.Exists(path);
            _position = 0;
            _state = 0;
            return _rendered ? S_OK : E_FILE_NOT_FOUND;
        }

        public void Play() { if (_rendered) _state = 2; }
        public void Pause() { if (_rendered) _state = 1; }
        public void Stop() { _state = 0; _position = 0; }

        public int GetDuration(out uint durationMillis)
        {
            durationMillis = 0;
            return _rendered ? S_OK : E_FAIL;
        }

        public int GetPosition(out uint positionMillis)
        {
            positionMillis = _position;
            return _rendered ? S_OK : E_FAIL;
        }

        public int SetPosition(uint positionMillis)
        {
            if (!_rendered)
                return E_FAIL;
            _position = positionMillis;
            return S_OK;
        }

        public int GetPlaybackState(out int state)
        {
            state = _state;
            return S_OK;
        }

        public void SetVolume(uint volume) { _volume = volume; }

        public int GetVolume(ref uint volume)
        {
            volume = _volume;
            return S_OK;
        }

        public void GetVideoInfo(ref uint width, ref uint height, ref uint fourCC) { width = 0; height = 0; fourCC = 0; }

        public void GetPlaybackQualityInfo(ref int framesDropped, ref int framesDrawn, ref int frameRate, ref int frameJitter, ref int avgSyncOffset, ref int devSyncOffset)
        {
            framesDropped = 0;
            framesDrawn = 0;
            frameRate = -1;
            frameJitter = -1;
            avgSyncOffset = -1;
            devSyncOffset = -1;
        }

        public void SetMovieCompleteEvent(uint processId, ulong eventHandle) { }
        public void SetFrameCompleteEvent(uint processId, ulong eventHandle) { }
        public void SetDynamicFormatChangeEvent(uint processId, ulong eventHandle) { }
        public void SetKeepAliveEvent(uint processId, ulong eventHandle) { }
        public void SetSyncingInfo(string multicastAddress, int port, string bindingAddress, uint ttl) { }
        public void SetNetSyncMode(bool netSync) { }
        public void SetLatencyAdjust(int latency) { }
        public void SetVideoGroupID(uint groupId) { }
        public void SetAnalysisDurationMS(uint durationMillis) { }
        public void SetDeinterlaceMode(uint mode) { }
        public void RequestRenderTargetCount(int count) { }
        public void SetColorKey(bool enable, uint color, uint tolerance, uint premultipliedAlphaTolerance) { }
        public int SetFadeIn(uint durationMillis, uint fromColor, uint toColor) { return S_OK; }
        public int SetFadeOut(uint durationMillis, uint toColor) { return S_OK; }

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

        public void EnableWindowedMode(ulong hwndParent) { }
        public void UnlockAspectRatio(bool unlock) { }
        public void SetWindowPosition(int x, int y, uint width, uint height, int zOrder) { }
        public void ShowWindow(bool show) { }
    }
}
