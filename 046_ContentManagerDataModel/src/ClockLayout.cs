using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Serializable definition of a clock layout for the ClockContent object.
    /// </summary>
    [Serializable]
    public class ClockLayout : BaseLevel
    {
        /// <summary>
        /// Holds the backing field to the ClockContent property.
        /// </summary>
        private ClockContent _clockContent = null;

        /// <summary>
        /// Provides strongly typed access to the often-used ClockContent property.
        /// Note: no protection in this set method to prevent a cycle.
        /// </summary>
        [XmlIgnore]
        public virtual ClockContent ClockContent
        {
            get { return _clockContent; }
            // Plain back-reference with no change tracking; it is not serialized.
            set { _clockContent = value; }
        }
        
        /// <summary>
        /// Performance patch - Overridden to avoid the url-encoding and decoding in the base class
        /// </summary>
        [XmlIgnore]
        public override String Name 
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Performance patch - Overridden to avoid the GUID to string conversion in the base class
        /// </summary>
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

        /// <summary>
        /// Backing field that holds the field data items for the child collection.
        /// </summary>
        protected IList<FreeFormItemData> _itemData = new List<FreeFormItemData>();

        /// <summary>
        /// Provides top-level access to the ItemData property to allow and XML serializer to
        /// control it as a child level without requiring the Active SQL Record machinery.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_itemData")]
        public virtual IEnumerable<FreeFormItemData> ItemData
        {
            get { return _itemData; }
            set 
            {
                ProcessListChange(_itemData, value, "Layout items");
            }
        }

        /// <summary>
        /// Provides top-level access to the ItemData property to allow and XML serializer to
        /// control it as a child level without requiring the Active SQL Record machinery.
        /// </summary>
        [XmlArray("ItemData")]
        public virtual FreeFormItemData[] SerializableItemData
        {
            get
            {
                List<FreeFormItemData> asList = new List<FreeFormItemData>(ItemData);
                return asList.ToArray();
            }
            set
            {
                // A null value makes the List constructor throw.
                ItemData = new List<FreeFormItemData>(value);
            }
        }

        /// <summary>
        /// The backing field for the Background property.
        /// </summary>
        DynamicUrl _background = new DynamicUrl(DeploymentBehavior.CopySource);

        /// <summary>
        /// Gets or sets a dynamic url that is the background image to use as part of a
        /// clock.
        /// </summary>
        [ExternalProperty("property_backgroundLocation")]
        public virtual DynamicUrl Background 
        {
            get { return _background; } 
            set { ProcessChange(ref _background, value, "Background"); }
        }

        /// <summary>
        /// Backing field for the BackColor property.
        /// </summary>
        Color _backColor = Color.Transparent;

        /// <summary>
        /// Gets or sets the background color of the clock.
        /// </summary>
        [XmlIgnore]
        public virtual Color BackColor 
        {
            get { return _backColor; }
            set { ProcessChange(ref _backColor, value, "Background color"); }
        }

        /// <summary>
        /// Gets or sets the background color as HTML text.
        /// </summary>
        [ExternalProperty("property_backgroundColor")]
        public virtual String BackColorHtml
        {
            get { return Forms.ColorToText(BackColor); }
            set
            {
                // Bypasses ProcessChange, so setting colour as text raises no change notification.
                _backColor = Forms.ColorFromText(value);
            }
        }

        /// <summary>
        /// Standard override to display the number of clock fields in this layout.
        /// </summary>
        /// <returns>Provides debug assistance.</returns>
        public override String ToString()
        {
            String single = (_itemData.Count == 1) ? "field" : "fields";
            return String.Format("Layout: {0} {1}", _itemData.Count, single);
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> result = new List<ILevel>(base.DependentPersistentItems);
                // Reading Background never yields null unless it was set to null.
                if (Background != null)
                {
                    result.Add(Background);
                }
                result.AddRange(ItemData);

                return result;
            }
        }

        /// <summary>
        /// Standard implementation of an object copy for non-null sources.
        /// Uses <see cref="BaseLevel.Assign"/> to copy the member variable
        /// data followed by the discrete property data of the object being cloned.
        /// </summary>
        /// <param name="source">The object to make a copy of</param>
        public override void Assign(Object source)
        {
            if (this == source) return; // No work needed.

            base.Assign(source);

            ClockLayout clockSrc = (ClockLayout)source;

            BackColor = clockSrc.BackColor;

            // The owner link is shared, not cloned, even when cloning.
            this.ClockContent = clockSrc.ClockContent;

            Background = Cloning ? this.Clone<DynamicUrl>(clockSrc.Background) : clockSrc.Background;

            // Items are cloned one by one only when cloning; otherwise the source's items are
            // reused.
            ItemData = Cloning ? this.CloneEnumerable(clockSrc.ItemData) : clockSrc.ItemData;
        }
    }
}
