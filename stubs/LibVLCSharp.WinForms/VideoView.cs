// Stand-in for LibVLCSharp.WinForms.VideoView (no registry serves that package): a WinForms control that hands its
// window handle to the LibVLCSharp media player it shows, so the engine draws its video into the control.
using System;
using System.Windows.Forms;
using LibVLCSharp.Shared;

namespace LibVLCSharp.WinForms
{
    public class VideoView : Control
    {
        private MediaPlayer _mediaPlayer;

        /// <summary>The player drawn into this control; setting null detaches the current one.</summary>
        public MediaPlayer MediaPlayer
        {
            get { return _mediaPlayer; }
            set
            {
                if (ReferenceEquals(_mediaPlayer, value))
                {
                    return;
                }
                Detach();
                _mediaPlayer = value;
                Attach();
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Attach();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            Detach();
            base.OnHandleDestroyed(e);
        }

        private void Attach()
        {
            if (_mediaPlayer != null && IsHandleCreated)
            {
                _mediaPlayer.Hwnd = Handle;
            }
        }

        private void Detach()
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.Hwnd = IntPtr.Zero;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Detach();
                _mediaPlayer = null;
            }
            base.Dispose(disposing);
        }
    }
}
