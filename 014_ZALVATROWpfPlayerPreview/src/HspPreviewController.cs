/*
 * Drives an HSP player preview through an embedded external process. OnInitialize writes the
 * deployment data as XML into a preview directory, overlays the given panel with a new child panel
 * for the player, and starts the container service that receives error reports from the player.
 * Start then launches the player on that directory. Error reports arriving from the player are
 * raised as reported errors. Region players, advancing, barcodes and the preview panel update do
 * nothing for this controller.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Common;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using Signage.Players;
using ContentManager.UI.ViewModels.Preview;

namespace ZALVATRO.WpfPlayerPreview
{
    internal class HspPreviewController :
        BasePreviewController
    {
        private HspPlayerViewContainer _playerViewContainer;
        private readonly string _hspExePath;
        private readonly HspContainerService _hspContainerService;

        public HspPreviewController(string hspExePath)
        {
            _hspExePath = hspExePath;
            _hspContainerService = new HspContainerService();
            // The handler is attached before the service starts listening, so no error report can
            // arrive unhandled.
            _hspContainerService.RequestReceived += HspContainerService_RequestReceived;
        }

        protected override void OnInitialize(object previewContainer, int previewControlPanelHeight, Playlist playlist, PlayerContext context, System.Guid persistentVarsId)
        {
            // This must be done before starting the player so the player can read the preview folder
            // files.
            InitializePreviewDirectory(context);

            // Overlay the preview container with a Forms panel to serve as the player's surface.
            if (previewContainer is Panel panel)
            {
                // Only a Forms Panel is accepted as the container; anything else throws
                // ArgumentException before the service starts.
                _playerViewContainer = InitializeForms(panel, previewControlPanelHeight);
            }
            else
            {
                throw new System.ArgumentException($"{nameof(previewContainer)} must be of type {typeof(Panel).FullName}.", nameof(previewContainer));
            }

            // Initialize the container service.
            _hspContainerService.Initialize();

            base.OnInitialize(previewContainer, previewControlPanelHeight, playlist, context, persistentVarsId);
        }

        private void InitializePreviewDirectory(PlayerContext context)
        {
            // The cast throws InvalidCastException if the context's DataHelper is not
            // DeploymentData.
            DeploymentData deployment = (DeploymentData) context.DataHelper;

            // Ensure preview directory is present.
            IO.EnsureDirectoryExists(PreviewDir);

            const string file = "NewDeployment.xml";

            // Write preview deployment content to the directory.
            var serializer = new XmlSerializer<DeploymentData>();
            // The file is written as NewDeployment.xml under PreviewDir, the same directory that
            // Start passes to the player.
            serializer.ToFile(deployment, Path.Combine(PreviewDir, file));
        }

        /// <summary>
        /// The path is rebuilt on each use as the HSP subfolder of the content manager's preview
        /// path.
        /// </summary>
        private string PreviewDir => Path.Combine(Paths.ContentManagerPreviewPath, "HSP");

        private HspPlayerViewContainer InitializeForms(Panel previewContainer, int previewControlPanelHeight)
        {
            // The panel sits below the control panel and fills the rest of the container: with an
            // 800x600 client area and a height of 40, it goes at (0,40) with size 800x560.
            // Anchoring on all four sides keeps it stretched when the container is resized.
            var panel = new Panel
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = Color.FromArgb(119, 128, 137),
                Location = new Point(0, previewControlPanelHeight),
                Margin = new Padding(0),
                Name = "_previewPanel",
                Size = new Size(previewContainer.ClientSize.Width - 0, previewContainer.ClientSize.Height - previewControlPanelHeight),
                TabIndex = 0,
            };
            previewContainer.Controls.Add(panel);

            return new HspPlayerViewContainer(panel);
        }

        /// <summary>
        /// Only HspError requests are forwarded, as reported errors carrying the error's message;
        /// other request types are ignored.
        /// </summary>
        private void HspContainerService_RequestReceived(object sender, HspContainerRequest request)
        {
            if (request is HspError error)
            {
                OnErrorReported(FieldEventArgs.Create(error.Message));
            }
        }

        /// <summary>
        /// No region players are exposed, so callers get an empty sequence without waiting.
        /// </summary>
        public override Task<IEnumerable<IPreviewControllerRegionPlayer>> RegionPlayers => Task.FromResult(Enumerable.Empty<IPreviewControllerRegionPlayer>());

        public override Task Advance(IPreviewControllerRegionPlayer controllerRegion, bool canWrap)
        {
            return Task.CompletedTask;
        }

        private async Task RequestTokenUpdate()
        {
            try
            {
                HspResponse response = await _hspContainerService.RequestTokenUpdate("test-update-token");

                OnErrorReported(FieldEventArgs.Create($"Update token response: {response}"));
            }
            catch (System.Exception ex)
            {
                OnErrorReported(FieldEventArgs.Create($"Error updating token: {ex.Message}"));
            }
        }

        public override void ClearErrors()
        {}

        public override void UpdatePreviewPanel()
        {}

        /// <summary>
        /// OnInitialize must run first; until then _playerViewContainer is null and this throws
        /// NullReferenceException.
        /// </summary>
        public override void Start()
        {
            _playerViewContainer.Start(_hspExePath, PreviewDir);
        }

        public override void SendBarcode(string barcode)
        {}

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_playerViewContainer != null)
                {
                    _playerViewContainer.Dispose();
                    _playerViewContainer = null;
                }

                // The handler is detached before the service is disposed, so no error report
                // arrives during or after teardown.
                _hspContainerService.RequestReceived -= HspContainerService_RequestReceived;
                _hspContainerService.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
