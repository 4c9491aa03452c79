using System;
using System.Collections.Generic;
using System.Threading;
using ContentManager.DataModel;
using Xunit;
using ZalvaTro.PlayerViewTv;
using ZalvaTroTvCapLib;
using Tuner = ContentManager.DataModel.TvContent.TunerTypeEnum;
using Input = ContentManager.DataModel.TvContent.InputTypeEnum;

// Adapters are disposed so that no finalizer queues a stop while the test host shuts down.
public class HauppaugeVideoAdapterTests
{
    /// <summary>Records what the adapter sends to the capture server; members it does not record are the stand-in's.</summary>
    private class RecordingCapture : CaptureClass, ICapture
    {
        public int DeviceResult = 1;
        public readonly List<string> Calls = new List<string>();
        public readonly ManualResetEventSlim Stopped = new ManualResetEventSlim();

        public int SetCaptureDevice(byte tunerModel, byte videoSource, byte tunerType)
        {
            Calls.Add($"Device {tunerModel} {videoSource} {tunerType}");
            if (DeviceResult == int.MinValue) throw new InvalidOperationException("device gone");
            return DeviceResult;
        }

        public bool FailSourceOnce;

        public void SetCaptureSource(byte videoSource, byte formatIndex)
        {
            Calls.Add($"Source {videoSource} {formatIndex}");
            if (FailSourceOnce) { FailSourceOnce = false; throw new InvalidOperationException("capture busy"); }
        }
        public void SetChannelNumbers(byte mode, int physicalChannel, int channel, int subChannel) => Calls.Add($"Channel {mode} {physicalChannel} {channel} {subChannel}");
        public void SetVolume(uint volume) => Calls.Add($"Volume {volume}");
        public void Play() => Calls.Add("Play");
        public void Stop() { Calls.Add("Stop"); Stopped.Set(); }
    }

    private static TvContent Content(Tuner tuner, Input input, int physical = 0, int channel = 0, int sub = 0, int format = 0) =>
        new TvContent { TunerType = tuner, InputType = input, PhysicalChannel = physical, Channel = channel, SubChannel = sub, InputFormat = format, AudioMuted = true };

    private static void StartAndWait(HauppaugeVideoAdapter adapter)
    {
        var playing = new ManualResetEventSlim();
        adapter.BeginFrameListen += () => playing.Set();
        adapter.Start();
        Assert.True(playing.Wait(5000), "playback did not start");
    }

    [Fact]
    public void Start_TunesAirChannelAndPlays()
    {
        var server = new RecordingCapture();
        using var adapter = new HauppaugeVideoAdapter(Content(Tuner.HauppaugeHVR950Q, Input.ATSC, 35, 7, 2, 18), "tv", server, new object());

        StartAndWait(adapter);

        Assert.Equal(new[] { "Device 1 6 1", "Source 6 18", "Channel 0 35 7 2", "Volume 0", "Play" }, server.Calls);
        Assert.True(SpinWait.SpinUntil(() => adapter.GraphConstructed, 5000)); // set just after playback starts, on the adapter's thread
    }

    [Theory]
    [InlineData(Tuner.HauppaugeHVR950Q, Input.QAM, "Device 1 7 1")]
    [InlineData(Tuner.HauppaugeHVR950Q, Input.NTSC, "Device 0 1 2")]
    [InlineData(Tuner.HauppaugeHVR955Q, Input.ATSC, "Device 5 6 1")]
    [InlineData(Tuner.HauppaugeColossus, Input.HDMI, "Device 2 5 1")]
    [InlineData(Tuner.HauppaugeHDPVR2, Input.Component, "Device 3 4 1")]
    public void Construct_SelectsDeviceFromTunerAndInput(Tuner tuner, Input input, string expected)
    {
        var server = new RecordingCapture();
        using var adapter = new HauppaugeVideoAdapter(Content(tuner, input), "tv", server, new object());

        Assert.Equal(new[] { expected }, server.Calls);
        Assert.True(adapter.CanPlay);
    }

