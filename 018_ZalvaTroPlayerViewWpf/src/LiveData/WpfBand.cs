/*
 * Wraps a WPF Panel as an IBand. Sizes are read live from the panel, the band view model is read
 * from and written to the panel through WpfLabelViewModel, and label controllers are listed
 * through BandPanel. Explicit disposal releases the panel through BandPanel once, while the
 * finalizer path only marks the band disposed.
 */
using System;
using System.Windows.Controls;

using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    internal class WpfBand : IBand
    {
        #region Properties
        public Panel Panel { get; }
        #endregion

        #region Construction
        public WpfBand(Panel panel)
        {
            if(panel == null)
            {
                throw new ArgumentNullException(nameof(panel));
            }

            Panel = panel;
        }
        #endregion

        #region IBand Members
        public double ActualWidth
        {
            get { return Panel.ActualWidth; }
        }

        public double ActualHeight
        {
            get { return Panel.ActualHeight; }
        }

        /// <summary>
        /// Reads and writes go straight through to the panel, so no copy of the view model is held
        /// here.
        /// </summary>
        public BandViewModel ViewModel
        {
            get { return WpfLabelViewModel.GetBandViewModel(Panel); }
            set { WpfLabelViewModel.SetBandViewModel(Panel, value); }
        }

        public System.Collections.Generic.IEnumerable<LiveDataLabelController> LabelControllers
        {
            get { return BandPanel.LabelControllers(Panel); }
        }
        #endregion
        
        #region IDisposable Members
        public bool IsDisposed { get; private set; }

        ~WpfBand()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The panel is released only on explicit disposal, not from the finalizer; repeated calls
        /// return early once IsDisposed is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(IsDisposed)
            {
                return;
            }
            if(disposing)
            {
                BandPanel.ReleaseBandPanel(Panel);
            }
            IsDisposed = true;
        }
        #endregion
    }
}
