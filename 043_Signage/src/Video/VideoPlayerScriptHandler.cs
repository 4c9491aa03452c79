/*
 * Turns script statements aimed at a video player into actions on it. Execute compares the method
 * name against a fixed set of names. Transport commands become MediaTransportEventArgs raised
 * through the player, while mute, balance and volume statements set the player's properties
 * directly. Commands that take one argument check the argument count and value; on bad input they
 * log a warning and return false. A null result marks an unknown method, so the player can fall
 * back to its base script handling.
 */
using System;
using System.Globalization;
using ZalvaTro.Download.Context;
using Signage.Scripts;

namespace Signage.Video
{
    internal class VideoPlayerScriptHandler
    {
        private readonly VideoPlayer _player;

        public VideoPlayerScriptHandler( VideoPlayer player )
        {
            _player = player;
        }

        /// <summary>
        /// Returns true when a statement is handled, false when a known command has bad arguments,
        /// and null for an unknown method. Play and Resume send the same Play operation.
        /// </summary>
        public bool? Execute( ScriptStatement statement )
        {
            if( statement.MethodEquals( "Play" ) )
            {
                _player.RaiseTransportRequested( new MediaTransportEventArgs( MediaTransportOperation.Play, TimeSpan.Zero ) );
                return true;
            }

            if( statement.MethodEquals( "Resume" ) )
            {
                _player.RaiseTransportRequested( new MediaTransportEventArgs( MediaTransportOperation.Play, TimeSpan.Zero ) );
                return true;
            }

            if( statement.MethodEquals( "Pause" ) )
            {
                _player.RaiseTransportRequested( new MediaTransportEventArgs( MediaTransportOperation.Pause, TimeSpan.Zero ) );
                return true;
            }

            if( statement.MethodEquals( "SetPlaying" ) )
            {
                return HandleSetPlaying( statement );
            }

            if( statement.MethodEquals( "SetPaused" ) )
            {
                return HandleSetPaused( statement );
            }

            if( statement.MethodEquals( "TogglePlay" ) )
            {
                _player.RaiseTransportRequested( new MediaTransportEventArgs( MediaTransportOperation.TogglePlay, TimeSpan.Zero ) );
                return true;
            }

            if( statement.MethodEquals( "Stop" ) )
            {
                _player.RaiseTransportRequested( new MediaTransportEventArgs( MediaTransportOperation.Stop, TimeSpan.Zero ) );
                return true;
            }

            if( statement.MethodEquals( "SeekBy" ) )
            {
                return HandleSeekBy( statement );
            }

            if( statement.MethodEquals( "SeekTo" ) )
            {
                return HandleSeekTo( statement );
            }

            if( statement.MethodEquals( "SetMute" ) )
            {
                return HandleSetMute( statement );
            }

            if( statement.MethodEquals( "ToggleMute" ) )
            {
                // Flips the current mute state; the IsMuted setter raises its change notification.
                _player.IsMuted = !_player.IsMuted;
                return true;
            }

            if( statement.MethodEquals( "SetBalance" ) )
            {
                return HandleSetBalance( statement );
            }

            if( statement.MethodEquals( "SetVolume" ) )
            {
                return HandleSetVolume( statement );
            }

            return null;
        }

        /// <summary>
        /// Parses the single argument with BasicContext.TryGetBoolean: true sends Play, false sends
        /// Pause.
        /// </summary>
        private bool HandleSetPlaying( ScriptStatement statement )
        {
            if( statement.ArgCountEquals( 1 ) )
            {
                bool isTrue;
                if( BasicContext.TryGetBoolean( statement.Args[ 0 ], out isTrue ) )
                {
                    _player.RaiseTransportRequested( new MediaTransportEventArgs( isTrue ? MediaTransportOperation.Play : MediaTransportOperation.Pause, TimeSpan.Zero ) );
                    return true;
                }

                Logging.Logger.WarnFormat( "VideoPlayer: Did not understand SetPlaying value \"{0}\". Ignoring.", statement.Args[ 0 ] );
                return false;
            }

            Logging.Logger.Warn( "VideoPlayer: Incorrect number of arguments passed to SetPlaying. Ignoring." );
            return false;
        }

        /// <summary>
        /// The mirror of SetPlaying: true sends Pause, false sends Play.
        /// </summary>
        private bool HandleSetPaused( ScriptStatement statement )
        {
            if( statement.ArgCountEquals( 1 ) )
            {
                bool isTrue;
                if( BasicContext.TryGetBoolean( statement.Args[ 0 ], out isTrue ) )
                {
                    _player.RaiseTransportRequested( new MediaTransportEventArgs( isTrue ? MediaTransportOperation.Pause : MediaTransportOperation.Play, TimeSpan.Zero ) );
                    return true;
                }

                Logging.Logger.WarnFormat( "VideoPlayer: Did not understand SetPaused value \"{0}\". Ignoring.", statement.Args[ 0 ] );
                return false;
            }

            Logging.Logger.Warn( "VideoPlayer: Incorrect number of arguments passed to SetPaused. Ignoring." );
            return false;
        }