    [Theory]
    // Every device needs a positive answer: 0 is "not found".
    [InlineData(Tuner.HauppaugeHVR950Q, Input.ATSC, 0, false)]
    [InlineData(Tuner.HauppaugeHVR955Q, Input.QAM, 0, false)]
    [InlineData(Tuner.HauppaugeColossus, Input.HDMI, 0, false)]
    [InlineData(Tuner.HauppaugeHDPVR2, Input.HDMI, -1, false)]
    [InlineData(Tuner.HauppaugeHVR950Q, Input.ATSC, int.MinValue, false)]
    [InlineData(Tuner.BlackmagicIntensity, Input.HDMI, 1, false)]
    public void Construct_CanPlayFollowsDeviceAnswer(Tuner tuner, Input input, int deviceResult, bool canPlay)
    {
        var server = new RecordingCapture { DeviceResult = deviceResult };

        using var adapter = new HauppaugeVideoAdapter(Content(tuner, input), "tv", server, new object());

        Assert.Equal(canPlay, adapter.CanPlay);
    }

    [Fact]
    public void NoCaptureServer_CannotPlayAndStartDoesNothing()
    {
        using var adapter = new HauppaugeVideoAdapter(Content(Tuner.HauppaugeHVR950Q, Input.ATSC), "tv", null, new object());

        adapter.Start();

        Assert.False(adapter.CanPlay);
        Assert.False(adapter.GraphConstructed);
    }

    [Theory]
    // Unset channels go out as -1; QAM drops the sub channel, analog cable sends only the physical one;
    // a format past the list falls back to 0.
    [InlineData(Input.ATSC, 0, 0, 0, "Channel 0 20 -1 -1", "Source 6 0")]
    [InlineData(Input.QAM, 5, 3, 20, "Channel 1 20 5 -1", "Source 7 0")]
    [InlineData(Input.NTSC, 5, 3, 4, "Channel 2 20 0 0", "Source 1 4")]
    public void Start_MapsChannelsAndFormat(Input input, int channel, int sub, int format, string expectedChannel, string expectedSource)
    {
        var server = new RecordingCapture();
        using var adapter = new HauppaugeVideoAdapter(Content(Tuner.HauppaugeHVR950Q, input, 20, channel, sub, format), "tv", server, new object());

        StartAndWait(adapter);

        Assert.Contains(expectedSource, server.Calls);
        Assert.Contains(expectedChannel, server.Calls);
    }

    [Fact]
    public void MuteAndVolume_SendZeroWhileMutedAndRestoreLevel()
    {
        var server = new RecordingCapture();
        using var adapter = new HauppaugeVideoAdapter(Content(Tuner.HauppaugeHDPVR2, Input.HDMI), "tv", server, new object());
        server.Calls.Clear();

        adapter.Volume = 40;
        adapter.Mute = false;
        adapter.Mute = true;

        Assert.Equal(new[] { "Volume 0", "Volume 40", "Volume 0" }, server.Calls);
        Assert.Equal(40, adapter.Volume);
    }

    [Fact]
    public void Stop_AfterStartStopsCaptureServer()
    {
        var server = new RecordingCapture();
        using var adapter = new HauppaugeVideoAdapter(Content(Tuner.HauppaugeHDPVR2, Input.HDMI), "tv", server, new object());
        StartAndWait(adapter);

        adapter.Stop();

        Assert.True(server.Stopped.Wait(5000));
    }

    [Fact]
    public void Start_AfterCaptureCallFailed_CanStartAgain()
    {
        var server = new RecordingCapture { FailSourceOnce = true };
        using var adapter = new HauppaugeVideoAdapter(Content(Tuner.HauppaugeHDPVR2, Input.HDMI), "tv", server, new object());
        var playing = new ManualResetEventSlim();
        adapter.BeginFrameListen += () => playing.Set();

        // The first start fails; a later start must still reach the capture server.
        Assert.True(SpinWait.SpinUntil(() => { adapter.Start(); return playing.Wait(50); }, 5000), "playback did not start");
    }

    [Fact]
    public void Dispose_WhilePlayingStopsCaptureServer()
    {
        var server = new RecordingCapture();
        var adapter = new HauppaugeVideoAdapter(Content(Tuner.HauppaugeHDPVR2, Input.HDMI), "tv", server, new object());
        StartAndWait(adapter);

        adapter.Dispose();

        Assert.True(server.Stopped.IsSet);
    }

    [Theory]
    [InlineData("Select Format", 0)]
    [InlineData("HD 720p 59.94 fps (US)", 18)]
    [InlineData("HD720p 59.94 fps (US)", -1)]
    [InlineData(null, -1)]
    public void GetInputFormatIndex_LooksUpDisplayNames(string? name, int expected)
    {
        Assert.Equal(expected, HauppaugeVideoAdapter.GetInputFormatIndex(name));
        Assert.Equal(20, HauppaugeVideoAdapter.InputFormats.Count);
    }
}
