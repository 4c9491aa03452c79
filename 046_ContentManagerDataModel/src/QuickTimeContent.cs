namespace ContentManager.DataModel {
	using ContentManager.Util;
	using static Logging;

	/// <summary>Content that represents a Quick-Time OCX ActiveX container.</summary>
	public class QuickTimeContent : VideoContent {
		#region VideoContent Overrides

		/// <summary>What video player this video should be displayed with.</summary>
		/// <seealso cref="PlayerPanelType"/>
		[System.Xml.Serialization.XmlIgnore]
		public override VideoPlayerType PreferredPlayer {
			// Overridden only so that XmlIgnore can be applied. Together with the Specified flag
			// below, this keeps the player out of serialized output.
			get { return (base.PreferredPlayer); }
			set { base.PreferredPlayer = value; }
		} // PreferredPlayer()

		/// <summary>Indicates whether the <see cref="PreferredPlayer"/> should be serialized.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual bool SerializablePreferredPlayerSpecified {
			// Always false, so the serializer never writes the player element for QuickTime
			// content.
			get { return (false); }
		} // SerializablePreferredPlayerSpecified()

		/// <summary>What manner the video should be played in</summary>
		/// <seealso cref="PlayerPanelType"/>
		[System.Xml.Serialization.XmlIgnore]
		public override PlayerPanelType NavigationMode {
			get { return (base.NavigationMode); }
			set { base.NavigationMode = value; }
		} // NavigationMode()

		/// <summary>Indicates whether the <see cref="NavigationMode"/> should be serialized.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual bool SerializableNavigationModeSpecified {
			// Always false, so the navigation mode is never serialized for this content type.
			get { return (false); }
		} // SerializableNavigationModeSpecified()

		#endregion
	} // QuickTimeContent
} // ContentManager.DataModel
