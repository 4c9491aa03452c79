using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.DataModel.Progressive;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Provides the data structure unique to the SlotTopperContent
	/// </summary>
	public class SlotTopperContent : InteractiveContent
	, IAlternateContentProvider
	, IUpdatable
	, IDimensional
	{
		/// <summary>
		/// Process-wide cache shared by every SlotTopperContent instance. Keys are stored
		/// upper-cased, so data source keys match without regard to case. Access it only while
		/// holding _progressiveDictionaryLock.
		/// </summary>
		private static readonly Dictionary<string, ProgressiveJackpots> _fileBasedProgressiveData = new Dictionary<string,ProgressiveJackpots>();
		private static readonly object _progressiveDictionaryLock = new object();

		private bool _forwardPlayBehaviors = true;
		/// <summary>
		/// Defaults to one minute of ticks. The StaleMeterTimeout setter stores the absolute value,
		/// so a negative TimeSpan assigned there becomes positive.
		/// </summary>
		private long _staleMeterTimeoutTicks = TimeSpan.FromMinutes(1).Ticks;
		/// <summary>
		/// The meter image is left where it is, while the bitmap font below is copied on
		/// deployment.
		/// </summary>
		private DynamicUrl _meterUrl = new DynamicUrl(DeploymentBehavior.UseCurrentLocation);
		private DynamicUrl _bitmapFontLocation = new DynamicUrl(DeploymentBehavior.CopySource);
		private SlotTopperLayout _layout;

		private OdoJustify _justify = OdoJustify.Center;
		private bool _displayCurrencySymbol = true;
		private bool _displaySeparators = true;
		private bool _displayFractionals = true; // display the "cents" (or equivalent)
		private bool _incrementFractionals = true; // animate the digits to the "cents" (or equivalent)
		private int _optimumDigits = 6;
		private decimal _snapThreshold = 20.00m; // amount of decimals the animation snaps to the final value
		private ProgressiveMeterExtrapolationAlgorithm _extrapolationAlgorithm;
		private OdometerType _odometerType;
		private bool _trailingCurrencySymbol;

		#region Public Properties

		#region Overload and hide existing properties so they won't be serialized

		/// <summary>
		/// Not used.
		/// </summary>
		[XmlIgnore()]
		public override TimeSpan IdleTimerDuration
		{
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
		/// Hard-coded default duration.
		/// </summary>
		[XmlIgnore()]
		public override TimeSpan DefaultDuration
		{
			get
			{
				return TimeSpan.FromMinutes(10);
			}
		}

		/// <summary>
		/// Not used.
		/// </summary>
		[XmlIgnore()]
		public override DynamicUrl DynamicUrl
		{
			get
			{
				return base.DynamicUrl;
			}
			set
			{
				base.DynamicUrl = value;
			}
		}

		#endregion

		/// <summary>
		/// The odometer type
		/// </summary>
		[ExternalProperty("property_odometerType", ExternalPropertyAttribute.TabType.General, 100, "display")]
		[XmlIgnore()]
		public virtual OdometerType OdometerType
		{
			get
			{
				return _odometerType;
			}
			set
			{
				ProcessChange(ref _odometerType, value, "Odometer type");
			}
		}

		/// <summary>
		/// The XML form of OdometerType. The setter writes the field directly, bypassing
		/// ProcessChange, so deserializing raises no change notification. Unparseable text falls
		/// back to WheelTopToBottom.
		/// </summary>
		[XmlElement("OdometerType")]
		public virtual string SerializableOdometerType
		{
			get
			{
				return OdometerType.ToString();
			}
			set
			{
				// The fallback is WheelTopToBottom, even though a new instance starts at the
				// enum's default value.
				_odometerType = EnumUtils.Convert(this, value, OdometerType.WheelTopToBottom);
			}
		}

		/// <summary>
		/// Odometer justification (Center, Left, Right).
		/// </summary>
		[ExternalProperty("property_odometerJustify", ExternalPropertyAttribute.TabType.General, 110, "display")]
		[XmlIgnore()]
		public virtual OdoJustify Justify
		{
			get
			{
				return _justify;
			}
			set
			{
				ProcessChange(ref _justify, value, "Justify");
			}
		}

		[XmlElement("Justify")]
		public virtual string SerializableJustify
		{
			get
			{
				return this.Justify.ToString();
			}
			set
			{
				// Unparseable text falls back to Center, which matches the field initializer.
				_justify = EnumUtils.Convert(this, value, OdoJustify.Center);
			}
		}

		/// <summary>
		/// Displays the format symbol (for example a dollar sign).
		/// </summary>
		[ExternalProperty("property_displayCurrencySymbol", ExternalPropertyAttribute.TabType.General, 120, "display")]
		public virtual bool DisplayCurrencySymbol
		{
			get
			{
				return _displayCurrencySymbol;
			}
			set
			{
				ProcessChange(ref _displayCurrencySymbol, value, "Display currency symbol");
			}
		}

		/// <summary>
		/// Places the dollar symbol after the jackpot value.
		/// </summary>
		[ExternalProperty("property_trailingCurrencySymbol", ExternalPropertyAttribute.TabType.General, 130, "display")]
		public virtual bool TrailingCurrencySymbol
		{
			get
			{
				return _trailingCurrencySymbol;
			}
			set
			{
				ProcessChange(ref _trailingCurrencySymbol, value, "Trailing currency symbol");
			}
		}

		/// <summary>
		/// Displays digit group separators (such as comas and periods).
		/// </summary>
		[ExternalProperty("property_displaySeparators", ExternalPropertyAttribute.TabType.General, 160, "display")]
		public virtual bool DisplaySeparators
		{
			get
			{
				return this._displaySeparators;
			}
			set
			{
				this.ProcessChange(ref _displaySeparators, value, "Display separators");
			}
		}

		/// <summary>
		/// Displays the cents digits.
		/// </summary>
		[ExternalProperty("property_displayFractionals", ExternalPropertyAttribute.TabType.General, 140, "display")]
		public virtual bool DisplayFractionals
		{
			get
			{
				return _displayFractionals;
			}
			set
			{
				ProcessChange(ref _displayFractionals, value, "Display fractionals");
			}
		}

		/// <summary>
		/// Increments the cents digits.
		/// </summary>
		[ExternalProperty("property_incrementFractionals", ExternalPropertyAttribute.TabType.General, 150, "display")]
		public virtual bool IncrementFractionals
		{
			get
			{
				return _incrementFractionals;
			}
			set
			{
				ProcessChange(ref _incrementFractionals, value, "Increment fractionals");
			}
		}

		/// <summary>
		/// Number of digits the odometer grows towards to.
		/// </summary>
		[ExternalProperty("property_optimumDigits", ExternalPropertyAttribute.TabType.General, 170, "display")]
		public virtual int OptimumDigits
		{
			get
			{
				return _optimumDigits;
			}
			set
			{
				ProcessChange(ref _optimumDigits, value, "Optimum digits");
			}
		}

		/// <summary>
		/// Snap the odomemeter to the final value if heading in a target with equal or less decimal digits. E.g. snaps to a final value of $1,234 if snap is set to $10.
		/// </summary>
		[ExternalProperty("property_snapThreshold", ExternalPropertyAttribute.TabType.General, 180, "display")]
		public virtual decimal SnapThreshold
		{
			get
			{
				return _snapThreshold;
			}
			set
			{
				ProcessChange(ref _snapThreshold, value, "Snap threshold");
			}
		}
		
		/// <summary>
		/// Everything that defines how this will display; See class 'SlotTopperLayout'.
		/// </summary>
		public virtual SlotTopperLayout Layout
		{
			// The layout is created on first read and pointed back at this content. Callers never
			// see null, but _layout stays null until something reads Layout.
			get
			{
				// lazy instantiation
				if (null == _layout)
				{
					_layout = new SlotTopperLayout();
					_layout.SlotTopperContent = this;
				}
				return _layout;
			}
			set
			{
				// The back-reference is re-set after every assignment, so a layout taken from
				// another content ends up owned by this one.
				ProcessAssociationChange(ref _layout, value, "Layout");
				if (null != _layout)
				{
					_layout.SlotTopperContent = this;
				}
			}
		}

		/// <summary>
		/// String Content UniqueID for use when there is no meter data or if configuration settings in Enterprise prevent us from using the progressive meter data.
		/// </summary>
		[ExternalProperty("property_alternateContent")]
		public virtual string AlternateContentUniqueId
		{
			get
			{
				// The alternate content is stored as a content reference named "Alternate".
				// Guid.Empty means none is set and is returned as null.
				Guid alternateContentId = FindContent("Alternate");
				return (alternateContentId == Guid.Empty) ? null : alternateContentId.ToString();
			}
			set
			{
				// An empty-Guid string counts as null. A non-empty value that is not a valid Guid
				// throws from the Guid constructor.
				string alternateContentId = (value == Guid.Empty.ToString()) ? null : value;
				// The comparison skips SetContent when nothing changed. An empty string and null
				// both end up as Guid.Empty.
				if (alternateContentId != AlternateContentUniqueId)
				{
					SetContent("Alternate", (string.IsNullOrEmpty(alternateContentId)) ? Guid.Empty : new Guid(alternateContentId), "Alternate content");
				}
			}
		}

		/// <summary>
		/// An alias of AlternateContentUniqueId. It is ignored by XML so the value is serialized
		/// only once.
		/// </summary>
		[XmlIgnore()]
		public virtual string FallbackContentUniqueId
		{
			get
			{
				return this.AlternateContentUniqueId;
			}
			set
			{
				this.AlternateContentUniqueId = value;
			}
		}

		/// <summary>
		/// Source image to read where the jackpots will be displayed and from what direction the digit will grow to (left to right, top to bottom, etc.).
		/// </summary>
		[ExternalProperty("property_meterLocation", ExternalPropertyAttribute.TabType.General, true)]
		public virtual DynamicUrl MeterUrl
		{
			get
			{
				return _meterUrl;
			}
			set
			{
				ProcessChange(ref _meterUrl, value, "Meter", Changed);
			}
		}

		/// <summary>
		/// The font bitmap with the placement of the digits, dots, commas, and other symbols (in a mask format to recognize where black begins and ends).
		/// </summary>
		[ExternalProperty("property_bitmapFontLocation", ExternalPropertyAttribute.TabType.General)]
		public virtual DynamicUrl BitmapFontLocation
		{
			get
			{
				return _bitmapFontLocation;
			}
			set
			{
				// The font is always deployed by copying the source, whatever behavior the
				// caller's DynamicUrl carried. Note that this changes the passed-in object.
				if (value != null)
					value.DeploymentBehavior = DeploymentBehavior.CopySource;

				ProcessChange(ref _bitmapFontLocation, value, "Bitmap font", Changed);
			}
		}

		/// <summary>
		/// Determines whether to respond to play actions or click behaviors from the playing content.
		/// </summary>
		public virtual bool ForwardPlayBehaviors
		{
			get
			{
				return _forwardPlayBehaviors;
			}
			set
			{
				ProcessChange(ref _forwardPlayBehaviors, value, "Forward play behaviors");
			}
		}

		/// <summary>
		/// Determines whether to respond to actions or click behaviors from the playing standard content.
		/// </summary>
		[XmlIgnore()]
		public virtual bool ForwardFallbackPlayBehaviors
		{
			get
			{
				return ForwardPlayBehaviors;
			}
			set
			{
				ForwardPlayBehaviors = value;
			}
		}

		/// <summary>
		/// Not serialized. StaleMeterTimeoutTicks carries the value in XML.
		/// </summary>
		[ExternalProperty("property_staleMeterTimeout")]
		[XmlIgnore()]
		public virtual TimeSpan StaleMeterTimeout
		{
			get
			{
				return TimeSpan.FromTicks(StaleMeterTimeoutTicks);
			}
			set
			{
				// Duration() drops the sign, so -30s is stored as 30s of ticks.
				StaleMeterTimeoutTicks = value.Duration().Ticks;
			}
		}

		/// <summary>
		/// Time to wait before displaying the alternate content if no meter data is received.
		/// </summary>
		public virtual long StaleMeterTimeoutTicks
		{
			get
			{
				return _staleMeterTimeoutTicks;
			}
			set
			{
				ProcessChange(ref _staleMeterTimeoutTicks, value, "Stale meter timeout");
			}
		}

		[XmlElement("ExtrapolationAlgorithm")]
		public virtual string SerializableExtrapolationAlgorithm
		{
			get
			{
				return ExtrapolationAlgorithm.ToString();
			}
			set
			{
				// Unparseable text falls back to LinearOptimistic.
				_extrapolationAlgorithm = EnumUtils.Convert(this, value, ProgressiveMeterExtrapolationAlgorithm.LinearOptimistic);
			}
		}

		[XmlIgnore()]
		public virtual ProgressiveMeterExtrapolationAlgorithm ExtrapolationAlgorithm
		{
			get
			{
				return _extrapolationAlgorithm;
			}
			set
			{
				ProcessChange(ref _extrapolationAlgorithm, value, "Extrapolation algorithm");
			}
		}
		#endregion

		#region Additional XML Mappings
		/// <summary>
		/// Built from the click behaviors of every progressive meter and then every header item. A
		/// new list is returned on each read, so adding to it changes nothing. Reading it also
		/// creates the layout if none exists.
		/// </summary>
		public override IEnumerable<InteractiveClickBehavior> ClickBehaviors
		{
			get
			{
				var behaviors = new List<InteractiveClickBehavior>();

				foreach (var progMeter in this.Layout.Progressives)
				{
					behaviors.AddRange(progMeter.ClickBehaviors);
				}

				foreach (var p in this.Layout.HeaderItemData)
				{
					behaviors.AddRange(p.ClickBehaviors);
				}

				return behaviors;
			}
		}
		#endregion

		#region Undoable Methods

		/// <summary>
		/// This override will capture version data for both the SlotTopperContent AND SlotTopperLayout when this method is invoked.
		/// </summary>
		/// <returns></returns>
		public override IDictionary<Guid, int> GetDatabaseVersionData()
		{
			//capture the version associated with this level
			var versionData = base.GetDatabaseVersionData();

			//capture the version associated with SlotTopperLayout
			//SlotTopperLayout needs a 'Guid.Empty' ID since it isn't a standalone Content and is therefore un-named
			if (_layout != null)
			{
				// The layout shares this content's version map under the Guid.Empty key.
				// SetRowVersion reads the version back from that same key.
				versionData[Guid.Empty] = _layout.RowVersion;
			}
			
			return versionData;
		}

		/// <summary>
		/// This override dispurses the version data either to SlotTopperContent or SlotTopperLayout when this method is invoked.
		/// </summary>
		/// <param name="versionData"></param>
		public override void SetRowVersion(IDictionary<Guid, int> versionData)
		{
			//Dispurse the version data to the SlotTopper
			base.SetRowVersion(versionData);
			
			//Dispurse the version data to the SlotTopperLayout
			//We can retreive the SlotTopperContent.SlotTopperLayout version data by searching for an ID of Guid.Empty
			int slotTopperLayoutVersion;
			// The version is stored under Guid.Empty but re-keyed to the layout's own UniqueId
			// before being passed on. Without a layout, or without that key, the layout is left
			// untouched.
			if (_layout != null && versionData.TryGetValue(Guid.Empty, out slotTopperLayoutVersion))
			{
				Dictionary<Guid, int> layoutVersionData = new Dictionary<Guid, int>();
				layoutVersionData.Add(_layout.UniqueId, slotTopperLayoutVersion);
				_layout.SetRowVersion(layoutVersionData);
			}
		}
		#endregion

		#region Data Export Methods
		/// <summary>
		/// Item to assign within the SlotTopper
		/// </summary>
		/// <param name="source">SlotTopperContent that will have it's properties copied to the destination SlotTopper.SlotTopperContent</param>
		public override void Assign(object source)
		{
			//Make sure the object being assigned to isn't the object being assigned from
			if (this != source)
			{
				//Make sure The Underlying Type was copied.
				base.Assign(source);
				//cast source as an SlotTopper.SlotTopperContent
				SlotTopperContent slotTopperContentSource = (SlotTopperContent)source;

				// When cloning, the URLs and layout are deep-copied. Otherwise the same instances
				// are shared with the source. Assigning Layout re-parents it to this content, so a
				// shared layout is taken from the source.
				MeterUrl = (Cloning) ? this.Clone<DynamicUrl>(slotTopperContentSource.MeterUrl) : slotTopperContentSource.MeterUrl;
				BitmapFontLocation = (Cloning) ? this.Clone<DynamicUrl>(slotTopperContentSource.BitmapFontLocation) : slotTopperContentSource.BitmapFontLocation;
				Layout = (Cloning) ? this.Clone<SlotTopperLayout>(slotTopperContentSource.Layout) : slotTopperContentSource.Layout;
				// Going through StaleMeterTimeout round-trips the ticks. The value is already
				// non-negative, so it is unchanged.
				StaleMeterTimeout = slotTopperContentSource.StaleMeterTimeout;
				// The Guid string is re-parsed here, which sets the "Alternate" content reference
				// on this instance.
				AlternateContentUniqueId = slotTopperContentSource.AlternateContentUniqueId;
				ForwardPlayBehaviors = slotTopperContentSource.ForwardPlayBehaviors;
				Justify = slotTopperContentSource.Justify;
				DisplayCurrencySymbol = slotTopperContentSource.DisplayCurrencySymbol;
				DisplayFractionals = slotTopperContentSource.DisplayFractionals;
				IncrementFractionals = slotTopperContentSource.IncrementFractionals;
				DisplaySeparators = slotTopperContentSource.DisplaySeparators;
				OdometerType = slotTopperContentSource.OdometerType;
				OptimumDigits = slotTopperContentSource.OptimumDigits;
				SnapThreshold = slotTopperContentSource.SnapThreshold;
				TrailingCurrencySymbol = slotTopperContentSource.TrailingCurrencySymbol;
				ExtrapolationAlgorithm = slotTopperContentSource.ExtrapolationAlgorithm;
			}
		}
		#endregion

		#region SlotTopperContent AMXDC1 progressive data accessors
		/// <summary>
		/// This method retrieves a ProgressiveJackpot instance with it's hash of jackpots for a given data source.
		/// </summary>
		/// <param name="dataSourceKey"></param>
		/// <returns></returns>
		public virtual ProgressiveJackpots GetProgressiveFileData(string dataSourceKey)
		{
			lock (_progressiveDictionaryLock)
			{
				ProgressiveJackpots progressiveJackpots;
				// Keys are upper-cased for every lookup. A null key throws NullReferenceException,
				// and a missing key returns null.
				_fileBasedProgressiveData.TryGetValue(dataSourceKey.ToUpper(), out progressiveJackpots);
				return progressiveJackpots;
			}
		}

		/// <summary>
		/// This method allows us to add and/or update a jackpot mask and related jackpot hashtable
		/// </summary>
		/// <param name="dataSourceKey"></param>
		/// <param name="newJackpotData"></param>
		/// <returns></returns>
		public virtual bool AddUpdateProgressiveFileData(string dataSourceKey, ProgressiveJackpots newJackpotData)
		{
			try
			{
				lock (_progressiveDictionaryLock)
				{
					ProgressiveJackpots currentJackpotData;
					if (_fileBasedProgressiveData.TryGetValue(dataSourceKey.ToUpper(), out currentJackpotData))
					{
						// A newer entry is kept. Data with an equal or older RetrievalTime is
						// ignored, yet the method still returns true.
						if (currentJackpotData.RetrievalTime < newJackpotData.RetrievalTime)
						{
							_fileBasedProgressiveData[dataSourceKey.ToUpper()] = newJackpotData;
						}
					}
					else
					{
						_fileBasedProgressiveData.Add(dataSourceKey.ToUpper(), newJackpotData);
					}
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Clears out the jackpot stored in our dictionary given the key to use
		/// </summary>
		/// <param name="dataSourceKey"></param>
		/// <returns></returns>
		public virtual bool RemoveProgressiveFileData(string dataSourceKey)
		{
			lock (_progressiveDictionaryLock)
			{
				ProgressiveJackpots currentJackpotData;
				// Returns false when the key is absent. A null key throws here, because this
				// method does not catch.
				if (_fileBasedProgressiveData.TryGetValue(dataSourceKey.ToUpper(), out currentJackpotData))
				{
					_fileBasedProgressiveData.Remove(dataSourceKey.ToUpper());
					return true;
				}
				return false;
			}
		}
		#endregion
		#region IUpdatable Members

		public override ICollection<DynamicUrl> Urls
		{
			get
			{
				// Adds to whatever collection the base returns. Null URLs are skipped.
				var urls = base.Urls;
				if (MeterUrl != null)
					urls.Add(MeterUrl);
				if (BitmapFontLocation != null)
					urls.Add(BitmapFontLocation);
				return urls;
			}
		}

		#endregion

		#region Parent/Child Methods

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				var deps = new List<ILevel>(base.DependentPersistentItems);
				// Reading Layout creates it if needed, so the layout is always listed as a
				// dependency.
				if (Layout != null)
					deps.Add(Layout);
				if (MeterUrl != null)
					deps.Add(MeterUrl);
				if (BitmapFontLocation != null)
					deps.Add(BitmapFontLocation);
				return deps;
			}
		}

		#endregion
	}

	#region SlotTopperLayout

	/// <summary>
	/// The display layout owned by one SlotTopperContent: the background, the progressive meters
	/// and the header items. Its version data travels under the Guid.Empty key of the parent.
	/// </summary>
	[Serializable()]
	public class SlotTopperLayout : BaseLevel
	{

		private DynamicUrl _background = new DynamicUrl(DeploymentBehavior.CopySource);
		private IList<ProgressiveMeterData> _progressives = new List<ProgressiveMeterData>();
		private IList<FreeFormItemData> _headerItemData = new List<FreeFormItemData>();

		#region Public Properties

		public override Guid UniqueId
		{
			get
			{
				return (base.UniqueId);
			}
			set
			{
				base.UniqueId = value;
			}
		}

		/// <summary>
		/// reference to the parent layout container
		/// </summary>
		[XmlIgnore()]
		public virtual SlotTopperContent SlotTopperContent
		{
			get
			{
				return (_slotTopperContent);
			}
			set
			{
				_slotTopperContent = value;
			}
		}
		private SlotTopperContent _slotTopperContent;

		[XmlArray("Progressives")]
		public virtual ProgressiveMeterData[] SerializableProgressives
		{
			get
			{
				// Arrays copy the lists for XmlSerializer. The setter replaces the contents
				// through ProcessListChange, and a null array throws in the List constructor.
				return new List<ProgressiveMeterData>(this.Progressives).ToArray();
			}
			set
			{
				this.Progressives = new List<ProgressiveMeterData>(value);
			}
		}

		/// <summary>
		/// All the progressive meters assigned to this slotTopper
		/// </summary>
		[XmlIgnore()]
		public virtual IEnumerable<ProgressiveMeterData> Progressives
		{
			get
			{
				return (_progressives);
			}
			// ProcessListChange updates the existing list instance in place, so the field
			// reference never changes.
			protected internal set
			{
				ProcessListChange<ProgressiveMeterData>(_progressives, value);
			}
		}

		/// <summary>
		/// Add a ProgressiveMeter object reference to this slotTopper (at the end)
		/// </summary>
		/// <param name="data"></param>
		public virtual void AddProgressiveMeter(ProgressiveMeterData data)
		{
			AddProgressiveMeter(_progressives.Count, data);
		}

		/// <summary>
		/// Add a ProgressiveMeter object reference to this slotTopper (at the specified index)
		/// </summary>
		/// <param name="index"></param>
		/// <param name="data"></param>
		public virtual void AddProgressiveMeter(int index, ProgressiveMeterData data)
		{
			// Duplicates are ignored without notice. An index past Count throws
			// ArgumentOutOfRangeException from Insert.
			if (!_progressives.Contains(data))
			{
				_progressives.Insert(index, data);
				MarkChanged("Progressives");
			}
		}

		/// <summary>
		/// The background image for this slotTopper
		/// </summary>
		[ExternalProperty("property_backgroundLocation")]
		public virtual DynamicUrl Background
		{
			get
			{
				return _background;
			}
			set
			{
				this.ProcessChange(ref _background, value, "Background image", Changed);
			}
		}

		[XmlArray("HeaderItemData")]
		public virtual FreeFormItemData[] SerializableHeaderItemData
		{
			get
			{
				return new List<FreeFormItemData>(this.HeaderItemData).ToArray();
			}
			set
			{
				this.HeaderItemData = new List<FreeFormItemData>(value);
			}
		}
		[XmlIgnore()]
		public virtual IEnumerable<FreeFormItemData> HeaderItemData
		{
			get
			{
				return (_headerItemData);
			}
			protected internal set
			{
				ProcessListChange<FreeFormItemData>(_headerItemData, value);
			}
		}
		public virtual void AddHeaderItemData(FreeFormItemData data)
		{
			AddHeaderItemData(_headerItemData.Count, data);
		}
		public virtual void AddHeaderItemData(int index, FreeFormItemData data)
		{
			// Duplicates are ignored, the same rule as for progressive meters.
			if (!_headerItemData.Contains(data))
			{
				_headerItemData.Insert(index, data);
				MarkChanged("Header item data");
			}
		}

		#endregion

		#region Overridden Methods

		public override string ToString()
		{
			// For example, one meter gives "Layout: 1 meter", and zero or three give "Layout: 0
			// meters" or "Layout: 3 meters".
			string suffix = (_progressives.Count == 1) ? "meter" : "meters";
			return ("Layout: " + _progressives.Count + " " + suffix);
		}


		#endregion

		#region IUpdatable Members

		public override ICollection<DynamicUrl> Urls
		{
			get
			{
				var urls = base.Urls;
				if (Background != null)
					urls.Add(Background);
				return urls;
			}
		}

		#endregion

		#region Parent/Child Methods

		/// <summary>
		/// Item to assign within the SlotTopper
		/// </summary>
		/// <param name="source">SlotTopper.SlotTopperLayout that will have it's properties copied to the destination SlotTopper.SlotTopperLayout</param>
		public override void Assign(object source)
		{
			//Make sure the object being assigned to isn't the object being assigned from
			if (this != source)
			{
				//Make sure The Underlying Type was copied.
				base.Assign(source);
				//cast source as an SlotTopper.SlotTopperLayout
				SlotTopperLayout slotTopperLayoutSource = (SlotTopperLayout)source;

				// Without cloning, the source's enumerables are passed straight through to
				// ProcessListChange.
				Progressives = (Cloning) ? this.CloneEnumerable<ProgressiveMeterData>(slotTopperLayoutSource.Progressives) : slotTopperLayoutSource.Progressives;
				Background = (Cloning) ? this.Clone(slotTopperLayoutSource.Background) : slotTopperLayoutSource.Background;
				HeaderItemData = (Cloning) ? this.CloneEnumerable<FreeFormItemData>(slotTopperLayoutSource.HeaderItemData) : slotTopperLayoutSource.HeaderItemData;
			}
		}

		/// <summary>
		///  list any children data that we care about
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				var deps = new List<ILevel>(base.DependentPersistentItems);
				if (Background != null)
					deps.Add(Background);
				deps.AddRange(HeaderItemData);
				deps.AddRange(Progressives);
				return deps;
			}
		}

		#endregion

	}
	#endregion
}
