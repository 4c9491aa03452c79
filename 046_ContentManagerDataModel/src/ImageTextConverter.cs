/*
 * Settings for a TextConverter that turns text into an image or video source: scaling, caching,
 * refresh interval, starting playback state, mute, use of the video's duration, and player choice.
 * The enum-valued settings are hidden from XML and written as strings through paired Serializable
 * properties. UpdateInterval is stored through a ticks property instead. Equals, GetHashCode and
 * Assign all cover the same seven settings, and Assign hands the source to the base converter
 * before copying them.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ZalvaTro.Base;
using static Logging;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// A TextConverter which converts text into a image source.
	/// </summary>
	[ExternalProperty( 110 )]
    public class ImageTextConverter : TextConverter
	{
        #region Private Variables
		private ImageScaleMode _scaleMode = ImageScaleMode.Center;
		private bool _isCached = true;
		private TimeSpan _updateInterval = TimeSpan.FromMinutes( 15 );	// Default value of 15 minutes
		private MediaState _initialMediaState = MediaState.Play;
        private bool _isMuted = false;
        private bool _useVideoDuration = false;
        private VideoPlayerType _preferredPlayer = VideoPlayerType.WindowsMediaPlayer;

        #endregion

        #region ImageTextConverter Properties
		
		/// <summary>
		/// How to draw the image in the widget.
		/// </summary>
		[ExternalProperty("property_scaleMode")]
		[XmlIgnore]
		public virtual ImageScaleMode ScaleMode
		{
			get { return _scaleMode; }
			set { _scaleMode = value; }
		}

		[XmlElement("ScaleMode")]
		public virtual string SerializableScaleMode
		{
			get { return ScaleMode.ToString(); }
			// Parses the stored name through EnumUtils.Convert with Center as the fallback. If the
			// conversion throws, the catch still sets Center and logs a warning, so a parse error
			// does not escape deserialization.
			set
			{
				try
				{
					ScaleMode = EnumUtils.Convert( this, value, ImageScaleMode.Center);
				}
				catch ( Exception ex )
				{
					ScaleMode = ImageScaleMode.Center;
					Logger.Warn( $"Error while attempting to parse scale mode value \"{value}\". Using default value \"{ScaleMode}\".", ex );
				}
			}
		}

		/// <summary>
		/// Whether or not this image should be cached to the Wayfinding Machine hard drive.
		/// </summary>
        [ExternalProperty("property_isCached")]
        public virtual bool IsCached
		{
            get { return _isCached; }
            set {
				_isCached = value;
			}
		}

		/// <summary>
		/// How often to check if the image should be updated.
		/// </summary>
	    [XmlIgnore]
    	[ExternalProperty( "property_updateInterval" )]
		public virtual TimeSpan UpdateInterval
		{
			get { return _updateInterval; }
			set
			{
				// Negative spans are silently dropped and the previous interval is kept; zero is
				// accepted.
				if ( value >= TimeSpan.FromSeconds(0) )
					_updateInterval = value;
			}
		}

		// The TimeSpan XmlSerializer returns type information which throws the DB serializer off.  This property is the DB representation.
		public virtual long UpdateIntervalTicks
		{
			// For the 15-minute default this is 15 × 60 × 10,000,000 = 9,000,000,000 ticks. A
			// negative tick count given to the setter is discarded by UpdateInterval's range
			// check.
			get { return UpdateInterval.Ticks; }
			set { UpdateInterval = new TimeSpan( value ); }
		}

		/// <summary>
		/// Whether or not the video should start running automatically when the screen it's connected to is displayed.
		/// </summary>
		[ExternalProperty("property_initialMediaState")]
		[XmlIgnore]
		public virtual MediaState InitialMediaState
		{
			get { return _initialMediaState; }
			set { _initialMediaState = value; }
		}

        /// <summary>
        /// Nullable view used by the database layer. The getter always yields a value, and writing
        /// null back leaves the current state untouched.
        /// </summary>
        public virtual MediaState? DbSerializableInitialMediaState
        {
            get { return _initialMediaState; }
            set
            {
                if ( value.HasValue )
                _initialMediaState = value.Value;
            }
        }

		// Serializable version.
		[XmlElement("InitialMediaState")]
		public virtual string SerializableInitialMediaState
		{
			get { return InitialMediaState.ToString(); }
			set { InitialMediaState = EnumUtils.Convert( this, value, MediaState.Play); }
		}

        [ExternalProperty("property_audioMuted")]
        public virtual bool IsMuted
        {
            get { return _isMuted; }
            set { _isMuted = value; }
        }

        [ExternalProperty("property_useVideoDuration")]
        public virtual bool UseVideoDuration
        {
            get { return _useVideoDuration; }
            set { _useVideoDuration = value; }
        }

        [ExternalProperty("property_videoPlayer")]
        [XmlIgnore]
        public virtual VideoPlayerType PreferredPlayer
        {
            get { return _preferredPlayer; }
            set { _preferredPlayer = value; }
        }

        // Serializable version.
        [XmlElement("PreferredPlayer")]
        public virtual string SerializablePreferredPlayer
        {
            get { return PreferredPlayer.ToString(); }
            // The fallback handed to EnumUtils.Convert here is VideoPlayerType.Default, not the
            // WindowsMediaPlayer value that a new instance starts with.
            set { PreferredPlayer = EnumUtils.Convert(this, value, VideoPlayerType.Default); }
        }

        #endregion
        #region ILevel Members
		public override bool Equals(object obj)
		{
			var other = obj as ImageTextConverter;
			if (other is null) return false;
			if (ReferenceEquals(this, obj)) return true;

			return ScaleMode.Equals(other.ScaleMode)
			       && (IsCached == other.IsCached)
			       && UpdateInterval == other.UpdateInterval
			       && InitialMediaState == other.InitialMediaState
			       && IsMuted == other.IsMuted
			       && UseVideoDuration == other.UseVideoDuration
			       && PreferredPlayer == other.PreferredPlayer;
		}

		public override int GetHashCode()
		{
			// Hashes exactly the seven settings that Equals compares, so equal converters produce
			// equal hashes.
			return HashHelper.GetHashCode( ScaleMode, IsCached, UpdateInterval, InitialMediaState, IsMuted, UseVideoDuration, PreferredPlayer );
		}

		public override void Assign(Object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				// This cast throws InvalidCastException for any source that is not an
				// ImageTextConverter, and it does so after base.Assign has already run.
				var otherObj = (ImageTextConverter)source;
				ScaleMode = otherObj.ScaleMode;
				IsCached = otherObj.IsCached;
				UpdateInterval = otherObj.UpdateInterval;
				InitialMediaState = otherObj.InitialMediaState;
				IsMuted = otherObj.IsMuted;
				UseVideoDuration = otherObj.UseVideoDuration;
				PreferredPlayer = otherObj.PreferredPlayer;
			}
		}
		#endregion
	}
}
