using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.Util;
using ZalvaTro.Download.Context;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Base common code for preview controllers.
    /// </summary>
    internal abstract class BasePreviewController : IPreviewController
    {
        /// <summary>
        /// Starts at 1 so an unset zoom means no scaling; the setter only raises OnZoomChanged when
        /// the value actually differs.
        /// </summary>
        private decimal _zoom = 1m;
        private bool _isActualSize;

        /// <summary>
        /// <see langword="true" /> if this object has already been initialized, or <see langword="false" /> if not.
        /// </summary>
        public abstract bool IsInitialized { get; set; }

        /// <inheritdoc />
        public abstract bool NeedsLabelsInitially { get; }

        /// <inheritdoc />
        public decimal Zoom
        {
            get => _zoom;
            set
            {
                // Equal values are ignored, so derived classes never see a change notification
                // that changes nothing.
                if (_zoom != value)
                {
                    _zoom = value;
                    OnZoomChanged();
                }
            }
        }

        protected virtual void OnZoomChanged()
        {
        }

        /// <inheritdoc />
        public bool IsActualSize
        {
            get => _isActualSize;
            set
            {
                if (_isActualSize != value)
                {
                    _isActualSize = value;
                    OnIsActualSizeChanged();
                }
            }
        }

        /// <summary>
        /// Hook for derived classes; called only after the field already holds the new value.
        /// </summary>
        protected virtual void OnIsActualSizeChanged()
        {
        }

        /// <inheritdoc />
        public abstract Task<IEnumerable<IPreviewControllerRegionPlayer>> RegionPlayers();

        /// <inheritdoc />
        public abstract Task Advance(IPreviewControllerRegionPlayer controllerRegion, bool canWrap);

        /// <inheritdoc />
        public abstract void UpdatePreviewPanel();

        /// <inheritdoc />
        public abstract void Start();

        /// <inheritdoc />
        public abstract void SendBarcode(string barcode);

        /// <inheritdoc />
        public void Initialize(object previewContainer, int previewControlPanelHeight, IPreviewStateController stateController, Playlist playlist,
            PlayerContext context, string? cloudDeviceId, Guid persistentVarsId)
        {
            // Public entry point that forwards everything to the virtual hook, so derived classes
            // customise setup without changing the interface signature.
            OnInitialize(previewContainer, previewControlPanelHeight, stateController, playlist, context, cloudDeviceId, persistentVarsId);
        }

        protected virtual void OnInitialize(object previewContainer, int previewControlPanelHeight, IPreviewStateController controllerState,
            Playlist playlist, PlayerContext context, string cloudDeviceId, Guid persistentVarsId)
        {
        }

        public event EventHandler<FieldEventArgs<string>>? ErrorReported;

        /// <summary>
        /// Raises ErrorReported on the calling thread; with no subscribers the message is dropped.
        /// </summary>
        protected virtual void OnErrorReported(FieldEventArgs<string> e)
        {
            ErrorReported?.Invoke(this, e);
        }

        #region Dispose

        /// <inheritdoc />
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Cleanup happens here, so the runtime has no finalizer left to run for this instance.
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            // Perform async cleanup.
            await DisposeAsyncCore().ConfigureAwait(false);

            // Dispose of managed resources.
            Dispose(disposing: false);
            // Passes false because DisposeAsyncCore already released the managed resources; this
            // way they are not released twice.
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources asynchronously.</summary>
        /// <returns>A task that represents the asynchronous dispose operation.</returns>
        protected virtual ValueTask DisposeAsyncCore() => ValueTask.CompletedTask;

        #endregion
    }
}
