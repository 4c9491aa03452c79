/*
 * Windows Forms form of the preview controller with persistent variables on. Initialize accepts
 * only a Forms Panel. It creates the variable serializer and adds an ElementHost below the control
 * strip, then runs the shared InitializeCore, which calls back for a PlayerViewContainerForms
 * built on that host. Any other container leaves everything untouched, so IsInitialized stays
 * false.
 */
using ContentManager.UI.ViewModels.Preview;

using Signage.Playlists;

using System;
using System.Windows.Forms;

namespace ZALVATRO.WpfPlayerPreview
{
    public class PreviewControllerForms : PreviewController
    {
        #region Members

        private Control _previewPanel;

        #endregion

        #region Constructor

        public PreviewControllerForms(PlaylistPlayerService playlistPlayerService, string cacheFolder)
            : base(playlistPlayerService, true, cacheFolder)
        {

        }

        #endregion

        #region PreviewController Implementation

        public override void Initialize(object previewContainer, int previewControlPanelHeight, ContentManager.DataModel.Playlist playlist, ZalvaTro.Download.Context.PlayerContext context, Guid persistentVarsId)
        {
            Panel panel = previewContainer as Panel; // body
            if (panel != null)
            {
                // Order matters: the serializer must exist before InitializeCore seeds variables,
                // and the host must exist before CreatePlayerViewContainer casts it.
                InitializePersistentVariableSerializer(persistentVarsId);
                CreatePreviewPanel(panel, previewControlPanelHeight);
                InitializeCore(playlist, context);
            }
        }

        public override void UpdatePreviewPanel()
        {
            // Control.Update forces any pending paint of the host right away.
            if (_previewPanel != null)
                _previewPanel.Update();
        }

        private void CreatePreviewPanel(Panel previewContainer, int previewControlPanelHeight)
        {
            // The host is built once; a later Initialize reuses it with its first position and
            // size.
            if (_previewPanel == null)
            {
                // Sits below the control strip: an 800x600 client area with a 40-pixel strip gives
                // a host at (0,40) sized 800x560, and the four anchors keep it following the
                // panel's resizes.
                _previewPanel = new System.Windows.Forms.Integration.ElementHost
                {
                    Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right,
                    BackColor = System.Drawing.ColorTranslator.FromHtml("#778089"),
                    Location = new System.Drawing.Point(0, previewControlPanelHeight),
                    Margin = new System.Windows.Forms.Padding(0),
                    Name = "_previewPanel",
                    Size = previewContainer.ClientSize - new System.Drawing.Size(0, previewControlPanelHeight),
                    TabIndex = 0,
                };
                previewContainer.Controls.Add(_previewPanel);
            }
        }
        #endregion

        #region Protected method overrides of base class

        protected override PlayerViewContainer CreatePlayerViewContainer(PlaylistPlayer playlistPlayer)
        {
            // The cast holds because _previewPanel is only ever assigned an ElementHost.
            return new PlayerViewContainerForms(playlistPlayer, (System.Windows.Forms.Integration.ElementHost)_previewPanel);
        }

        protected override void DisposePreviewPanel()
        {
            if (_previewPanel != null)
            {
                // Disposing the host also removes it from the panel's Controls; nulling the field
                // lets the next Initialize build a new one.
                _previewPanel.Dispose();
                _previewPanel = null;
            }
        }

        #endregion

    }
}
