/*
 * Bundles the newly created preview controller with the player context and playlist it should
 * play, for handlers of the view model's preview request event; values are fixed at construction.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.Preview
{

    public class ShowPreviewEventArgs : EventArgs
    {
        public ShowPreviewEventArgs(IPreviewController previewController, PlayerContext context, Playlist playlist)
        {
            PreviewController = previewController;
            Context = context;
            PreviewPlaylist = playlist;
        }

        /// <summary>
        /// The view model keeps this same controller and disposes it when the preview stops.
        /// </summary>
        public IPreviewController PreviewController { get; private set; }

        public PlayerContext Context { get; private set; }

        public Playlist PreviewPlaylist { get; private set; }
    }
}