        /// <summary>
        /// Relative seek. The argument is TimeSpan text parsed with the current culture: "00:00:10"
        /// gives ten seconds, and "-00:00:10" gives minus ten seconds, which is passed on as it is.
        /// </summary>
        private bool HandleSeekBy( ScriptStatement statement )
        {
            if( statement.ArgCountEquals( 1 ) )
            {
                string durationStr = statement.Args[ 0 ];
                TimeSpan result;

                if( !TimeSpan.TryParse( durationStr, out result ) )
                {
                    Logging.Logger.WarnFormat( "VideoPlayer: Did not understand SeekBy value \"{0}\". Ignoring.", durationStr );
                    return false;
                }

                _player.RaiseTransportRequested( new MediaTransportEventArgs( MediaTransportOperation.SeekBy, result ) );
                return true;
            }

            Logging.Logger.Warn( "VideoPlayer: Incorrect number of arguments passed to SeekBy. Ignoring." );
            return false;
        }

        /// <summary>
        /// Absolute seek. "00:01:30" is sent as a 90-second target in the event's Data.
        /// </summary>
        private bool HandleSeekTo( ScriptStatement statement )
        {
            if( statement.ArgCountEquals( 1 ) )
            {
                string offsetStr = statement.Args[ 0 ];
                TimeSpan result;

                if( !TimeSpan.TryParse( offsetStr, out result ) )
                {
                    Logging.Logger.WarnFormat( "VideoPlayer: Did not understand SeekTo value \"{0}\". Ignoring.", offsetStr );
                    return false;
                }

                _player.RaiseTransportRequested( new MediaTransportEventArgs( MediaTransportOperation.SeekTo, result ) );
                return true;
            }

            Logging.Logger.Warn( "VideoPlayer: Incorrect number of arguments passed to SeekTo. Ignoring." );
            return false;
        }

        /// <summary>
        /// Sets IsMuted from a boolean argument; the property setter notifies only if the value
        /// changes.
        /// </summary>
        private bool HandleSetMute( ScriptStatement statement )
        {
            if( statement.ArgCountEquals( 1 ) )
            {
                bool isMuted;
                if( BasicContext.TryGetBoolean( statement.Args[ 0 ], out isMuted ) )
                {
                    _player.IsMuted = isMuted;
                    return true;
                }

                Logging.Logger.WarnFormat( "VideoPlayer: Did not understand SetMute value \"{0}\". Ignoring.", statement.Args[ 0 ] );
                return false;
            }

            Logging.Logger.Warn( "VideoPlayer: Incorrect number of arguments passed to SetMute. Ignoring." );
            return false;
        }

        /// <summary>
        /// The argument is a percentage parsed with the invariant culture, so exponents and
        /// thousands separators are accepted. -50 gives Balance -0.5, and 250 gives 2.5, which the
        /// setter clamps to 1.0.
        /// </summary>
        private bool HandleSetBalance( ScriptStatement statement )
        {
            if( statement.ArgCountEquals( 1 ) )
            {
                string arg = statement.Args[ 0 ];
                double percentAsStr;
                if( double.TryParse( arg, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out percentAsStr ) )
                {
                    _player.Balance = percentAsStr / 100.0;
                    return true;
                }

                Logging.Logger.WarnFormat( "VideoPlayer: Did not understand SetBalance value \"{0}\". Ignoring.", arg );
                return false;
            }

            Logging.Logger.Warn( "VideoPlayer: Incorrect number of arguments passed to SetBalance. Ignoring." );
            return false;
        }

        /// <summary>
        /// Same percentage parsing as SetBalance: 75 gives Volume 0.75, "1,000" parses as 1000 and
        /// is clamped to 1.0, and any negative value becomes 0.
        /// </summary>
        private bool HandleSetVolume( ScriptStatement statement )
        {
            if( statement.ArgCountEquals( 1 ) )
            {
                string arg = statement.Args[ 0 ];
                double percentAsStr;
                if( double.TryParse( arg, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out percentAsStr ) )
                {
                    _player.Volume = percentAsStr / 100.0;
                    return true;
                }

                Logging.Logger.WarnFormat( "VideoPlayer: Did not understand SetVolume value \"{0}\". Ignoring.", arg );
                return false;
            }

            Logging.Logger.Warn( "VideoPlayer: Incorrect number of arguments passed to SetVolume. Ignoring." );
            return false;
        }
    }
}
