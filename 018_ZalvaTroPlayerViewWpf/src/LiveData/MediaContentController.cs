/*
 * Pushes two settings from the label view model onto a media component: the maximum play count and
 * the playback frame rate. A change of the whole view model copies both, a change of one property
 * copies only the matching one, and each copy is skipped while no view model is set.
 */
using Signage.LiveData;

using ZalvaTro.PlayerViewWpf.Controls;

using static Logging;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    internal class MediaContentController : LiveDataLabelContentController
    {

        #region Fields
        private readonly MediaComponent _media;
        #endregion

        #region Construction
        public MediaContentController(MediaComponent media)
        {
            _media = media;
        }
        #endregion

        #region Label/TextStyle Binding Handling
        protected override void HandleLabelViewModelChanged()
        {
            ApplyMaxPlayCount();
            ApplyFrameRate();
        }

        /// <summary>
        /// Property names are matched as exact strings, so any name other than the two listed
        /// leaves the component unchanged.
        /// </summary>
        protected override void HandleLabelViewModelPropertyChanged(string propertyName)
        {
            switch(propertyName)
            {
                case "MaxPlayCount":
                    ApplyMaxPlayCount();
                    break;

                case "PlaybackFrameRate":
                    ApplyFrameRate();
                    break;
            }
        }

        /// <summary>
        /// A null view model leaves the component's current value in place rather than resetting
        /// it.
        /// </summary>
        private void ApplyMaxPlayCount()
        {
            LabelViewModel viewModel = this.LabelViewModel;
            if( viewModel != null )
            {
                _media.MaxPlayCount = viewModel.MaxPlayCount;
            }
        }

        private void ApplyFrameRate()
        {
            LabelViewModel viewModel = this.LabelViewModel;
            if( viewModel != null )
            {
                _media.FrameRate = viewModel.PlaybackFrameRate;
            }
        }
        #endregion
    }
}
