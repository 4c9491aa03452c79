/*
 * Runs one preview session. A subclass's Initialize checks its container, then calls
 * InitializeCore, which starts the progressive data manager and builds a PlaylistPlayer in preview
 * mode. It then asks the subclass for a matching PlayerViewContainer, loads plugins and, when
 * enabled, seeds persistent variables. Zoom, Start, SendBarcode and RegionPlayers then act on that
 * player and container, doing nothing or returning a default while no player exists.
 * DisposePreview tears down the container, the subclass panel and the player, then resets the
 * progressive data and download adapter state.
 */
using Signage;
using Signage.Regions;
using Signage.Playlists;
using Signage.PersistentVariables;
using Signage.Progressive;

using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Cache;

using ZalvaTro.PlayerViewWpf;

using ContentManager.Util;
using ContentManager.DataModel;

using ContentManager.UI.ViewModels.Preview;

using System;
using System.Linq;
using System.Collections.Generic;

namespace ZALVATRO.WpfPlayerPreview
{
    public abstract class PreviewController : IPreviewController
    {

        #region Members

        private PlayerViewContainer _playerViewContainer;
        private PersistentVariablesSerializer _persistentVariableSerializer;
        private PlaylistPlayer _playlistPlayer;
        private readonly PlaylistPlayerService _playlistPlayerService;

        /// <summary>
        /// Fixed by the subclass (Forms passes true, WPF false); when false, no serializer is
        /// created and InitializeCore seeds no variables.
        /// </summary>
        private readonly bool _persistentVarsEnabled;

        #endregion

        #region Properties

        private string CacheFolder { get; }

        #endregion

        #region Constructor

        protected PreviewController(PlaylistPlayerService playlistPlayerService, bool enablePersistentVars, string cacheFolder)
        {
            _playlistPlayerService = playlistPlayerService;
            _persistentVarsEnabled = enablePersistentVars;
            CacheFolder = cacheFolder;
        }

        #endregion

        #region IPreviewController Implementation

        public abstract void Initialize(object previewContainer, int previewControlPanelHeight, Playlist playlist, PlayerContext context, Guid persistentVarsId);

        public abstract void UpdatePreviewPanel();

        public decimal Zoom
        {
            // A zoom of 1 is reported before Initialize builds a container and after
            // DisposePreview clears it; a value set in that state is dropped, not remembered for
            // later.
            get { return _playerViewContainer?.Zoom ?? Decimal.One; }
            set
            {
                if (_playerViewContainer != null)
                    _playerViewContainer.Zoom = value;
            }
        }

        /// <summary>
        /// Each call wraps the template player's current region players in new wrappers and copies
        /// them into a list, so callers get a snapshot; with no player or no template the list is
        /// empty.
        /// </summary>
        public Task<IEnumerable<IPreviewControllerRegionPlayer>> RegionPlayers() => Task.FromResult<IEnumerable<IPreviewControllerRegionPlayer>>(
            (_playlistPlayer?.TemplatePlayer == null ? Enumerable.Empty<RegionPlayer>() : _playlistPlayer.TemplatePlayer.RegionPlayers)
            .Select(regionPlayer => new PreviewControllerRegionPlayer(regionPlayer)).ToList());

        /// <summary>Advances one of the regions <see cref="RegionPlayers"/> gave.</summary>
        public Task Advance(IPreviewControllerRegionPlayer controllerRegion, bool canWrap)
        {
            ((PreviewControllerRegionPlayer)controllerRegion).RegionPlayer.Advance(canWrap);
            // The advance runs synchronously; the already-completed task only satisfies the
            // asynchronous interface.
            return Task.CompletedTask;
        }

        /// <summary>True once a player was made (the container handed to Initialize was one this controller hosts in).</summary>
        public bool IsInitialized => _playlistPlayer != null;

        /// <summary>The player in this process evaluates its labels itself.</summary>
        public bool NeedsLabelsInitially => false;

        /// <summary>
        /// Kept here as well as on the player, so the getter answers even before a player exists;
        /// InitializeCore does not push a value set before Initialize on to the new player or
        /// container.
        /// </summary>
        private bool _isActualSize;

        public bool IsActualSize
        {
            get => _isActualSize;
            set
            {
                _isActualSize = value;
                CheckPreviewActualSize(value);
            }
        }

        /// <summary>
        /// The preview window's form of Initialize: this controller changes no preview state and previews no cloud
        /// device, so those are not handed on.
        /// </summary>
        public void Initialize(object previewContainer, int previewControlPanelHeight, IPreviewStateController controllerState, Playlist playlist,
            PlayerContext context, string cloudDeviceId, Guid persistentVarsId)
        {
            Initialize(previewContainer, previewControlPanelHeight, playlist, context, persistentVarsId);
        }

        public event EventHandler<FieldEventArgs<string>> ErrorReported;

        public void Dispose()
        {
            DisposePreview();
        }

        /// <summary>
        /// Does the same synchronous teardown as Dispose and returns an already-completed
        /// ValueTask.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            DisposePreview();
            return default;
        }

