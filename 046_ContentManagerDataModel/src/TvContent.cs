namespace ContentManager.DataModel {
	using System;
	using System.Drawing;
	using ContentManager.Util;
	using static Logging;

	/// <summary>Content that represents a Live TV feed.</summary>
	/// <seealso cref="VideoContent"/>
	/// <seealso cref="QuickTimeContent"/>
	public class TvContent : Content {
		/// <summary>How video size are matched to destination window.</summary>
		public enum SizeMode {
			/// <summary>Maintains the aspect ratio, while filling the maximum area of the window.</summary>
			Fit,

			/// <summary>Stretches, possibly non-proportionally, to fill the window.</summary>
			Stretch,

			/// <summary>The default window size is preferred. If the window is larger or smaller
			///	than the default size, the video will be stretched to fill the size.
			/// </summary>
			Normal,
			Crop,
			Custom,
			MaintainAspectRatio
		} // SizeMode

		public enum TunerTypeEnum {
			HauppaugeHVR950Q,
			HauppaugeColossus,
			HauppaugeHDPVR2,
			BlackmagicIntensity,
			HauppaugeHVR955Q,
			Conexant,
			CustomResolution,
			Factory,
			Hcw,
			// The same tuners under the names other callers use.
			BlackMagicDesign = BlackmagicIntensity,
			Colossus = HauppaugeColossus,
			HauppaugeHdpvr2 = HauppaugeHDPVR2,
			HauppaugeHvr950Q = HauppaugeHVR950Q,
			HauppaugeHvr955Q = HauppaugeHVR955Q
		}

		public enum InputTypeEnum {
			Composite,
			SVideo,
			Component,
			HDMI,
			ATSC,
			QAM,
			NTSC,
			// The same inputs under the names other callers use.
			AnalogTv = NTSC,
			Atsc = ATSC,
			ComponentVideo = Component,
			CompositeVideo = Composite,
			DigitalCable = QAM,
			Hdmi = HDMI,
			Svideo = SVideo
		}

		public enum HauppaugeVideoFormat {
			ntsc_480i_us = 1,
			ntsc_23_98_fps = 2,
			pal_576i = 3,
			ntsc_480p_us = 4,
			pal_576p = 5,
			hd_1080p_23_98_fps_us = 6,
			hd_1080p_24_fps = 7,
			hd_1080p_25_fps_pal = 8,
			hd_1080p_29_97_fps_us = 9,
			hd_1080p_30_fps = 10,
			hd_1080i_50_fps_pal = 11,
			hd_1080i_59_94_fps_us = 12,
			hd_1080i_60_fps = 13,
			hd_1080p_50_fps_pal = 14,
			hd_1080p_59_94_fps_us = 15,
			hd_1080p_60_fps = 16,
			hd_720p_50_fps_pal = 17,
			hd_720p_59_94_fps_us = 18,
			hd_720p_60_fps = 19
		}

		#region Variables
		/// <summary>Whether to auto-mute the audio.</summary>
		private bool _audioMuted = true;

		/// <summary>Whether to display closed captioning.</summary>
		private bool _closedCaptioning;


		/// <summary>Backing variable for <see cref="VideoWindowSizeMode"/></summary>
		private SizeMode _videoWindowSizeMode;

		/// <summary>Whether or not to use the clip rectangle</summary>
		private bool _useClipRectangle;

		/// <summary>Backing variable for <see cref="ClipRectangle"/></summary>
		private Rectangle _clipRectangle = Rectangle.Empty;

		/// <summary>Backing variable for <see cref="UseCustomTvSize"/></summary>
		private Boolean _useCustomTvSize;

		/// <summary>Backing variable for <see cref="CustomTvSize"/></summary>
		private Size _customTvSize = Size.Empty;

		private TunerTypeEnum _tunerType;
		private InputTypeEnum _inputType;
		/// <summary>
		/// Starts at 13, and InputFormat takes only non-negative values.
		/// </summary>
		private int _inputFormat = 13;
		private int _physicalChannel;
		private int _channel = 3;
		private int _subChannel;
		#endregion

		#region Content Overrides

		/// <summary>TV media is not supported.</summary>
		/// <seealso cref="Content.DynamicUrl"/>
		[System.Xml.Serialization.XmlIgnore]
		public override DynamicUrl DynamicUrl {
			get { return (base.DynamicUrl); }
			set { base.DynamicUrl = value; }
		} // DynamicUrl()

		/// <summary>Gets the default duration</summary>
		/// <value>default: 1 hour</value>
		public override TimeSpan DefaultDuration {
			get { return (TimeSpan.FromHours(1)); }
		} // DefaultDuration()

		#endregion

		#region TvContent Members

		[ExternalProperty("property_tunerType", ExternalPropertyAttribute.TabType.General, false, 100, "videoInput")]
		[System.Xml.Serialization.XmlIgnore]
		public virtual TunerTypeEnum TunerType {
			get { return (_tunerType); }
			set {
				// Values cast outside the five declared members (0 to 4) are logged and replaced
				// with HauppaugeHVR950Q instead of being stored.
				if ((int)value < 0 || (int)value > 4) {
					Logger.Warn($"TunerType value {value} out of range. Resetting to default value of {TunerTypeEnum.HauppaugeHVR950Q}.");
					value = TunerTypeEnum.HauppaugeHVR950Q;
				}
				this.ProcessChange(ref _tunerType, value, "Tuner type");
			}
		} // TunerType

		[System.Xml.Serialization.XmlElement("TunerType")]
		public virtual string SerializableTunerType {
			get { return (TunerType.ToString()); }
			set {
				TunerTypeEnum tunerType = EnumUtils.Convert<TunerTypeEnum>(this, value, TunerTypeEnum.HauppaugeHVR950Q);
				// The same range guard as the setter, repeated here because deserialization writes
				// the field directly and skips the TunerType setter.
				if ((int)tunerType < 0 || (int)tunerType > 4) {
					Logger.Warn($"TunerType value {tunerType} out of range. Resetting to default value of {TunerTypeEnum.HauppaugeHVR950Q}.");
					tunerType = TunerTypeEnum.HauppaugeHVR950Q;
				}
				_tunerType = tunerType;
			}
		} // SerializableTunerType

		[ExternalProperty("property_inputType", ExternalPropertyAttribute.TabType.General, false, 110, "videoInput")]
		[System.Xml.Serialization.XmlIgnore]
		public virtual InputTypeEnum InputType {
			get { return (_inputType); }
			set {
				// Values outside the seven declared members (0 to 6) are logged and fall back to
				// Composite.
				if ((int)value < 0 || (int)value > 6) {
					Logger.Warn("InputType value out of range. Resetting to default value of Composite.");
					value = InputTypeEnum.Composite;
				}
				this.ProcessChange(ref _inputType, value, "Input type");
			}
		} // InputType

		[System.Xml.Serialization.XmlElement("InputType")]
		public virtual string SerializableInputType {
			get { return (InputType.ToString()); }
			set {
				InputTypeEnum inputType = EnumUtils.Convert<InputTypeEnum>(this, value, InputTypeEnum.Composite);
				// Repeats the range guard because this path writes the field directly and skips
				// the InputType setter.
				if ((int)inputType < 0 || (int)inputType > 6) {
					Logger.Warn("InputType value out of range. Resetting to default value of Composite.");
					inputType = InputTypeEnum.Composite;
				}
				_inputType = inputType;
			}
		} // SerializableInputType

		public virtual Int32 InputFormat {
			get { return _inputFormat; }
			set {
				// Negative values are clamped to 0, and there is no upper bound.
				if (value < 0) {
					Logger.Warn("InputFormat value out of range. Resetting to default value of 0 (Not Needed/Auto Select)");
					value = 0;
				}
				this.ProcessChange(ref _inputFormat, value, "Input format");
			}
		} // InputFormat

		[ExternalProperty("property_physicalChannel", ExternalPropertyAttribute.TabType.General, false, 110, "channel")]
		public virtual Int32 PhysicalChannel {
			get { return _physicalChannel; }
			set {
				// Values outside the 0 to 158 range are replaced with 0 instead of being rejected.
				if (value < 0 || value > 158) {
					Logger.Warn("PhysicalChannel value cannot be less than 0 or greater than 158. Resetting default value to 0");
					value = 0;
				}
				this.ProcessChange(ref _physicalChannel, value, "Physical channel");
			}
		} // PhysicalChannel

		[ExternalProperty("property_channel", ExternalPropertyAttribute.TabType.General, false, 120, "channel")]
		public virtual Int32 Channel {
			get { return _channel; }
			set {
				// Values outside the 0 to 9999 range fall back to 0, even though the field's
				// initial value is 3.
				if (value < 0 || value > 9999) {
					Logger.Warn("Channel value cannot be less than 0 or greater than 9999. Resetting to default value of 0.");
					value = 0;
				}
				this.ProcessChange(ref _channel, value, "Channel");
			}
		} // Channel

		[ExternalProperty("property_subChannel", ExternalPropertyAttribute.TabType.General, false, 130, "channel")]
		public virtual Int32 SubChannel {
			get { return _subChannel; }
			set {
				// Values outside the 0 to 999 range fall back to 0.
				if (value < 0 || value > 999) {
					Logger.Warn("Sub channel value cannot be less than 0 or greater than 999. Resetting to default value of 0");
					value = 0;
				}
				this.ProcessChange(ref _subChannel, value, "Sub channel");
			}
		} // SubChannel

		/// <summary>Whether to automatically mute the audio.</summary>
		[ExternalProperty("property_audioMuted")]
		public virtual Boolean AudioMuted {
			get { return (_audioMuted); }
			set { this.ProcessChange(ref _audioMuted, value, "Audio muted"); }
		} // AudioMuted()

		/// <summary>Whether or not to display closed captioning.</summary>
		/// <value>default: false</value>
		public virtual Boolean ClosedCaptioning {
			get { return (_closedCaptioning); }
			set { this.ProcessChange(ref _closedCaptioning, value, "Closed captioning"); }
		} // ClosedCaptioning

		/// <summary>How the video window should be sized.</summary>
		/// <value>default: SizeMode.Fit</value>
		/// <seealso cref="SizeMode"/>
		[ExternalProperty("property_videoWindowSizeMode")]
		[System.Xml.Serialization.XmlIgnore]
		public virtual SizeMode VideoWindowSizeMode {
			get { return (_videoWindowSizeMode); }
			set { this.ProcessChange(ref _videoWindowSizeMode, value, "Window size mode"); }
		} // VideoWindowSizeMode()

		/// <summary>Not intended for anything but DB serialization/deserialization
		///	purposes.
		/// </summary>
		[System.Xml.Serialization.XmlElement("VideoWindowSizeMode")]
		public virtual string SerializableVideoWindowSizeMode {
			get { return ((VideoWindowSizeMode).ToString()); }
			// Text that cannot be converted falls back to Fit, which is also the enum's zero value
			// and so the field's default.
			set { _videoWindowSizeMode = EnumUtils.Convert<SizeMode>(this, value, SizeMode.Fit); }
		} // SerializableVideoWindowSizeMode()

		public virtual Boolean UseClipRectangle {
			get { return (_useClipRectangle); }
			set { this.ProcessChange(ref _useClipRectangle, value, "Use clip rectangle"); }
		} // UseClipRectangle

		public virtual Rectangle ClipRectangle {
			get { return (_clipRectangle); }
			set { this.ProcessChange(ref _clipRectangle, value, "Clip rectangle", Forms.RectangleToText(value, null, ";")); }
		} // ClipRectangle

		/// <summary>Not intended for anything but DB serialization/deserialization
		///	purposes.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual string SerializableClipRectangle {
			get { return (Forms.RectangleToText(ClipRectangle, I18n.InvariantCulture, ";")); }
			// When parsing fails, the previous rectangle is kept. Like the other serializable
			// setters, this skips ProcessChange.
			set {
				Rectangle rect = Rectangle.Empty;

				if (Forms.TryRectangleFromText(value, I18n.InvariantCulture, ";", out rect)) {
					_clipRectangle = rect;
				}
			}
		} // SerializableClipRectangle

		public virtual Boolean UseCustomTvSize {
			get { return (_useCustomTvSize); }
			set { this.ProcessChange(ref _useCustomTvSize, value, "Use custom TV size"); }
		} // UseCustomTvSize

		public virtual Size CustomTvSize {
			get { return (_customTvSize); }
			set { this.ProcessChange(ref _customTvSize, value, "Custom TV size", Forms.SizeToText(value, null)); }
		} // CustomTvSize

		/// <summary>Not intended for anything but DB serialization/deserialization
		///	purposes.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual string SerializableCustomTvSize {
			get { return (Forms.SizeToText(CustomTvSize, I18n.InvariantCulture)); }
			set {
				Size size = Size.Empty;

				// An unparsable size leaves the current size unchanged.
				if (Forms.TrySizeFromText(value, I18n.InvariantCulture, out size)) {
					_customTvSize = size;
				}
			}
		} // SerializableCustomTvSize
		
		#endregion

		#region Content.Assign Members

		/// <summary>Assigns properties of the content specified to the content.</summary>
		/// <seealso cref="Content.Assign(object)"></seealso>
		public override void Assign(object source) {
			if (!ReferenceEquals(this, source)) {
				base.Assign(source);

				TvContent tv = (TvContent)source;

				// Each value passes through the setter's range checks, so out-of-range source
				// values are clamped again here.
				this.TunerType = tv.TunerType;
				this.InputType = tv.InputType;
				this.InputFormat = tv.InputFormat;
				this.PhysicalChannel = tv.PhysicalChannel;
				this.Channel = tv.Channel;
				this.SubChannel = tv.SubChannel;
				this.AudioMuted = tv.AudioMuted;
				this.ClosedCaptioning = tv.ClosedCaptioning;
				this.VideoWindowSizeMode = tv.VideoWindowSizeMode;
				this.UseClipRectangle = tv.UseClipRectangle;
				this.ClipRectangle = tv.ClipRectangle;
				this.UseCustomTvSize = tv.UseCustomTvSize;
				this.CustomTvSize = tv.CustomTvSize;
			} // if
		} // Assign()

		#endregion
	} // TvContent
} // ContentManager.DataModel
