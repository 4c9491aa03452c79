/*
 * Plays video or audio content through a MediaComponent renderer built when the player starts,
 * with an optional subtitle renderer kept in step with it. HandlePlayerStarting configures the
 * renderer, hooks its events, loads a subtitle file for the current language, and either starts
 * playback or makes the start operation wait up to 30 seconds. Renderer_Started then releases that
 * wait token and starts video and subtitles together. While a token is pending, OnRender draws
 * nothing. Transport requests are forwarded to both renderers. CleanUp unhooks and disposes the
 * renderer on unable-to-play and on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.RegularExpressions;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.Video.Subtitles;
using Signage.Video;
using System.Threading.Tasks;
using Signage.Contents;

namespace ZalvaTro.PlayerViewWpf.Video
{
    /// <summary>
    /// Defines a wpf view that can play video (types such as .avi, .mpeg, and .wmv).
    /// </summary>
    public class VideoPlayerView : TypedContentPlayerView<VideoPlayer>
    {
        public VideoPlayerView(VideoPlayer vp, RegionPlayerView regionView)
            :base(vp, regionView)
        {
        }

        /// <summary>
        /// The renderer must be fully configured and its events hooked before Initialize, because
        /// Started can be raised synchronously inside Initialize.
        /// </summary>
        protected override async Task HandlePlayerStarting(StartingEventArgs e)
        {
            PlaylistPlayerView.GetPlaylistPlayerView(this);
            
            ComputeIsAudio();

            _renderer = MediaComponent.CreateVideoOrImageSequence(this, TypedPlayer.Path, default(VideoPlayerType));
            _renderer.Owner = this;
            _renderer.ScaleMode = TypedPlayer.TypedContent.ScaleMode;
            UpdateRendererOpacity();
            _renderer.MaxPlayCount = TypedPlayer.TypedContent.LoopTimes;
            _renderer.FrameRate = TypedPlayer.FrameRate;

            _renderer.Started += Renderer_Started;
            _renderer.Failed += Renderer_Failed;
            _renderer.Ended += Renderer_Ended;

            // After this call, IsLoading tells whether the renderer still has to report Started;
            // the check further down depends on that.
            _renderer.Initialize();

            // Load the subtitles to use.
            string currentLanguage = string.Empty;
            // The _CC_LANG variable wins. The system language is used only when _CC_LANG is empty,
            // and "en" only when that lookup fails. If the system variable exists but is empty,
            // currentLanguage stays empty and no subtitles are loaded.
            TypedPlayer.Context.TryGetVariableValue("_CC_LANG", out currentLanguage);
            if (string.IsNullOrEmpty(currentLanguage) && !TypedPlayer.Context.TryGetVariableValue(Channel.SystemVariableNameLanguage, out currentLanguage))
            {
                currentLanguage = "en"; // English is default.
            }

            if (!string.IsNullOrEmpty(currentLanguage))
            {
                string subtitleFileName = TypedPlayer.GetSubtitleLocalPath(currentLanguage);
                if (!string.IsNullOrEmpty(subtitleFileName))
                {
                    this.EnableSubtitles(subtitleFileName);
                }
            }
            
            // Audio has no frame to wait for, so it plays immediately. Video stays stopped until
            // the renderer has loaded.
            if (_isAudio)
                _renderer.Play();
            else
                _renderer.Stop();

            TypedPlayer.TransportRequested += VideoPlayer_TransportRequested;

            // Pushes the player's current mute, balance and volume into the new renderer. These
            // calls take effect only when it is a VideoComponent.
            await this.HandlePlayerPropertyChanged("IsMuted");
            await this.HandlePlayerPropertyChanged("Balance");
            await this.HandlePlayerPropertyChanged("Volume");

            // A renderer still loading makes the start operation wait for Renderer_Started, which
            // passes the token to ListenerReady. An already-loaded video renderer plays now. Audio
            // was started above.
            if (_renderer.IsLoading)
            {
                _waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(30));
            }
            else if (!_isAudio)
            {
                _renderer.Play();
                _subtitleRenderer?.Play();
            }
        }

        /// <summary>
        /// Resolves the file, reads it, strips markup, and hands a UTF-8 in-memory copy to a new
        /// subtitle renderer. Any failure is logged and playback continues without subtitles.
        /// </summary>
        private void EnableSubtitles(string fileName)
        {
            string fullPath = null;
            bool isUsingLocalPath = false;

            if (File.Exists(fileName))
            {
                fullPath = fileName;
                isUsingLocalPath = true;
            }

            if (!isUsingLocalPath)
            {
                // Only when the name is not an existing local file is it resolved against the
                // player context.
                fullPath = DynamicUrlUtil.FindFileOrDirectory(fileName, TypedPlayer.Context, true, true);
            }

            if (string.IsNullOrEmpty(fullPath))
            {
                Logging.Logger.Warn("Unable to open specified video subtitle file named: " + fileName);
            }
            else
            {
                try
                {
                    using (FileStream fs = File.OpenRead(fullPath))
                    {
                        if (fs != null)
                        {
                            // The first six characters are enough to compare against the "WEBVTT"
                            // header. A shorter file leaves the remaining chars as '\0', so the
                            // comparison fails.
                            char[] chars = new char[6];
                            using (StreamReader rd = new StreamReader(fs))
                            {
                                rd.Read(chars, 0, chars.Length);

                                // Find out which type of file.
                                string fileHeader = new string(chars);

                                // Let's make a copy of the file with all the opening and closing tags removed so that
                                //  the subtitle renderer will have no more need to handle that.

                                fs.Position = 0;
                                // The position was reset to 0 above, so this second reader reads
                                // the whole file, header included.
                                string subtitleContents = null;
                                using (StreamReader subRd = new StreamReader(fs))
                                {
                                    subtitleContents = subRd.ReadToEnd();
                                }

                                // This removes any angle-bracket tag of 1 to 20 characters inside
                                // the brackets. For example, "<i>Hi</i>" becomes "Hi" and "<font
                                // color=red>" is removed.
                                Regex removeTagsAndPropertiesRegex = new Regex("</?.{1,20}?>", RegexOptions.IgnoreCase);
                                subtitleContents = removeTagsAndPropertiesRegex.Replace(subtitleContents, "");

                                // The MemoryStream is passed to the subtitle renderer. It is
                                // closed here only when the format is not recognised.
                                MemoryStream ms = new MemoryStream();
                                StreamWriter msWriter = new StreamWriter(ms, Encoding.UTF8);

                                msWriter.Write(subtitleContents);
                                msWriter.Flush();

                                ms.Position = 0;

                                // VTT is detected by its exact, case-sensitive header. SRT is
                                // detected only by file extension, ignoring case, when the header
                                // is not WEBVTT.
                                if (string.Equals(fileHeader, "WEBVTT", StringComparison.InvariantCulture))
                                {
                                    Logging.Logger.Info("Detected type VTT of video subtitle file at \"" + fullPath + "\".");
                                    this.InstantiateSubtitleRenderer(ms, SubtitleRenderer.SubtitleStreamType.Vtt);
                                }
                                else if (string.Equals(Path.GetExtension(fileName), ".SRT", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Logging.Logger.Info("Detected type SRT of video subtitle file at \"" + fullPath + "\".");
                                    this.InstantiateSubtitleRenderer(ms, SubtitleRenderer.SubtitleStreamType.Srt);
                                }
                                else
                                {
                                    Logging.Logger.Warn("Unable to detect type of video subtitle file at \"" + fullPath + "\". Ignoring.");
                                    ms.Close();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { Logging.Logger.Warn("Unable to open specified video subtitle file at \"" + fullPath + "\". Ignoring.", ex); }
            }
        }

        /// <summary>
        /// This replaces any earlier subtitle renderer reference. Owner is set before Initialize so
        /// initialization can use the view.
        /// </summary>
        private void InstantiateSubtitleRenderer(MemoryStream subtitleStream, SubtitleRenderer.SubtitleStreamType st)
        {
            _subtitleRenderer = new SubtitleRenderer(subtitleStream, st);
            _subtitleRenderer.Owner = this;
            _subtitleRenderer.Initialize();
        }

        private void ComputeIsAudio()
        {
            // Only .mp3 and .wav, in any letter case, count as audio. Everything else is treated
            // as video that waits for a loaded frame.
            string ext = System.IO.Path.GetExtension(TypedPlayer.Path).ToLowerInvariant();
            _isAudio = ext == ".mp3" || ext == ".wav";
        }

        /// <summary>
        /// Completes a pending start. When _waitToken is set, this plays video and subtitles, then
        /// signals the player with that token.
        /// </summary>
        private void Renderer_Started(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;

            // This takes a local copy so the null check and the calls below use the same
            // reference, even if CleanUp clears the field.
            MediaComponent renderer = _renderer;
            if (renderer == null)
                return;

            if (_waitToken == null)
            {
                // Synchronous call during renderer.Initialize, before WaitForListener
                //   can execute.
                if (Logging.IsDebugEnabled)
                    Logging.Logger.Debug("VideoPlayerView: MediaRenderer.Started event was raised synchronously. Starting player immediately.");
            }
            else
            {
                // The field is cleared before ListenerReady so the token is passed on once.
                // Clearing it also lets OnRender start drawing.
                object token = _waitToken;
                _waitToken = null;

                if (!_isAudio)
                {
                    renderer.Play();
                    _subtitleRenderer?.Play();
                }

                Player.ListenerReady(token);
            }
        }

        /// <summary>
        /// A renderer failure is reported to the player as unable-to-play; cleanup then happens in
        /// HandlePlayerUnableToPlay.
        /// </summary>
        private void Renderer_Failed(object sender, FieldEventArgs<Exception> e)
        {
            Player.InvokeUnableToPlay(e.Value);
        }

        private void Renderer_Ended(object sender, EventArgs e)
        {
            // Subtitles are stopped even after disposal. Only a live view asks the player to
            // transition out or stop.
            _subtitleRenderer?.Stop();
            
            if (!IsDisposed)
            {
                Player.BeginTransitionOutOrStop();
            }
        }

        protected override void HandlePlayerPausing(IDictionary<object, object> state)
        {
            _subtitleRenderer?.Pause();
        }

        /// <summary>
        /// Only Balance, IsMuted and Volume on a VideoComponent are handled here. Other names or
        /// renderer types go to the base class. When disposed or without a renderer, nothing is
        /// done, and the base class is not called either.
        /// </summary>
        protected override async Task HandlePlayerPropertyChanged(string propertyName)
        {
            if (IsDisposed)
                return;

            MediaComponent renderer = _renderer;
            if (renderer == null)
                return;

            bool isHandled = false;
            VideoComponent videoComponent = renderer as VideoComponent;
            if (videoComponent != null)
            {
                switch (propertyName)
                {
                    case "Balance":
                        isHandled = true;
                        videoComponent.SetBalance(TypedPlayer.Balance);
                        break;
                    case "IsMuted":
                        isHandled = true;
                        videoComponent.SetIsMuted(TypedPlayer.IsMuted);
                        break;
                    case "Volume":
                        isHandled = true;
                        videoComponent.SetVolume(TypedPlayer.Volume);
                        break;
                }
            }

            if (!isHandled)
                await base.HandlePlayerPropertyChanged(propertyName);
        }

        protected override void HandlePlayerUnableToPlay(UnableToPlayEventArgs e)
        {
            base.HandlePlayerUnableToPlay(e);

            // When the 30-second listener wait expired, this logs what the renderer was.
            // VideoComponent is tested before ImageSequenceComponent, and a null renderer gets its
            // own message.
            if (e.DidListenerTimeout)
            {
                string diagnostics;

                MediaComponent renderer = _renderer;
                if (renderer == null)
                    diagnostics = "Renderer is null.";
                else if (renderer is VideoComponent videoRenderer)
                    diagnostics = videoRenderer.Diagnostics;
                else if (renderer is ImageSequenceComponent)
                    diagnostics = "Image sequencer is in use.";
                else
                    diagnostics = "Renderer is of unknown type: " + renderer.GetType();

                Logging.Logger.Error("VideoPlayerView: ListenerReadyTimeout: " + diagnostics);
            }

            // This runs after the base handling, so the renderer is released whether or not the
            // wait timed out.
            CleanUp();
        }

        /// <summary>
        /// Each operation is applied to the video renderer first and then mirrored to the subtitle
        /// renderer with the same data. An exception is logged and not rethrown.
        /// </summary>
        private void VideoPlayer_TransportRequested(object sender, MediaTransportEventArgs e)
        {
            if (IsDisposed)
                return;

            MediaComponent renderer = _renderer;
            if (renderer == null)
                return;

            try
            {
                switch (e.Operation)
                {
                    case MediaTransportOperation.Play:
                        renderer.Play();
                        _subtitleRenderer?.Play();
                        break;
                    case MediaTransportOperation.Stop:
                        renderer.Stop();
                        _subtitleRenderer?.Stop();
                        break;
                    case MediaTransportOperation.Pause:
                        renderer.Pause();
                        _subtitleRenderer?.Pause();
                        break;
                    case MediaTransportOperation.TogglePlay:
                        renderer.TogglePlay();
                        _subtitleRenderer?.TogglePlay();
                        break;
                    case MediaTransportOperation.SeekTo:
                        renderer.SeekTo(e.Data);
                        _subtitleRenderer?.SeekTo(e.Data);
                        break;
                    case MediaTransportOperation.SeekBy:
                        renderer.SeekBy(e.Data);
                        _subtitleRenderer?.SeekBy(e.Data);
                        break;
                }
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("VideoPlayer: Error handling transport request " + e.Operation + ".", ex);
            }
        }

        protected override void HandleFadeOpacityChanged()
        {
            UpdateRendererOpacity();
        }

        /// <summary>
        /// This is called at start and on every fade change, so the renderer follows FadeOpacity.
        /// Before the renderer exists, it does nothing.
        /// </summary>
        private void UpdateRendererOpacity()
        {
            MediaComponent renderer = _renderer;
            if (renderer != null)
                renderer.Opacity = FadeOpacity;
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                // A call from another thread is re-queued onto the dispatcher and returns at once.
                // In that case base.Dispose runs later in the queued call, not now.
                if (!Dispatcher.CheckAccess())
                {
                    Logging.Logger.Error("VideoPlayerView.Dispose not called from UI thread.");

                    Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        this.Dispose(true);
                    }));

                    return;
                }

                CleanUp();
            }
            else
                Logging.Logger.Error("VideoPlayerView.Dispose called by finalizer.");

            // The finalizer path only logs and goes straight here, without touching the renderer.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The renderer is not a visual child, so it is measured and arranged by hand with the same
        /// size the view receives.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            MediaComponent renderer = _renderer;
            if (renderer != null)
                renderer.Measure(constraint);
            
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            MediaComponent renderer = _renderer;
            if (renderer != null)
                renderer.Arrange(finalSize);
            
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// This is the renderer's DesiredSize as captured at the last drawn frame. It is 1920x1080
        /// until the first frame is drawn.
        /// </summary>
        public Size DesiredRendererSize
        {
            get { return _desiredRenderSize; }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            MediaComponent renderer = _renderer;
            // Nothing is drawn while a start is waiting for the renderer, because _waitToken is
            // still set.
            if (renderer != null && _waitToken == null)
            {
                // ApplyAlignment may push a transform onto dc. The Pop below is made only in that
                // case, so pushes and pops stay balanced.
                bool wasPushed = renderer.ApplyAlignment(dc);

                // The renderer's desired size and render location are used when rendering subtitles.
                _desiredRenderSize = renderer.DesiredSize;

                renderer.Render(dc);
                _subtitleRenderer?.Render(dc);

                if (wasPushed)
                    dc.Pop();
            }
        }

        /// <summary>
        /// Called from unable-to-play and from Dispose. A second call finds _renderer null and only
        /// repeats the unsubscribe and the subtitle stop.
        /// </summary>
        private void CleanUp()
        {
            TypedPlayer.TransportRequested -= VideoPlayer_TransportRequested;

            _subtitleRenderer?.Stop();

            MediaComponent renderer = _renderer;
            // The field is cleared before disposing, so handlers and overrides that read _renderer
            // see null from here on.
            _renderer = null;
            if (renderer != null)
            {
                try
                {
                    renderer.Started -= Renderer_Started;
                    renderer.Failed -= Renderer_Failed;
                    renderer.Ended -= Renderer_Ended;

                    renderer.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Error cleaning up CustomMediaRenderer.", ex);
                }
            }
        }

        #region Fields

        private MediaComponent _renderer;
        private MediaComponent _subtitleRenderer;
        private Size _desiredRenderSize = new Size(1920, 1080);
        private bool _isAudio;
        /// <summary>
        /// Holds the token from WaitForListener. It is non-null only between a waiting start and
        /// Renderer_Started.
        /// </summary>
        private object _waitToken;

        #endregion
    }
}
