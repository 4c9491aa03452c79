/*
 * Holds the settings of a weather content item. These cover where the location comes from (a zip
 * code, or the name of a variable holding one), the temperature unit, how many items to show and
 * an item index, an optional alternate content, and the owned WeatherConditionsLayout. Setters go
 * through ProcessChange, and the Layout setter also points the layout back at this object.
 * ClickBehaviors gathers the click behaviors of every field in the layout. GetDatabaseVersionData
 * and SetRowVersion carry the layout's row version through the content's dictionary under the
 * Guid.Empty key. Assign copies all of it from another instance and copies the layout when Cloning
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using ZalvaTro.Contracts;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class YahooWeatherContent : InteractiveContent, IZipCode, IUpdatable, IAlternateContentProvider
    {
        public enum TemperatureUnits
        {
            Fahrenheit = 0,
            Celsius,
        }

        /// <summary>
        /// Upper bound that the setters enforce for both Items and ItemIndex; the lower bound for
        /// both is 1.
        /// </summary>
        public const int MaxItems = 6;

        private WeatherConditionsLayout _layout;
        private string _zipCode;
        private TemperatureUnits _temperatureUnit = TemperatureUnits.Fahrenheit;
        private string _zipCodeVariableName;
        /// <summary>
        /// Defaults of three items starting at index 1, both inside the 1 to MaxItems range.
        /// </summary>
        private int _items = 3;
        private int _itemIndex = 1;
        /// <summary>
        /// Has no access modifier, so it is private, like the other fields; it starts as true.
        /// </summary>
        bool _forwardPlayBehaviors = true;

        public YahooWeatherContent()
        {
        }

        /// <summary>
        /// Overridden only to add XmlIgnore, so the base DynamicUrl is not written to this
        /// content's XML; UpdateInterval and IdleTimerDuration below are overridden the same way.
        /// </summary>
        [XmlIgnore]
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

        [ExternalProperty("property_zipCode", ExternalPropertyAttribute.TabType.General)]
        public virtual string ZipCode
        {
            get
            {
                return _zipCode;
            }
            set
            {
                ProcessChange(ref _zipCode, value, "Zip code");
            }
        }

        [ExternalProperty("property_temperatureUnit")]
        [XmlIgnore]
        public virtual TemperatureUnits TemperatureUnit
        {
            get
            {
                return _temperatureUnit;
            }
            set
            {
                ProcessChange(ref _temperatureUnit, value, "Temperature unit");
            }
        }

        [XmlElement("TemperatureUnit")]
        public virtual string SerializableTemperatureUnit
        {
            get
            {
                return TemperatureUnit.ToString();
            }
            set
            {
                // Assigns the field directly and so bypasses ProcessChange; the enum is stored by
                // name, and Fahrenheit is the default handed to the conversion.
                _temperatureUnit = EnumUtils.Convert(this, value, TemperatureUnits.Fahrenheit);
            }
        }

        [ExternalProperty("property_zipCodeVariable")]
        public virtual string ZipCodeVariableName
        {
            get
            {
                return _zipCodeVariableName;
            }
            set
            {
                ProcessChange(ref _zipCodeVariableName, value, "Zip code variable");
            }
        }

        [ExternalProperty("property_items")]
        public virtual int Items
        {
            get
            {
                return _items;
            }
            set
            {
                // The check runs before ProcessChange, so a rejected value leaves _items as it
                // was. XmlSerializer also loads through this setter, so a saved value outside 1 to
                // 6, such as 0 or 7, throws during load.
                if (value < 1 || value > MaxItems)
                {
                    throw new ArgumentException(String.Format("Value of items to display cannot be less than {0} or greater than {1}.", 1, MaxItems), "value");
                }

                ProcessChange(ref _items, value, "Number of items");
            }
        }

        [ExternalProperty("property_itemIndex")]
        public virtual int ItemIndex
        {
            get
            {
                return _itemIndex;
            }
            set
            {
                // The index is checked only against MaxItems and not against Items, so an index of
                // 5 with Items at 3 passes.
                if (value < 1 || value > MaxItems)
                {
                    throw new ArgumentException(String.Format("Index value cannot be less than {0} or greater than {1}.", 1, MaxItems), "value");
                }

                ProcessChange(ref _itemIndex, value, "Item index");
            }
        }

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

        [XmlIgnore]
        public override TimeSpan DefaultDuration
        {
            get
            {
                // Fixed at 30 minutes, and there is no setter to change it.
                return TimeSpan.FromMinutes(30);
            }
        }

        [XmlIgnore]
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

        [ExternalProperty("property_layout")]
        public virtual WeatherConditionsLayout Layout
        {
            get
            {
                return _layout;
            }
            set
            {
                // After ProcessAssociationChange stores the new layout, a non-null layout gets
                // this object as its owner through its YahooWeatherContent property.
                ProcessAssociationChange(ref _layout, value, "Layout");

                if (_layout != null)
                {
                    _layout.YahooWeatherContent = this;
                }
            }
        }

        #region InteractiveContent overrides

        public override IEnumerable<InteractiveClickBehavior> ClickBehaviors
        {
            get
            {
                // Builds a new list on each call, in the order picture, day, description,
                // temperature, then header items; a null Layout gives an empty list.
                List<InteractiveClickBehavior> clickBehaviors = new List<InteractiveClickBehavior>();

                if (Layout != null)
                {
                    if (Layout.ConditionPictureFieldData != null)
                    {
                        clickBehaviors.AddRange(Layout.ConditionPictureFieldData.ClickBehaviors);
                    }
                    if (Layout.DayFieldData != null)
                    {
                        clickBehaviors.AddRange(Layout.DayFieldData.ClickBehaviors);
                    }
                    if (Layout.DescriptionFieldData != null)
                    {
                        clickBehaviors.AddRange(Layout.DescriptionFieldData.ClickBehaviors);
                    }
                    if (Layout.TemperatureFieldData != null)
                    {
                        clickBehaviors.AddRange(Layout.TemperatureFieldData.ClickBehaviors);
                    }

                    foreach (var itemData in Layout.HeaderItemData)
                    {
                        clickBehaviors.AddRange(itemData.ClickBehaviors);
                    }
                }

                return clickBehaviors;
            }
        }

        public override IDictionary<Guid, int> GetDatabaseVersionData()
        {
            IDictionary<Guid, int> rowVersions = base.GetDatabaseVersionData();

            if (_layout != null)
            {
                // Guid.Empty is the key for the layout's row version and overwrites any entry the
                // base put under that key.
                rowVersions[Guid.Empty] = _layout.RowVersion;
            }

            return rowVersions;
        }

        public override void SetRowVersion(IDictionary<Guid, int> versionData)
        {
            base.SetRowVersion(versionData);

            int rowVersion;
            // Reads that Guid.Empty entry back and hands the layout a one-entry dictionary keyed
            // by the layout's own UniqueId. For example, {Empty: 7} becomes {layout.UniqueId: 7}.
            // If there is no entry or no layout, the layout is left alone, while the base still
            // receives the whole dictionary.
            if (_layout != null && versionData.TryGetValue(Guid.Empty, out rowVersion))
            {
                var versionSet = new Dictionary<Guid, int> { { _layout.UniqueId, rowVersion } };
                _layout.SetRowVersion(versionSet);
            }
        }

        #endregion

        #region ILevel overrides

        /// <summary>
        /// Allow the specified item to assume the identity of this item.
        /// </summary>
        /// <param name="source">The item whose values to assume.</param>
        public override void Assign(object source)
        {
            // Assigning an object to itself does nothing; the base copy runs first, and then the
            // cast throws InvalidCastException for a source of any other type.
            if (this != source)
            {
                base.Assign(source);

                YahooWeatherContent origin = (YahooWeatherContent)source;

                ZipCode = origin.ZipCode;
                ZipCodeVariableName = origin.ZipCodeVariableName;
                // Copied through the setters, so Items and ItemIndex are checked against the 1 to
                // MaxItems range again.
                Items = origin.Items;
                ItemIndex = origin.ItemIndex;
                TemperatureUnit = origin.TemperatureUnit;
                AlternateContentUniqueId = origin.AlternateContentUniqueId;
                ForwardPlayBehaviors = origin.ForwardPlayBehaviors;
                // Layout is copied last. Without Cloning the layout object is shared, and the
                // Layout setter then points its YahooWeatherContent at this instance instead of
                // origin.
                Layout = Cloning ? this.Clone(origin.Layout) : origin.Layout;
            }
        }
        
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // The base list plus the layout when there is one.
                List<ILevel> items = new List<ILevel>(base.DependentPersistentItems);

                // Add nested items.
                if (Layout != null)
                {
                    items.Add(Layout);
                }

                return items;
            }
        }
        #endregion

        #region IAlternateContentProvider implementation

        [ExternalProperty("property_alternateContent", ExternalPropertyAttribute.TabType.General, false, 100, "alternate", false, false, false)]
        public virtual string AlternateContentUniqueId
        {
            get
            {
                // The alternate content is stored under the "Alternate" key through FindContent
                // and SetContent rather than in a field; Guid.Empty, meaning none, reads back as
                // null.
                Guid uniqueId = FindContent("Alternate");
                return (Guid.Empty == uniqueId ? null : uniqueId.ToString());
            }
            set
            {
                // The string form of Guid.Empty becomes null, and SetContent runs only when the
                // value differs from the current one. Null or an empty string clears the alternate
                // by passing Guid.Empty, and any other string must parse as a Guid, or the Guid
                // constructor throws FormatException.
                string newValue = (Guid.Empty.ToString() == value ? null : value);

                if (newValue != AlternateContentUniqueId)
                {
                    SetContent("Alternate", (String.IsNullOrEmpty(newValue) ? Guid.Empty : new Guid(newValue)), "Alternate content");
                }
            }
        }

        /// <summary>
        /// Another name for AlternateContentUniqueId, marked XmlIgnore so the value is stored only
        /// once.
        /// </summary>
        [XmlIgnore]
        public virtual string FallbackContentUniqueId
        {
            get
            {
                return AlternateContentUniqueId;
            }
            set
            {
                AlternateContentUniqueId = value;
            }
        }

        [ExternalProperty("property_forwardPlayBehaviors", ExternalPropertyAttribute.TabType.General, false, 110, "alternate", false, false, false)]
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
        /// Another name for ForwardPlayBehaviors, likewise left out of the XML.
        /// </summary>
        [XmlIgnore]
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

        #endregion
    }
}
