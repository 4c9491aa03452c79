/*
 * Declares what a TV player needs from a tuner or capture adapter: device and input lists, audio
 * and caption settings, channel access, Start, and disposal through IDisposable.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;

namespace ZalvaTro.PlayerViewTv
{
    public interface ITvTunerAdapter : IDisposable
    {
        TvContent.SizeMode SizeMode { get; set; }
        object Control { get; }
        bool HasAdvancedDialog { get; }
        void ShowAdvancedDialog(IntPtr handle);
        string SelectedAudioDevice { get; set; }
        string SelectedVideoDevice { get; set; }
        string SelectedVideoInput { get; set; }
        IEnumerable<string> AudioDevices { get; }
        IEnumerable<string> VideoDevices { get; }
        IEnumerable<string> VideoInputs { get; }
        bool Mute { get; set; }

        byte Volume { get; set; }

        bool ClosedCaptioning { get; set; }

        /// <summary>
        /// Channel values come back through out parameters.
        /// </summary>
        void GetChannel(out int channel, out int subChannel);

        void SetChannel(int channel, int subChannel);

        void Start();
    }
}
