// Stand-in for ZalvatroMoviePlayerLib.IPlayback, the interface of the movie player COM server (no registry serves its
// interop library). Called members only, shaped from their callers in ZalvaTro.PlayerViewWpf (ComServerRenderer and
// its subclasses, Watchdog). Methods returning int return an HRESULT.
namespace ZalvatroMoviePlayerLib
{
    public interface IPlayback
    {
        int RenderFile(string path);
        void Play();
        void Pause();
        void Stop();
        int GetDuration(out uint durationMillis);
        int GetPosition(out uint positionMillis);
        int SetPosition(uint positionMillis);
        /// <summary>0 stopped, 1 paused, 2 running.</summary>
        int GetPlaybackState(out int state);
        /// <summary>volume: 0 (silent) to 10000 (max).</summary>
        void SetVolume(uint volume);
        int GetVolume(ref uint volume);
        void GetVideoInfo(ref uint width, ref uint height, ref uint fourCC);
        void GetPlaybackQualityInfo(ref int framesDropped, ref int framesDrawn, ref int frameRate, ref int frameJitter, ref int avgSyncOffset, ref int devSyncOffset);
        void SetMovieCompleteEvent(uint processId, ulong eventHandle);
        void SetFrameCompleteEvent(uint processId, ulong eventHandle);
        void SetDynamicFormatChangeEvent(uint processId, ulong eventHandle);
        void SetKeepAliveEvent(uint processId, ulong eventHandle);
        void SetSyncingInfo(string multicastAddress, int port, string bindingAddress, uint ttl);
        void SetNetSyncMode(bool netSync);
        void SetLatencyAdjust(int latency);
        void SetVideoGroupID(uint groupId);
        void SetAnalysisDurationMS(uint durationMillis);
        void SetDeinterlaceMode(uint mode);
        void RequestRenderTargetCount(int count);
        void SetColorKey(bool enable, uint color, uint tolerance, uint premultipliedAlphaTolerance);
        int SetFadeIn(uint durationMillis, uint fromColor, uint toColor);
        int SetFadeOut(uint durationMillis, uint toColor);
        void GetRenderTargetInfo(out uint width, out uint height, out int pitch, out uint d3dFormat);
        void GetRenderTargetCount(ref uint count);
        void GetRenderTargetHandle(uint index, ref ulong handle);
        void GetLastRenderTargetIndex(out int index, out int frameNumber);
        void EnableWindowedMode(ulong hwndParent);
        void UnlockAspectRatio(bool unlock);
        void SetWindowPosition(int x, int y, uint width, uint height, int zOrder);
        void ShowWindow(bool show);
    }
}
