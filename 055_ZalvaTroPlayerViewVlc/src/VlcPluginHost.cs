/*
 * Hosts a LibVLC media player inside a WinForms VideoView for one VideoPlayer content item. The
 * first Start creates LibVLC, the MediaPlayer and the view, then loads the item's path as media
 * and plays it; later calls reuse those objects and swap only the media. VLC's Playing and
 * EndReached callbacks are moved onto the view's UI thread, where they raise PlayerStarted or ask
 * the owning VideoPlayer to stop with reason Elapsed. The CanStop flag links EndReached to Stop so
 * that Stop skips VLC's Stop during that chain. Disposal unhooks handlers and releases the player,
 * the view and LibVLC once, under a lock.
 */
using System;
using System.Windows.Forms;
using ContentManager.Util;
using static Logging;
using LibVLCSharp.Shared;
using LibVLCSharp.WinForms;
using ZalvaTro.PlayerViewCommon;
using Signage.Contents;
using Signage.Video;
using MediaPlayer = LibVLCSharp.Shared.MediaPlayer;

namespace ZalvaTro.PlayerViewVlc
{
    public class VlcPluginHost : PluginHost
    {
        // Sets whether the player is able to stop durign the MediaPlayerEndReach event,
        // this is set to false during this event.
        // This works around an issue where the Stop event is fired during the EndReached event, 
        // which could cause issues (freezes) with VLC.
        private bool CanStop { get; set; } = true;

        /// <summary>
        /// The content item being shown: its Path becomes the media, TypedContent.AudioMuted sets
        /// the mute state, and its Stop is called when playback ends.
        /// </summary>
        protected readonly VideoPlayer _player;
        readonly object _disposalLock = new object();
        private VideoView _videoView;
        private VlcPreferences _vlcPrefs;

        public VlcPluginHost(VideoPlayer player)
        {
            _player = player ?? throw new ArgumentNullException(nameof(player));
        }

        private LibVLC LibVlc { get; set; }

        private LibVLCSharp.Shared.MediaPlayer Player { get; set; }

        /// <summary>
        /// Null until the first successful InitializePlugin and again after disposal.
        /// </summary>
        public Control Plugin => _videoView;

        /// <summary>
        /// Set when the Playing event is handled; nothing in this class resets it to false.
        /// </summary>
        public bool DidPlayerStart { get; private set; }

        public event EventHandler PlayerStarted;

        protected virtual void OnPlayerStarted(EventArgs e)
        {
            PlayerStarted?.Invoke(this, e);
        }

