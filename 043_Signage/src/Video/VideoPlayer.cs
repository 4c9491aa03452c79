/*
 * Plays video content. A play request, or a message carrying a Url, picks a frame rate, creates
 * the asset object if there is none yet, and starts an asynchronous fetch; the play request
 * returns Wait, so playback begins later. When the assets report a retrieved file, the handler
 * moves to the owning thread if needed, rewrites stream paths for the VLC players, stores the
 * result in Path and calls Start. Script statements go first to VideoPlayerScriptHandler, which
 * raises TransportRequested or sets IsMuted, Balance and Volume. Those setters clamp their input
 * and notify only on a real change.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using Signage.Assets;
using Signage.Contents;
using Signage.Image;
using Signage.Playlists;
using Signage.Scripts;

namespace Signage.Video
{
    /// <summary>
    /// Carries one transport command to TransportRequested listeners. Data is the seek amount or
    /// target for SeekBy and SeekTo, and TimeSpan.Zero for every other operation raised in this
    /// document.
    /// </summary>
    public class MediaTransportEventArgs : EventArgs
    {
        public readonly MediaTransportOperation Operation;
        public readonly TimeSpan Data;

        public MediaTransportEventArgs( MediaTransportOperation operation, TimeSpan data )
        {
            this.Operation = operation;
            this.Data = data;
        }
    }

    /// <summary>
    /// Represents a <see cref="ContentPlayer"/> that plays videos.
    /// </summary>
    public class VideoPlayer : TypedContentPlayer<VideoContent>
    {
        public const string FrameRatePropertyName = "FrameRate";
        public const string IsMutedPropertyName = "IsMuted";
        
        private bool _isMuted;
        public const string BalancePropertyName = "Balance";
        
        private double _balance;
        public const string VolumePropertyName = "Volume";

        private ImageSequenceFrameRate _frameRate = ImageSequenceFrameRate.Fps30;
        private double _volume = 1.0;

        public VideoPlayer( VideoContent content, InitialState state )
            : base( content, state )
        {
            // The mute state starts from the content's setting; because _isMuted starts false, a
            // muted content raises one IsMuted change here.
            this.IsMuted = TypedContent.AudioMuted;
        }

        public VideoPlayerType PlayerType
        {
            get { return TypedContent.PreferredPlayer; }
        }

        protected VideoAssets TypedAssets
        {
            get { return (VideoAssets)this.Assets; }
        }

        /// <summary>
        /// Only starts the fetch; the real Start happens later in HandleVideoRetrieved, once the
        /// file has arrived.
        /// </summary>
        protected override PlayRequestResult HandlePlayRequested()
        {
            PlayMovie( this.Arguments );
            return PlayRequestResult.Wait;
        }

        public override void SendMessage( QueryContainer arguments )
        {
            base.SendMessage( arguments );

            // The base processes the message first; a message with a Url key then restarts
            // retrieval using the message's own arguments.
            if( ( arguments != null ) && arguments.Pairs.ContainsKey( "Url" ) )
            {
                PlayMovie( arguments );
            }
        }

        public event EventHandler<MediaTransportEventArgs> TransportRequested;
        protected virtual void OnTransportRequested( MediaTransportEventArgs e )
        {
            // The delegate is copied to a local so that a listener unsubscribing on another thread
            // cannot leave null between the check and the call.
            var handler = this.TransportRequested;
            if( handler != null )
            {
                handler( this, e );
            }
        }

        /// <summary>
        /// Gives VideoPlayerScriptHandler a way to raise the event, because OnTransportRequested is
        /// protected.
        /// </summary>
        internal void RaiseTransportRequested( MediaTransportEventArgs e )
        {
            this.OnTransportRequested( e );
        }

        internal override bool ExecuteScript( ScriptStatement statement, PlayReason reason )
        {
            // A null result means the statement is not a video command, so the base player handles
            // it; true or false is returned unchanged.
            var handler = new VideoPlayerScriptHandler( this );
            bool? result = handler.Execute( statement );
            return ( result == null ) ? base.ExecuteScript( statement, reason ) : result.Value;
        }

        protected virtual void PlayMovie( QueryContainer arguments )
        {
            // TypedAssets is dereferenced at the end of this method, so the assets must exist
            // before RetrieveAsync is called.
            if( this.TypedAssets == null )
            {
                CreateAssets();
            }

            var helper = new ImageSequenceDecoder( this.Context );
            // The arguments win over the context; if neither gives a rate, the previous one stays
            // (30 fps at first). The field is written directly, so FrameRate listeners get no
            // notification here.
            ImageSequenceFrameRate? fps = ( arguments == null ) ? null : helper.FrameRateFromArguments( arguments );
            if( fps == null )
            {
                fps = helper.FrameRateFromContext;
            }

            if( fps.HasValue )
            {
                _frameRate = fps.Value;
            }

            this.TypedAssets.RetrieveAsync( arguments );
        }

        protected virtual void CreateAssets()
        {
            this.SetAssets( new VideoAssets( this.TypedContent, this.Context ) );
        }

        protected override void HandleAssetsChanging()
        {
            // Unhooks from the outgoing assets, so a replaced asset object can no longer set Path
            // and call Start on this player.
            if( this.TypedAssets != null )
            {
                this.TypedAssets.FileRetrieved -= TypedAssets_FileRetrieved;
            }

            base.HandleAssetsChanging();
        }

        protected override void HandleAssetsChanged()
        {
            if( this.TypedAssets != null )
            {
                // Tells the new assets whether the player can read the content URL itself, and
                // subscribes to their retrieval event.
                this.TypedAssets.CanDirectlyAccessUri = this.CanAccessUrlDirectly;
                this.TypedAssets.FileRetrieved += TypedAssets_FileRetrieved;
            }

            base.HandleAssetsChanged();
        }

        /// <summary>
        /// A missing or relative URL counts as directly accessible. ftp and sftp never do. https
        /// does only for WindowsMediaPlayer and VLC, so an https URL with LibVLC gives false. Any
        /// other scheme, such as http, gives true.
        /// </summary>
        private bool CanAccessUrlDirectly
        {
            get
            {
                Uri url = DynamicUrlUtil.UriOrNull( this.Content.DynamicUrl, this.Context );
                if( url == null )
                {
                    return true;
                }

                if( !url.IsAbsoluteUri )
                {
                    return true;
                }

                if( ( url.Scheme == "ftp" ) || ( url.Scheme == "sftp" ) )
                {
                    return false;
                }

                if( ( url.Scheme == "https" ) && ( this.PlayerType != VideoPlayerType.WindowsMediaPlayer ) && ( this.PlayerType != VideoPlayerType.VLC ) )
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Set to the retrieved file path, possibly rewritten for VLC, just before Start.
        /// </summary>
        public string Path
        {
            get; protected set;
        }

        public ImageSequenceFrameRate FrameRate
        {
            get { return _frameRate; }
            set
            {
                if( _frameRate != value )
                {
                    _frameRate = value;
                    this.InvokePropertyChanged( FrameRatePropertyName );
                }
            }
        }

        public bool IsMuted
        {
            get { return _isMuted; }
            set
            {
                if( _isMuted != value )
                {
                    _isMuted = value;
                    this.InvokePropertyChanged( IsMutedPropertyName );
                }
            }
        }

        public double Balance
        {
            get { return _balance; }
            set
            {
                // Clamped to [-1, 1]: for example, 1.5 is stored as 1.0, and no event fires if the
                // balance was already 1.0.
                if( value < -1.0 )
                {
                    value = -1.0;
                }
                else if( value > 1.0 )
                {
                    value = 1.0;
                }

                if( _balance != value )
                {
                    _balance = value;
                    this.InvokePropertyChanged( BalancePropertyName );
                }
            }
        }

        public double Volume
        {
            get { return _volume; }
            set
            {
                // Clamped to [0, 1]: for example, -0.2 becomes 0.0.
                if( value < 0.0 )
                {
                    value = 0.0;
                }
                else if( value > 1.0 )
                {
                    value = 1.0;
                }

                if( _volume != value )
                {
                    _volume = value;
                    this.InvokePropertyChanged( VolumePropertyName );
                }
            }
        }

        private void TypedAssets_FileRetrieved( object sender, FieldEventArgs<FileBasedAssetsInfo> e )
        {
            // The notification may arrive off the player's thread. It is dropped if the player is
            // disposed, or if marshaling is required but not possible; otherwise it is queued with
            // BeginInvoke or handled inline.
            if( this.IsDisposed )
            {
                return;
            }

            if( this.InvokeRequired )
            {
                if( this.CanInvoke )
                {
                    this.BeginInvoke( new Action<FileBasedAssetsInfo>( HandleVideoRetrieved ), e.Value );
                }
            }
            else
            {
                HandleVideoRetrieved( e.Value );
            }
        }

        private void HandleVideoRetrieved( FileBasedAssetsInfo fileInfo )
        {
            string path = fileInfo.Path;

            switch( this.PlayerType )
            {
                case VideoPlayerType.VLC:
                case VideoPlayerType.LibVLC:
                    path = AdjustPathForVlc( path );
                    break;
            }

            // Path is stored before Start, so it is already valid when playback begins.
            this.Path = path;
            this.Start();
        }

        private string AdjustPathForVlc( string path )
        {
            if( path.StartsWith( "rtp://", StringComparison.OrdinalIgnoreCase ) )
            {
                if( path[ "rtp://".Length ] != '@' )
                {
                    path = path.Insert( "rtp://".Length, "@" );
                }
            }
            if( path.StartsWith( "udp://", StringComparison.OrdinalIgnoreCase ) )
            {
                if( path[ "udp://".Length ] != '@' )
                {
                    path = path.Insert( "udp://".Length, "@" );
                }
            }

            return path;
        }

        public string GetSubtitleLocalPath( string languageCode )
        {
            string subtitlePath = null;

            if( this.TypedAssets != null )
            {
                // Returns null while no assets exist yet.
                subtitlePath = this.TypedAssets.GetSubtitleLocalPath( languageCode );
            }

            return subtitlePath;
        }
    }
}