        public void CheckPreviewActualSize(bool isActualSize)
        {
            // Set Player Quality for Preview.
            // In Case Of Windows Forms implementation this cannot be done in
            // Initialize, because it's called by WinForms while constructing
            // the WPF UI. In consequence it's too early to write into
            // player.Size and player.PlayerQuality which would cause
            // update of UI which is not complete yet.
            // Another approach would be an invocation of the form code after
            // its construction finished.
            if (_playlistPlayer != null)
                _playlistPlayer.IsActualSize = isActualSize;

            // SetIsActualSize ignores an unchanged value, while the player's property is assigned
            // on every call.
            if (_playerViewContainer != null)
                _playerViewContainer.SetIsActualSize(isActualSize);
        }

        public void DisposePreview()
        {
            if (_playerViewContainer != null)
            {
                // Clearing the field before Dispose means a second DisposePreview finds no
                // container to dispose again.
                PlayerViewContainer container = _playerViewContainer;
                _playerViewContainer = null;
                container.Dispose();
            }
            // The subclass panel is released after the container, so the player view is disposed
            // before its host is disposed or emptied.
            DisposePreviewPanel();

            PlaylistPlayer player = _playlistPlayer;
            _playlistPlayer = null;
            // A player already disposed elsewhere is skipped; the error handler is detached before
            // Stop so this controller no longer listens while the player shuts down.
            if ((player != null) && !player.IsDisposed)
            {
                player.RuntimeError -= PlaylistPlayer_RuntimeError;
                player.Stop();
                player.Dispose();
            }
            // These resets run whether or not a player was ever made; they undo the Startup in
            // InitializeCore.
            ProgressiveDataManager.ShutDown();
            Settings.DownloadService.DataAdapterManager.Clear();
        }

        protected void InitializeCore(Playlist playlist, PlayerContext context)
        {
            // Paired with ProgressiveDataManager.ShutDown in DisposePreview.
            ProgressiveDataManager.Startup();

            PlaylistPlayer player = new PlaylistPlayer(playlist, context, null,_playlistPlayerService)
                                    {
                                        IsPreviewing = true,
                                        ShowErrorMessages = false,
                                    };
            player.UpdateMulticastConfigurationFromDeviceSettings(null, null, null, 0);

            // Bind PlaylistPlayer with player view.
            _playerViewContainer = CreatePlayerViewContainer(player);
            _playlistPlayer = player;

            // The container's InitializePlugins passes the plugins path itself in place of these
            // arguments, and does nothing once its view has been disposed.
            _playerViewContainer.InitializePlugins(player, new string[] { Paths.ContentManagerPluginsPath }, Paths.ContentManagerPluginsPath);

            // Register for errors.
            player.RuntimeError += PlaylistPlayer_RuntimeError;
            _playlistPlayer = player;

            // Initialize variables
            if (_persistentVarsEnabled && _persistentVariableSerializer != null)
            {
                // The serializer exists only if InitializePersistentVariableSerializer ran with a
                // non-empty id before this call, as the Forms Initialize does; saved entries go
                // into the player before anyone calls Start.
                var entries = _persistentVariableSerializer.GetEntriesForPlayer();
                if (entries != null)
                {
                    foreach (KeyValuePair<string, string> kvp in entries)
                        _playlistPlayer.SetVariable(kvp.Key, kvp.Value);
                }

                // Register for set / unset persistent variable events to update preview accordingly
                _playlistPlayer.SetPersistentVariableReceived += _persistentVariableSerializer.OnSetPersistentVariableReceived;
                // From here on, set and unset events raised by the running preview reach the
                // serializer.
                _playlistPlayer.UnsetPersistentVariableReceived += _persistentVariableSerializer.OnUnsetPersistentVariableReceived;
            }
        }

        #endregion

        #region Public font-end for protected methods and properties of base class

        abstract protected void DisposePreviewPanel();

        abstract protected PlayerViewContainer CreatePlayerViewContainer(PlaylistPlayer playlistPlayer);

        /// <summary>
        /// Front-end for base core PlaylistPlayer members
        /// </summary>
        public void Start()
        {
            // Does nothing before Initialize or after DisposePreview.
            if (_playlistPlayer != null)
                _playlistPlayer.Start();
        }
        public void SendBarcode(string barcode)
        {
            // Null or empty barcodes are dropped, as is any barcode when no player exists.
            if (_playlistPlayer != null && !string.IsNullOrEmpty(barcode))
                _playlistPlayer.SendBarcode(barcode, true);
        }
        #endregion

        #region Peristent Variables Serialization

        protected void InitializePersistentVariableSerializer(Guid guid)
        {
            // A disabled flag or an empty guid leaves the field unchanged, so with no earlier
            // serializer InitializeCore skips variable seeding.
            if (_persistentVarsEnabled && guid != Guid.Empty)
                _persistentVariableSerializer = new PersistentVariablesSerializer(guid, CacheFolder);
        }

        #endregion

        #region PlaylistPlayer Event Handlers

        private void PlaylistPlayer_RuntimeError(object sender, RuntimeErrorEventArgs e)
        {
        }

        #endregion

    }
}
