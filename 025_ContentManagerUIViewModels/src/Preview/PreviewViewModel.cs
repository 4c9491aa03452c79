using System;
using System.Drawing;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;
using static Logging;
using Signage.Playlists;

namespace ContentManager.UI.ViewModels.Preview
{
    /// <summary>
    /// View model for previewing playlists.
    /// </summary>
    /// <remarks>
    /// Preview supports background threadcreation of preview data, but the preview process will
    /// occur on the UI thread. Preparing preview data in background threads has proven to have
    /// quicker results and not involve the UI thread as much.
    /// </remarks>
    public class PreviewViewModel : MvvmViewModelBase, IPreviewStateController
    {
        private IPreviewController _previewController;
        private readonly PlaylistPlayerService _playlistPlayerService;
        private IPreviewControllerService _controllerService;
        private readonly IPreviewDataFactory _dataFactory;

        public event EventHandler<ShowPreviewEventArgs> ShowPreviewRequested;

        public PreviewViewModel(PlaylistPlayerService playlistPlayerService, IPreviewControllerService controllerService, IPreviewDataFactory dataFactory)
        {
            _playlistPlayerService = playlistPlayerService;
            _controllerService = controllerService;
            _dataFactory = dataFactory;
        }

        public void StartPreview(PreviewData previewData)
        {
            // A running preview or a missing host makes this a no-op; call StopPreview first to
            // restart.
            if (_previewController != null || PreviewControllerServiceHost.Current == null)
            {
                return;
            }

            PreviewControllerServiceHost.Current.ClearTrackedErrors();
            if (!PreviewControllerServiceHost.Current.SupportsContentPreview)
            {
                // Host does not support content preview so use any available service.
                var contentPreviewService = PreviewControllerServiceHost.AvailableServices.Where(serviceHost=> serviceHost.SupportsContentPreview).FirstOrDefault();
                if (contentPreviewService == null)
                {
                    return;
                }
                _controllerService = contentPreviewService;
            }
            _previewController = _controllerService.Create(_playlistPlayerService);
            OnShowPreviewRequested(new ShowPreviewEventArgs(_previewController, previewData.Context, previewData.PreviewPlaylist));
        }

        public void StopPreview()
        {
            // The field is cleared before disposing so IsPreviewRunning is false even if disposal
            // fails.
            var controller = _previewController;
            _previewController = null;
            if (controller != null)
            {
                try
                {
                    // The returned task is not awaited, so this catch sees only exceptions thrown
                    // before the first await; later failures are not logged here.
                    controller.DisposeAsync();
                }
                catch(Exception ex)
                {
                    Logging.Logger.Error("PreviewViewModel: Error cleaning up previewer.", ex);

                }
            }
        }

        /// <summary>
        /// Previews the specified content item.
        /// </summary>
        /// <param name="contentId">Id of the content item to preview.</param>
        /// <param name="dataHelper">Data helper used to look up the content item.</param>
        public void PreviewContentItem(Guid contentId, IDataLookupHelper dataHelper)
        {
            if (contentId == Guid.Empty)
            {
                // Cannot preview empty guid.
                return;
            }

            var content = dataHelper.FindContent(contentId);

            // Without scheduled content, no triggers, channel resources or channel variables are
            // applied.
            PreviewContentItem(content, new Size(640, 480), dataHelper, null);
        }

        /// <summary>
        /// Previews the specified content item.
        /// </summary>
        /// <remarks>
        /// In the cases where the content is part of a template, one should provide the requested
        /// scheduledContent so that it can apply triggers, resources, variables, etc.
        /// </remarks>
        /// <param name="content">The content item to preview.</param>
        /// <param name="contentSize">Size of the preview.</param>
        /// <param name="dataHelper">Data helper used to resolve related items.</param>
        /// <param name="scheduledContent">Optional scheduled content the item belongs to.</param>
        public void PreviewContentItem(Content content, Size contentSize, IDataLookupHelper dataHelper, ScheduledContent scheduledContent)
        {
            if (content != null)
            {
                var previewData = _dataFactory.CreatePlaylistAndContextForContentPreview(content, contentSize, dataHelper, scheduledContent);
                StartPreview(previewData);
            }
        }

        /// <summary>
        /// Returns true if the preview process is currently running.
        /// </summary>
        public bool IsPreviewRunning { get { return _previewController != null; } }

        /// <summary>
        /// Tells the media control to scale the player window to fit the available space.
        /// </summary>
        public void SetFit()
        {
            // Throws if no preview is running.
            _previewController.IsActualSize = false;
        }

        /// <summary>
        /// Tells the media control to set the zoom to the specified percentage as a decimal; ie 1.0 = 100%.
        /// </summary>
        public void SetZoom(decimal zoom)
        {
            // Zoom is applied only at actual size, so that mode is set along with it.
            _previewController.IsActualSize = true;
            _previewController.Zoom = zoom;
        }

        private void OnShowPreviewRequested(ShowPreviewEventArgs args)
        {
            if (ShowPreviewRequested != null)
            {
                ShowPreviewRequested(this, args);
            }
        }

        public override void Cleanup()
        {
            StopPreview();

            base.Cleanup();
        }

    }
}
