// Stand-in for ZalvaTroTvCapLib.ICapture, the interface of the TV capture COM server (no registry serves its
// interop library). Called members only, shaped from their callers in ZalvaTro.PlayerViewTv.
namespace ZalvaTroTvCapLib
{
    public partial interface ICapture
    {
        /// <summary>Selects the capture device (tuner model), its video source and tuner type.
        /// Returns -1 when selecting failed, 0 when the device is not found, above 0 otherwise.</summary>
        int SetCaptureDevice(byte tunerModel, byte videoSource, byte tunerType);

        void SetCaptureSource(byte videoSource, byte formatIndex);

        /// <summary>mode: 0 air, 1 QAM, 2 analog cable. -1 leaves a channel number unset.</summary>
        void SetChannelNumbers(byte mode, int physicalChannel, int channel, int subChannel);

        void SetVolume(uint volume);

        void Play();

        void Stop();
    }
}
