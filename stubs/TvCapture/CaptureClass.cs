// Stand-in for ZalvaTroTvCapLib.CaptureClass, the TV capture COM server's class (no registry serves its interop
// library). No tuner or capture card exists here: every device lookup reports "not found", so there is never a
// signal; the settings sent to it are only kept.
namespace ZalvaTroTvCapLib
{
    public partial class CaptureClass : ICapture
    {
        private const int DeviceNotFound = 0;

        private byte _videoSource;
        private byte _formatIndex;
        private int _physicalChannel = -1;
        private int _channel = -1;
        private int _subChannel = -1;
        private uint _volume = 100;
        private bool _playing;

        public int SetCaptureDevice(byte tunerModel, byte videoSource, byte tunerType)
        {
            return DeviceNotFound;
        }

        public void SetCaptureSource(byte videoSource, byte formatIndex)
        {
            _videoSource = videoSource;
            _formatIndex = formatIndex;
        }

        public void SetChannelNumbers(byte mode, int physicalChannel, int channel, int subChannel)
        {
            _physicalChannel = physicalChannel;
            _channel = channel;
            _subChannel = subChannel;
        }

        public void SetVolume(uint volume)
        {
            _volume = volume;
        }

        public void Play()
        {
            _playing = true;
        }

        public void Stop()
        {
            _playing = false;
        }
    }
}