        public void Start()
        {
            try
            {
                // A failure here only logs and leaves _vlcPrefs null, so playback still starts,
                // just without an aspect ratio override.
                _vlcPrefs = new Signage.Video.VlcPreferences();
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not load VLC preferences file.", ex);
                _vlcPrefs = null;
            }

            // start the player
            try
            {

                // If this is the first call to Start, InitializePlugin is called to setup VLC
                if (LibVlc == null)
                {
                    InitializePlugin();
                }


                // swap the media
                var media = new Media(LibVlc, _player.Path, FromType.FromPath);
                Player.Media = media;

                // play the file
                CanStop = true;
                // Reset before each play so that Stop works again for new media after an earlier
                // EndReached turned it off.
                Player.Play();
            }

            catch (Exception ex)
            {
                Logger.Warn("Unable to initialize VLC plugin. Please make sure the proper version of VLC is installed.", ex);
                // Any failure while initializing or playing tears everything down and returns
                // before preferences are applied; LibVlc ends up null, so the next Start
                // initializes again.
                DisposePlugin(true);
                return;
            }

            // Apply preferences
            try
            {
                if (_vlcPrefs != null && !string.IsNullOrWhiteSpace(_vlcPrefs.AspectRatio))
                {
                    Player.AspectRatio = _vlcPrefs.AspectRatio;

                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not apply VLC preferences.", ex);
            }


        }

        /// <summary>
        /// Core.Initialize must run with the registry install path before a LibVLC instance is
        /// created; OnAfterBeginInit and OnBeforeEndInit bracket the view setup.
        /// </summary>
        protected virtual void InitializePlugin() // throws Exception
        {

            Core.Initialize(VlcInstallPath);


            LibVlc = new LibVLC();

            // create the VLC plugin

            var plugin = new VideoView();

            OnAfterBeginInit(EventArgs.Empty);

            // set other properties

            plugin.Anchor = AnchorStyles.Top | AnchorStyles.Left;

            plugin.Dock = DockStyle.None;

            plugin.Enabled = true;

            plugin.Name = "_vlcPlugin";

            Player = new LibVLCSharp.Shared.MediaPlayer(LibVlc);

            // enable hardware decoding

            Player.EnableHardwareDecoding = true;

            // add media player event handlers

            Player.Playing += Player_MediaPlayerPlaying;

            Player.EndReached += Player_EndReached;

            // mute?

            if (_player.TypedContent.AudioMuted)
            {
                // ToggleMute flips the current state, so it is called only here on a newly created
                // player; later Starts reuse the player and do not check AudioMuted again.
                Player.ToggleMute();
            }

            plugin.MediaPlayer = Player;
            _videoView = plugin;

            OnBeforeEndInit(EventArgs.Empty);
        }

        private void Player_EndReached(object sender, EventArgs e)
        {
            HandleMediaPlayerEndReached();
        }

        private void HandleMediaPlayerEndReached()
        {

            // VLC raises its events on its own threads; Invoke runs this same method synchronously
            // on the UI thread, which then takes the other branch.
            if (_videoView.InvokeRequired)
            {
                _videoView.Invoke(new Action(HandleMediaPlayerEndReached));
                return;
            }

            // Set before _player.Stop, which may call back into Stop on this host; with the flag
            // false that call skips Player.Stop inside the EndReached chain.
            CanStop = false;

            _player.Stop(ContentPlayerStopReason.Elapsed);
        }

        private void Player_MediaPlayerPlaying(object sender, EventArgs e)
        {
            HandleMediaPlayerPlaying();
        }

        private void HandleMediaPlayerPlaying()
        {

            if (_videoView.InvokeRequired)
            {
                _videoView.Invoke(new Action(HandleMediaPlayerPlaying));
                return;
            }

            DidPlayerStart = true;
            OnPlayerStarted(EventArgs.Empty);
        }

        public void Stop()
        {
            // Player is null before the first Start and after disposal, so these calls do nothing
            // then.
            if (Player != null && CanStop)
            {
                Player.Stop();
            }
        }

        public void Pause()
        {
            if (Player != null)
            {
                Player.SetPause(true);
            }
        }

        public void Resume()
        {
            if (Player != null)
            {
                Player.SetPause(false);
            }
        }

        static bool _checkedForVlc;
        private static bool _isVlcInstalled;

        public static bool IsVlcInstalled
        {
            get
            {
                // The lookup runs once per process; if it throws, the warning is logged and the
                // cached result stays false.
                if (!_checkedForVlc)
                {
                    _isVlcInstalled = false;
                    try
                    {
                        _isVlcInstalled = !string.IsNullOrWhiteSpace(VlcInstallPath);
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Warn("Exception while creating VLC plugin.", ex);
                    }
                    _checkedForVlc = true;
                }

                return _isVlcInstalled;
            }
        }

        private static string _vlcInstallPath;

        private static string VlcInstallPath
        {
            get
            {
                if (_vlcInstallPath == null)
                {
                    // A null from the registry is stored as an empty string so the lookup is not
                    // repeated; IsVlcInstalled treats that as not installed.
                    _vlcInstallPath = RegistryTweaks.VlcInstallationPath() ?? string.Empty;
                }
                return _vlcInstallPath;
            }
        }

        private void DisposePlugin(bool disposing)
        {
            // Unhook the event handlers
            if (LibVlc != null)
            {
                try
                {
                    if (disposing)
                    {
                        // Unlike Stop, this ignores CanStop.
                        Player.Stop();

                        // Drops every PlayerStarted subscriber so none is called after teardown.
                        PlayerStarted = null;

                        Player.Playing -= Player_MediaPlayerPlaying;

                        Player.EndReached -= Player_EndReached;

                        // The view lets go of the player before the player is disposed, and the
                        // view itself is disposed last.
                        _videoView.MediaPlayer = null;

                        Player.Dispose();
                        Player = null;

                        _videoView.Dispose();
                        _videoView = null;
                    }

                    LibVlc.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Error("Unknown exception in VLC player.", ex);
                }

                // Cleared even when disposal threw, so a later Start takes the initialization path
                // again.
                LibVlc = null;
            }
        }

        bool _isDisposed;

        protected override void Dispose(bool disposing)
        {
            // The lock together with _isDisposed makes DisposePlugin run at most once, even with
            // repeated or concurrent Dispose calls.
            lock (_disposalLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                DisposePlugin(disposing);
                _isDisposed = true;
            }
        }
    }
}
