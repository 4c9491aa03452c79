using System;
using System.Collections.Generic;
using System.Text;

using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Video item that plays from a URL; the navigation panel, preferred player and scale mode are
	/// persisted as enum names in string elements so XML values can be read back with a fallback.
	/// </summary>
	public class VideoContent : InteractiveContent, IDimensional, IUpdatable, ILoopContent
	{
		private VideoPlayerType _preferredPlayer;
		private bool _audioMuted;
		private MediaMetadata _metadata;
		private int _loopTimes = 1;
		/// <summary>
		/// Holds the enum name, not the enum, so the XML element keeps whatever text was loaded;
		/// NavigationMode converts it on each read.
		/// </summary>
		private string _serializableNavigationMode = PlayerPanelType.NOPANEL.ToString();
		private ImageScaleMode _scaleMode = ImageScaleMode.FillProportionate;
		private Dictionary<string, DynamicUrl> _subtitleFiles = new Dictionary<string, DynamicUrl>();

		public VideoContent()
			: base(DeploymentBehavior.CopySource)
		{
		}

		/// <summary>
		/// Maps each panel mode to the text recorded in the change history; a mode added to the
		/// enum must be added here or setting it throws.
		/// </summary>
		public static string GetDisplayText(PlayerPanelType navMode)
		{
			string result = string.Empty;
			switch (navMode)
			{
				case PlayerPanelType.NOPANEL:
					result = "No panel";
					break;
				case PlayerPanelType.PANELONINTERACTION:
					result = "Panel shown upon interaction";
					break;
				case PlayerPanelType.PANELALWAYSVISIBLE:
					result = "Panel always visible";
					break;
				default:
					throw new InvalidOperationException("Unexpected value: \"" + navMode.ToString() + "\".");
			}
			return result;
		}

		/// <summary>
		/// Display text for the change history; an unlisted player type throws, so setting
		/// PreferredPlayer to it fails before the value is stored.
		/// </summary>
		public static string VideoPlayerTypeText(VideoPlayerType type)
		{
			switch (type)
			{
				case VideoPlayerType.Default:
					return "Default";
				case VideoPlayerType.WindowsMediaPlayer:
					return "Windows Media Player";
				case VideoPlayerType.QuickTime:
					return "QuickTime";
				case VideoPlayerType.Vlc:
					return "VLC Player";
				case VideoPlayerType.COMServer:
					return "ZalvaTro Media Player";
				default:
					throw new ArgumentException("Unexpected video player type: \"" + type.ToString() + "\".");
			}
		}

		/// <summary>
		/// Gets the default duration.
		/// </summary>
		/// <returns>
		/// The default time a piece of content should play for.
		/// For static content, such as images, this is usually the user-controllable
		/// DefaultDuration property. For dynamic content like video, or interactive content
		/// like a numeric user input, this defaults to the length of the content itself.
		/// </returns>
		[XmlIgnore]
		public override TimeSpan DefaultDuration
		{
			get
			{
				// Zero rather than a fixed time, so the play length comes from the video itself.
				return TimeSpan.Zero;
			}
		}

		/// <summary>
		/// Gets or sets the idle timer duration.
		/// </summary>
		/// <value>The idle timer duration.</value>
		[XmlIgnore]
		public override TimeSpan IdleTimerDuration
		{
			// hide this so that the ZalvaTro User doesn't have access to this (because video won't loop)
			get
			{
				return base.IdleTimerDuration;
			}
			set
			{
				base.IdleTimerDuration = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of times the video is played.
		/// </summary>
		/// <value>The number of times the video is played.</value>
		[ExternalProperty("property_loop")]
		public virtual int LoopTimes
		{
			get
			{
				return _loopTimes;
			}
			set
			{
				// Zero is allowed; only negative counts are rejected, and the field keeps its
				// previous value.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("LoopTimes", value, "The loops value must be non-negative, not " + value + ".");
				}
				ProcessChange(ref _loopTimes, value, "Loops");
			}
		}

		[ExternalProperty("property_navigationMode")]
		[XmlIgnore]
		public virtual PlayerPanelType NavigationMode
		{
			get
			{
				// Text that does not name a PlayerPanelType falls back to NOPANEL instead of
				// failing the load.
				return EnumUtils.Convert(this, SerializableNavigationMode, PlayerPanelType.NOPANEL);
			}
			set
			{
				SerializableNavigationMode = value.ToString();
			}
		}

		[XmlElement("NavigationMode")]
		public virtual string SerializableNavigationMode
		{
			get
			{
				return _serializableNavigationMode;
			}
			set
			{
				// The display text is computed from NavigationMode before ProcessChange stores the
				// new string, so it reflects the value held at the time of the call.
				ProcessChange(ref _serializableNavigationMode, value, "NavigationMode", GetDisplayText(NavigationMode));
			}
		}

		/// <summary>
		/// Gets or sets the update interval.
		/// </summary>
		/// <value>The update interval.</value>
		[XmlIgnore]
		[ExternalProperty("property_updateInterval")]
		public override TimeSpan UpdateInterval
		{
			get
			{
				return base.UpdateInterval;
			}
			set
			{
				base.UpdateInterval = value;
			}
		}

		/// <summary>
		/// Gets or sets the preferred player that should play this video.
		/// </summary>
		/// <value>The preferred player that should play this video.</value>
		[ExternalProperty("property_videoPlayer")]
		[XmlIgnore]
		public virtual VideoPlayerType PreferredPlayer
		{
			get
			{
				return _preferredPlayer;
			}
			set
			{
				ProcessChange(ref _preferredPlayer, value, "Preferred player", VideoPlayerTypeText(value));
			}
		}

		/// <summary>
		/// Gets or sets the "raw" serializable preferred player for deserialization purposes.
		/// </summary>
		/// <see cref="PreferredPlayer"/>
		/// <value>The "raw" serializable preferred player.</value>
		[XmlElement("PreferredPlayer")]
		public virtual string SerializablePreferredPlayer
		{
			get
			{
				return PreferredPlayer.ToString();
			}
			set
			{
				// Goes through PreferredPlayer, so loading from XML is recorded by ProcessChange;
				// unknown text becomes Default.
				PreferredPlayer = EnumUtils.Convert(this, value, VideoPlayerType.Default);
			}
		}

		[ExternalProperty("property_audioMuted")]
		public virtual bool AudioMuted
		{
			get
			{
				return _audioMuted;
			}
			set
			{
				ProcessChange(ref _audioMuted, value, "Audio muted");
			}
		}

		[ExternalProperty("property_scaleMode", ExternalPropertyAttribute.TabType.General, false, 130, "imageScaling")]
		[XmlIgnore]
		public virtual ImageScaleMode ScaleMode
		{
			get
			{
				return _scaleMode;
			}
			set
			{
				ProcessChange(ref _scaleMode, value, "Scale mode");
			}
		}

		[XmlElement("ScaleMode")]
		public virtual string SerializableScaleMode
		{
			get
			{
				return ScaleMode.ToString();
			}
			set
			{
				// Writes the field directly, so loading the scale mode is not recorded as a
				// change; unknown text becomes FillProportionate.
				_scaleMode = EnumUtils.Convert(this, value, ImageScaleMode.FillProportionate);
			}
		}

		public override bool IsUrlBased()
		{
			return true;
		}

		/// <summary>
		/// Gets or sets the media metadata.
		/// </summary>
		[ExternalProperty("property_mediaMetadata", ExternalPropertyAttribute.TabType.Advanced)]
		public virtual MediaMetadata Metadata
		{
			get
			{
				return _metadata;
			}
			set
			{
				ProcessChange(ref _metadata, value, "Media metadata");
			}
		}

		[XmlIgnore]
		[ExternalProperty("property_subtitleFiles", ExternalPropertyAttribute.TabType.Advanced)]
		public virtual IDictionary<string, DynamicUrl> SubtitleFiles
		{
			get
			{
				return _subtitleFiles;
			}
			set
			{
				ProcessDictionaryChange(_subtitleFiles, value, "Subtitle Files");
			}
		}

		[XmlElement("SubtitleFiles")]
		public virtual SerializableDictionary<string, DynamicUrl> SerializedSubtitleFiles
		{
			get
			{
				// Copies into a new SerializableDictionary on every read, so the serializer sees a
				// snapshot and edits to the returned object do not reach _subtitleFiles.
				var dictionaryToSerialize = new SerializableDictionary<string, DynamicUrl>();
				foreach (var item in _subtitleFiles)
				{
					dictionaryToSerialize[item.Key] = item.Value;
				}
				return dictionaryToSerialize;
			}
			set
			{
				// Cleared first so loading replaces all entries; a null value leaves the
				// dictionary empty.
				_subtitleFiles.Clear();
				if (value != null)
				{
					foreach (var item in value)
					{
						_subtitleFiles[item.Key] = item.Value;
					}
				}
			}
		}

		/// <summary>
		/// Copies attribute values from the specified object.
		/// </summary>
		/// <param name="source"></param>
		public override void Assign(object source)
		{
			// Skips self-assignment, and the cast below throws InvalidCastException when source is
			// not a VideoContent.
			if (this != source)
			{
				base.Assign(source);
				VideoContent contentToCopyFrom = (VideoContent)source;
				this.NavigationMode = contentToCopyFrom.NavigationMode;
				this.PreferredPlayer = contentToCopyFrom.PreferredPlayer;
				this.AudioMuted = contentToCopyFrom.AudioMuted;
				this.ScaleMode = contentToCopyFrom.ScaleMode;
				this.LoopTimes = contentToCopyFrom.LoopTimes;
				// When cloning, metadata and subtitle entries are deep-copied; otherwise both
				// objects hold the same references.
				this.Metadata = Cloning ? Clone(contentToCopyFrom.Metadata) : contentToCopyFrom.Metadata;
				this.SubtitleFiles = Cloning ? CloneDictionary(contentToCopyFrom.SubtitleFiles) : contentToCopyFrom.SubtitleFiles;
			}
		}
	}
}
