/*
 * Describes how a weather panel is laid out. It holds four positioned and formatted field slots
 * (day, condition picture, temperature, description), an optional header with extra free-form
 * items, and a horizontal or vertical panel arrangement. Most setters go through ProcessChange or
 * ProcessListChange from the base level. The Serializable* twins give XmlSerializer an array and a
 * string form, and the PanelArrangement twin writes its field directly. Assign copies every
 * setting from another layout, copying the nested field data when Cloning is set, and
 * DependentPersistentItems adds those nested items to the base list. CreateDefaultLayout builds a
 * ready-made layout with computed bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// A weather content object reaches this layout through its Layout property, and that setter
    /// fills in YahooWeatherContent here as the back-reference to the owner.
    /// </summary>
    [Serializable]
    public class WeatherConditionsLayout : BaseLevel
    {
        /// <summary>
        /// Saved to XML by member name through SerializablePanelArrangement, so renaming a member
        /// changes the stored form; Horizontal is the default handed to the conversion there.
        /// </summary>
        public enum Arrangement
        {
            Horizontal = 0,
            Vertical
        }

        /// <summary>
        /// Serves both as the starting HeaderHeight and as the height of the day and temperature
        /// fields built in CreateDefaultLayout.
        /// </summary>
        public const int DefaultHeaderHeight = 36;

        private YahooWeatherContent _yahooWeatherContent;
        private bool _showHeader;
        /// <summary>
        /// Header shading starts on while the header itself starts hidden, since _showHeader
        /// defaults to false.
        /// </summary>
        private bool _shadeHeader = true;
        private int _headerHeight = DefaultHeaderHeight;
        private Arrangement _panelArrangement;
        /// <summary>
        /// Each slot starts as an empty WeatherFieldData, so a new layout has no null fields; the
        /// setters still accept null, which is why DependentPersistentItems checks each one.
        /// </summary>
        protected WeatherFieldData _dayFieldData       = new WeatherFieldData();
        protected WeatherFieldData _conditionPictureFieldData = new WeatherFieldData();
        protected WeatherFieldData _temperatureFieldData  = new WeatherFieldData();
        protected WeatherFieldData _descriptionFieldData = new WeatherFieldData();

        /// <summary>
        /// Kept as a mutable list that the HeaderItemData setter passes to ProcessListChange as the
        /// target; callers only see it as IEnumerable.
        /// </summary>
        protected IList<FreeFormItemData> _headerItemData = new List<FreeFormItemData>();

        public WeatherConditionsLayout()
        {
        }

        /// <summary>
        /// XmlIgnore keeps the owner out of the layout's XML, so serializing the owner's Layout
        /// does not lead back to the owner again.
        /// </summary>
        [XmlIgnore]
        public virtual YahooWeatherContent YahooWeatherContent
        {
            get
            {
                return _yahooWeatherContent;
            }
            set
            {
                _yahooWeatherContent = value;
            }
        }

        public override Guid UniqueId
        {
            get
            {
                return base.UniqueId;
            }
            set
            {
                base.UniqueId = value;
            }
        }

        [ExternalProperty("property_showHeader")]
        public virtual bool ShowHeader
        {
            get
            {
                return _showHeader;
            }
            set
            {
                ProcessChange(ref _showHeader, value, "Show header");
            }
        }

        [ExternalProperty("property_shadeHeader")]
        public virtual bool ShadeHeader
        {
            get
            {
                return _shadeHeader;
            }
            set
            {
                ProcessChange(ref _shadeHeader, value, "Shade day header");
            }
        }

        [ExternalProperty("property_headerHeight")]
        public virtual int HeaderHeight
        {
            get
            {
                return _headerHeight;
            }
            set
            {
                ProcessChange(ref _headerHeight, value, "Header height");
            }
        }

        /// <summary>
        /// XmlSerializer cannot handle an interface-typed collection, so this property is ignored
        /// and SerializableHeaderItemData carries the items in XML instead.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_headerData")]
        public virtual IEnumerable<FreeFormItemData> HeaderItemData
        {
            get
            {
                return _headerItemData;
            }
            set
            {
                // The existing list and the new sequence go to ProcessListChange rather than the
                // field being replaced, so _headerItemData is never reassigned.
                ProcessListChange(_headerItemData, value, "Header item data");
            }
        }

        [XmlArray("HeaderItemData")]
        public virtual FreeFormItemData[] SerializableHeaderItemData
        {
            get
            {
                // Copies into a fresh array on each call, so editing the returned array does not
                // touch the layout.
                return new List<FreeFormItemData>(HeaderItemData).ToArray();
            }
            set
            {
                // A deserialized array is wrapped in a new list and sent through HeaderItemData,
                // so it takes the same change path as any other edit.
                HeaderItemData = new List<FreeFormItemData>(value);
            }
        }

        [ExternalProperty("property_dayFieldData")]
        public virtual WeatherFieldData DayFieldData
        {
            get
            {
                return _dayFieldData;
            }
            set
            {
                ProcessChange(ref _dayFieldData, value, "Day field data", Changed);
            }
        }

        [ExternalProperty("property_conditionPictureFieldData")]
        public virtual WeatherFieldData ConditionPictureFieldData
        {
            get
            {
                return _conditionPictureFieldData;
            }
            set
            {
                ProcessChange(ref _conditionPictureFieldData, value, "Condition picture field data", Changed);
            }
        }

        [ExternalProperty("property_temperatureFieldData")]
        public virtual WeatherFieldData TemperatureFieldData
        {
            get
            {
                return _temperatureFieldData;
            }
            set
            {
                ProcessChange(ref _temperatureFieldData, value, "Temperature field data", Changed);
            }
        }

        [ExternalProperty("property_descriptionFieldData")]
        public virtual WeatherFieldData DescriptionFieldData
        {
            get
            {
                return _descriptionFieldData;
            }
            set
            {
                ProcessChange(ref _descriptionFieldData, value, "Description field data", Changed);
            }
        }

        [ExternalProperty("property_panelArrangement")]
        [XmlIgnore]
        public virtual Arrangement PanelArrangement
        {
            get
            {
                return _panelArrangement;
            }
            set
            {
                ProcessChange(ref _panelArrangement, value, "Orientation");
            }
        }

        [XmlElement("PanelArrangement")]
        public virtual string SerializablePanelArrangement
        {
            get
            {
                return PanelArrangement.ToString();
            }
            set
            {
                // Assigns the field directly and so bypasses ProcessChange, unlike the
                // PanelArrangement setter that records an "Orientation" change.
                _panelArrangement = EnumUtils.Convert(this, value, Arrangement.Horizontal);
            }
        }

        public override string ToString()
        {
            // Shows only the four field slots; header settings, header items and arrangement are
            // left out.
            return String.Format("Layout: Day: {0} Image: {1} Temperature: {2} Description: {3}", new object[] {DayFieldData, ConditionPictureFieldData, TemperatureFieldData, DescriptionFieldData});
        }

        #region ILevel overrides

        /// <summary>
        /// Allow the specified item to assume the identity of this item.
        /// </summary>
        /// <param name="source">The item whose values to assume.</param>
        public override void Assign(object source)
        {
            // Assigning a layout to itself does nothing. base.Assign runs before the cast, so a
            // source that is not a WeatherConditionsLayout throws InvalidCastException only after
            // the base values are copied.
            if (this != source)
            {
                base.Assign(source);

                WeatherConditionsLayout origin = (WeatherConditionsLayout)source;
      
                // Values go through the public setters, so each copy takes the ProcessChange path;
                // YahooWeatherContent is not copied, so this layout keeps its own owner.
                this.ShowHeader                 = origin.ShowHeader;
                this.ShadeHeader                = origin.ShadeHeader;
                this.HeaderHeight               = origin.HeaderHeight;
                this.PanelArrangement           = origin.PanelArrangement;
                // With Cloning set, each field data and the header items are copied through Clone
                // or CloneEnumerable so the two layouts do not share them; otherwise both layouts
                // point to the same objects.
                this.DayFieldData               = Cloning ? this.Clone(origin.DayFieldData) : origin.DayFieldData;
                this.ConditionPictureFieldData  = Cloning ? this.Clone(origin.ConditionPictureFieldData) : origin.ConditionPictureFieldData;
                this.TemperatureFieldData       = Cloning ? this.Clone(origin.TemperatureFieldData) : origin.TemperatureFieldData;
                this.DescriptionFieldData       = Cloning ? this.Clone(origin.DescriptionFieldData) : origin.DescriptionFieldData;
                this.HeaderItemData             = Cloning ? this.CloneEnumerable(origin.HeaderItemData) : origin.HeaderItemData;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Starts from the base list, then adds the day, picture, temperature and
                // description slots in that order, skipping nulls, then every header item; with no
                // nulls and two header items the list grows by six.
                List<ILevel> items = new List<ILevel>(base.DependentPersistentItems);

                // Add nested items.
                if (DayFieldData != null)
                {
                    items.Add(DayFieldData);
                }
                if (ConditionPictureFieldData != null)
                {
                    items.Add(ConditionPictureFieldData);
                }
                if (TemperatureFieldData != null)
                {
                    items.Add(TemperatureFieldData);
                }
                if (DescriptionFieldData != null)
                {
                    items.Add(DescriptionFieldData);
                }
                items.AddRange(HeaderItemData);

                return items;
            }
        }

        #endregion

        /// <summary>
        /// Only Format and Bounds are set, so the header stays hidden, there are no header items
        /// and PanelArrangement stays Horizontal, the enum's zero value.
        /// </summary>
        public static WeatherConditionsLayout CreateDefaultLayout()
        {
            WeatherConditionsLayout layout = new WeatherConditionsLayout();

            layout.DayFieldData.Format = new TextFormat("Arial", 16.0f, ZalvaTro.Base.FontStyle.Regular, Color.White, ZalvaTro.Base.ContentAlignment.MiddleCenter);
            // The day field spans the full 238 width at the top and is DefaultHeaderHeight tall,
            // so its Bottom is 36.
            layout.DayFieldData.Bounds = new Rectangle(0, 0, 238, DefaultHeaderHeight);

            // The picture is a 52 by 52 square placed 3 below the day field, at (0, 39).
            layout.ConditionPictureFieldData.Bounds = new Rectangle(0, layout.DayFieldData.Bounds.Bottom + 3, 52, 52);

            layout.TemperatureFieldData.Format = new TextFormat("Arial", 18.0f, ZalvaTro.Base.FontStyle.Bold, Color.White, ZalvaTro.Base.ContentAlignment.MiddleLeft);
            // Worked: the picture's Right is 0 + 52 = 52, so x = 52 + 3 + 3 = 58 and w = 238 - 58
            // = 180, giving temperature and description one column from 58 to 238 to the right of
            // the picture.
            var x = layout.ConditionPictureFieldData.Bounds.Right + 3 + 3; // + 3 => 3 pixel padding
            var w = layout.DayFieldData.Bounds.Right - x;
            // The temperature field's top lines up with the picture's Y, and its height is
            // DefaultHeaderHeight.
            layout.TemperatureFieldData.Bounds = new Rectangle(x, (int)layout.ConditionPictureFieldData.Y, w, DefaultHeaderHeight); 

            layout.DescriptionFieldData.Format = new TextFormat("Arial", 16.0f, ZalvaTro.Base.FontStyle.Regular, Color.White, ZalvaTro.Base.ContentAlignment.MiddleLeft);
            // The description sits 3 below the temperature field's bottom, in the same column,
            // with a height of 72.
            layout.DescriptionFieldData.Bounds = new Rectangle(x, layout.TemperatureFieldData.Bounds.Bottom + 3, w, 72);

            return layout;
        }
    }

    /// <summary>
    /// Adds no state of its own; Equals and GetHashCode both defer to FreeFormItemData, so the pair
    /// stays consistent.
    /// </summary>
    [Serializable]
    public class WeatherFieldData : FreeFormItemData
    {
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
