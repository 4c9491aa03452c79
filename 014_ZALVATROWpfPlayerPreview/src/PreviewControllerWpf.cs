/*
 * WPF form of the preview controller, with persistent variables off, so no serializer is ever
 * made. Initialize accepts a WPF Panel, stores it and runs InitializeCore, which asks for a
 * PlayerViewContainerWpf that fills that panel at once. UpdatePreviewPanel does nothing here.
 */
using ContentManager.UI.ViewModels.Preview;

using ZalvaTro.Download.Cache;

using ZalvaTro.PlayerViewWpf;

using Signage.Playlists;

using System;
using System.Windows.Controls;

namespace ZALVATRO.WpfPlayerPreview
{
    public class PreviewControllerWpf : PreviewController
    {
        #region Members

        private Panel _panel;

        #endregion

        #region Constructor

        public PreviewControllerWpf(PlaylistPlayerService playlistPlayerService, string cacheFolder)
            : base(playlistPlayerService, false, cacheFolder)
        {

        }

        #endregion

        #region IPreviewController Implementation

        public override void Initialize(object previewContainer, int previewControlPanelHeight, ContentManager.DataModel.Playlist playlist, ZalvaTro.Download.Context.PlayerContext context, Guid persistentVarsId)
        {
            if (previewContainer is Panel)
            {
                // The panel must be stored before InitializeCore, because
                // CreatePlayerViewContainer reads it.
                _panel = (Panel) previewContainer;
                InitializeCore(playlist, context);
            }
        }

        #region Unused Interace Methods

         public override void UpdatePreviewPanel()
        {
            // Only needed for Forms version
        }

        #endregion

        #endregion

        #region PreviewController Implementation

        protected override PlayerViewContainer CreatePlayerViewContainer(PlaylistPlayer playlistPlayer)
        {
            return new PlayerViewContainerWpf(playlistPlayer, _panel);
        }

        protected override void DisposePreviewPanel()
        {
            // Only the panel's children are removed; the panel itself belongs to the caller and
            // stays usable.
            _panel.Children.Clear();
        }

        #endregion

        #region Misc

        public static void RegisterImageConverterFactory()
        {
            // The converter factory is static, so this applies to the whole process and needs no
            // controller instance.
            ImageStrategy.ConverterFactory = new WpfImageConverterFactory();
        }

        #endregion

    }
}
