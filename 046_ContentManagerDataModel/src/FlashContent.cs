using System;
using System.Xml.Serialization;
using System.IO;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Properties that describe instances of Flash content within playlists.
	/// </summary>
	/// 
	/// <include file='CsDocTags.xml' path='doc/remarks_by_default/*'/>
	/// <seealso cref="Content"/>
	public class FlashContent : VideoContent
	{
		/// <summary>
		/// An enumeration of the ways in which Flash content can be timed.
		/// </summary>
		/// 
		/// <seealso cref="FlashContent.EndCheckMethod"/>
		public enum ContentEndCheckMethod
		{
			/// <summary>
			/// Specifies an initial determination based on the length of the flash file, that is used to set the panel to what
			/// amounts to a timer.
			/// </summary>
			FileInfo,
			/// <summary>
			/// Specifies that the panel will wait for "finished" events fired by the flash object before proceeding to the
			/// next item.
			/// </summary>
			FSCommand,
			/// <summary>
			/// Specifies that the panel will wait for the time specified before proceeding to the next item.
			/// </summary>
			Timer
		}

		/// <summary>
		/// The backing field for <see cref="UseAlternatePlayer"/>.
		/// </summary>
		private bool _useAlternatePlayer;
		/// <summary>
		/// The backing field for <see cref="EndCheckMethod"/>.
		/// </summary>
		private ContentEndCheckMethod _endCheckMethod;
		/// <summary>
		/// The backing field for <see cref="IsTransparent"/>.
		/// </summary>
		private bool _isTransparent;

		/// <summary>
		/// Creates a new <see cref="FlashContent"/>, specifying the dynamic URL be DeploymentBehavior.CopySource
		/// </summary>
		public FlashContent()
		{
			DynamicUrl = new DynamicUrl(DeploymentBehavior.CopySource);
		}
		/// <summary>
		/// Determines whether or not the flash URl should send screen flush events.
		/// </summary>
		/// 
		/// <remarks>Should work well even if the URL is not set.</remarks>
		/// 
		/// <returns><see langword="true"/> if this should send screen flush events.</returns>
		public virtual bool IsScreenFlush()
		{
			bool result;
			// An unset or empty URL never counts as a screen flush, so the name test below is
			// skipped entirely.
			if (!DynamicUrl.IsNullOrEmpty(DynamicUrl))
			{
				try
				{
					// Only the file name is tested, so folder names containing the words do not
					// match; any failure while reading or splitting the path falls back to false
					// rather than throwing.
					string filename = Path.GetFileName(DynamicUrl.Path);
					// Both words must appear somewhere in the name, in any order and any case, so
					// "Screen_Flush.swf" and "flush-screen.swf" both match.
					result =
						filename.IndexOf("screen", StringComparison.CurrentCultureIgnoreCase) >= 0 &&
						filename.IndexOf("flush", StringComparison.CurrentCultureIgnoreCase) >= 0;
				}
				catch
				{
					result = false;
				}
			}
			else
				result = false;

			return result;
		}

		/// <summary>
		/// Overrides the base to implement additional behaviors based on the <see cref="Duration"/> property.
		/// </summary>
		/// 
		/// <remarks>The <see cref="EndCheckMethod"/> property is changed to Timer if Duration is non-zero, or anything but
		/// <see cref="ContentEndCheckMethod.Timer"/> if duration is zero.</remarks>
		/// 
		/// <include file='CsDocTags.xml' path='doc/remarks_by_default/*'/>
		[XmlIgnore]
		[ExternalProperty("property_duration", ExternalPropertyAttribute.TabType.General, false, 100, "duration", false, false, false)]
		public override TimeSpan Duration
		{
			get
			{
				return base.Duration;
			}
			set
			{
				// Make sure that we use the correct end check method if duration is 0
				base.Duration = value;
	
				// A zero duration cannot drive a timer, so Timer is switched to FileInfo; any
				// other method the user picked is left alone.
				if (TimeSpan.Zero.Equals(value))
				{
					if(EndCheckMethod == ContentEndCheckMethod.Timer)
					{
						EndCheckMethod = ContentEndCheckMethod.FileInfo;
					}
				}
				else
				{
					// Any non-zero duration forces Timer, overriding FileInfo or FSCommand, so
					// setting Duration after EndCheckMethod wins.
					EndCheckMethod = ContentEndCheckMethod.Timer;
				}
			}
		}
		/// <summary>
		/// Overrides the base to deprecate the vestigial navigation mode property.
		/// </summary>
		[XmlIgnore]
		public override PlayerPanelType NavigationMode
		{
			get
			{
				return base.NavigationMode;
			}
			set
			{
				base.NavigationMode = value;
			}
		}

		/// <summary>
		/// Should never show up!  Used for serialization.
		/// </summary>
		[XmlIgnore]
		public virtual bool SerializableNavigationModeSpecified
		{
			// Always false, so XmlSerializer never writes the navigation mode element for Flash
			// content.
			get { return false; }
		}

		/// <summary>
		/// Overrides the base to deprecate the vestigial preferred player property.
		/// </summary>
		[XmlIgnore]
		public override VideoPlayerType PreferredPlayer
		{
			get
			{
				return base.PreferredPlayer;
			}
			set
			{
				base.PreferredPlayer = value;
			}
		}
		/// <summary>
		/// Should never show up!  Used for serialization.
		/// </summary>
		[XmlIgnore]
		public virtual bool SerializablePreferredPlayerSpecified
		{
			// Always false, so XmlSerializer never writes the preferred player element for Flash
			// content.
			get { return false; }
		}
		/// <summary>
		/// Gets or sets the method to use to time the Flash.
		/// </summary>
		/// 
		/// <remarks>The default is <see cref="ContentEndCheckMethod.FileInfo"/>.</remarks>
		[ExternalProperty("property_endCheckMethod")]
		[XmlIgnore]
		public virtual ContentEndCheckMethod EndCheckMethod
		{
			get { return _endCheckMethod; }
			set
			{
				// Goes through ProcessChange so the change is recorded under the "End check
				// method" label.
				ProcessChange(ref _endCheckMethod, value, "End check method");
			}
		}
		/// <summary>
		/// Gets or sets the serializable <see cref="String"/> representation of the <see cref="ContentEndCheckMethod"/> type used internally.
		/// </summary>
		[XmlElement("EndCheckMethod")]
		public virtual string SerializableEndCheckMethod
		{
			get { return EndCheckMethod.ToString(); }
			// Writes the field directly, skipping ProcessChange, so loading XML is not recorded as
			// a user change; a missing or unknown name becomes FileInfo.
			set { _endCheckMethod = EnumUtils.Convert<ContentEndCheckMethod>(this, value, ContentEndCheckMethod.FileInfo); }
		}
		/// <summary>
		/// Overrides the base to allow the changing of <see cref="FlashContent"/> attributes on an
		/// existing object.
		/// </summary>
		/// 
		/// <include file='CsDocTags.xml' path='doc/remarks_by_default/*'/>
		/// 
		/// <seealso cref="Content.Assign"/>
		public override void Assign(object source)
		{
			if (this == source) return;

			// The base copies Duration first, which may force EndCheckMethod to Timer; the next
			// line then restores the source's method so the copy matches exactly.
			base.Assign(source);
			// Throws InvalidCastException if the source is not FlashContent; the base has already
			// copied its part by then.
			FlashContent src = (FlashContent)source;
			EndCheckMethod = src.EndCheckMethod;
			UseAlternatePlayer = src.UseAlternatePlayer;
			IsTransparent = src.IsTransparent;
		}

		/// <summary>
		/// Gets or sets the value indicating whether to use the alternate player for Flash playback.
		/// </summary>
		public virtual bool UseAlternatePlayer
        {
			get { return _useAlternatePlayer; }
			set
			{
				ProcessChange(ref _useAlternatePlayer, value, "Alternate player");
			}
		}
		/// <summary>
		/// Gets or sets the value indicating whether to use a transparent window mode for Flash playback.
		/// </summary>
		public virtual bool IsTransparent {
			get { return _isTransparent; }
			set
			{
				ProcessChange(ref _isTransparent, value, "Transparent");
			}
		}
	}
}
