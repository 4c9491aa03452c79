using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Attribute to label the exposure of an external property value and its initialization.
    /// NameKey is the key to the resource file to obtain the name of the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class ExternalPropertyAttribute : Attribute
    {
        #region Grouping Constants
        /// <summary>
        /// Determines where the referenced field falls in the list of fields on the level's custom tab.
        /// </summary>
        public enum TabType
        {
            /// <summary>
            /// Indicates the field belongs in the general tab
            /// </summary>
            General,

            /// <summary>
            /// Indicates the field belongs in the caching tab
            /// </summary>
            Caching,
            
            /// <summary>
            /// Indicates the field belongs in the advanced tab
            /// </summary>
            Advanced
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Readonly fields: an attribute's settings are fixed once constructed.
        /// </summary>
        private readonly string _nameKey;
        private readonly bool _required;
        private readonly bool _readOnly;
        private readonly string _group;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructs a behavior descriptor for an external service business value.
        /// </summary>
        /// <param name="nameKey">Key to obtain the display name of the property from the
        /// LevelEditor localization resource file</param>
        public ExternalPropertyAttribute(String nameKey) : this(nameKey, TabType.General)
        {
        }

        /// <summary>
        /// Constructs a behavior descriptor for an external service business value.
        /// </summary>
        /// <param name="orderPriority">An optional priority that is used to dictate the default displayed sorting order</param>
        public ExternalPropertyAttribute(Int32 orderPriority) : this(null, TabType.General, orderPriority)
        {
        }

        /// <summary>
        /// Constructs a behavior descriptor for an external service business value.
        /// </summary>
        /// <param name="nameKey">Key to obtain the display name of the property from the
        /// LevelEditor localization resource file</param>
        /// <param name="tab">The display tab to assign this property to</param>
        public ExternalPropertyAttribute(String nameKey, TabType tab) : this(nameKey, tab, 100)
        {
        }

        /// <summary>
        /// Constructs a behavior descriptor for an external service business value.
        /// </summary>
        /// <param name="nameKey">Key to obtain the display name of the property from the
        /// LevelEditor localization resource file</param>
        /// <param name="tab">The display tab to assign this property to</param>
        /// <param name="required">The display must treat this value as required</param>
        public ExternalPropertyAttribute(String nameKey, TabType tab, Boolean required) : this(nameKey, tab, required, 100, String.Empty, false, false, false)
        {
        }
        
        /// <summary>
        /// Constructs a behavior descriptor for an external service business value.
        /// </summary>
        /// <param name="nameKey">Key to obtain the display name of the property from the
        /// LevelEditor localization resource file</param>
        /// <param name="orderPriority">An optional priority that is used to dictate the default displayed sorting order</param>
        public ExternalPropertyAttribute(String nameKey, Int32 orderPriority) : this(nameKey, TabType.General, orderPriority)
        {
        }

        /// <summary>
        /// Constructs a behavior descriptor for an external service business value.
        /// </summary>
        /// <param name="nameKey">Key to obtain the display name of the property from the
        /// LevelEditor localization resource file</param>
        /// <param name="tab">The display tab to assign this property to</param>
        /// <param name="orderPriority">An optional priority that is used to dictate the default displayed sorting order</param>
        public ExternalPropertyAttribute(String nameKey, TabType tab, Int32 orderPriority) : this(nameKey, tab, orderPriority, String.Empty)
        {
        }

        /// <summary>
        /// Constructs a behavior descriptor for an external service business value.
        /// </summary>
        /// <param name="nameKey">Key to obtain the display name of the property from the
        /// LevelEditor localization resource file</param>
        /// <param name="tab">The display tab to assign this property to</param>
        /// <param name="orderPriority">An optional priority that is used to dictate the default displayed sorting order</param>
        /// <param name="group">An optional group designation for sub-header display.</param>
        public ExternalPropertyAttribute(String nameKey, TabType tab, Int32 orderPriority, String group) : this(nameKey, tab, false, orderPriority, group, false, false, false)
        {
        }

        // Defaulting this to 100 here means that we don't have to specify it everywhere
        // and it means it tends to settle to the back of the sorted list.
        private readonly Int32 _orderPriority = 100;

        /// <summary>
        /// Constructs a behavior descriptor for an external service business value.
        /// </summary>
        /// <param name="nameKey">Key to obtain the display name of the property from the
        /// LevelEditor localization resource file</param>
        /// <param name="tab">The display tab to assign this property to</param>
        /// <param name="required">The display must treat this value as required</param>
        /// <param name="orderPriority">An optional priority that is used to dictate the default displayed sorting order</param>
        /// <param name="group">An optional group designation for sub-header display.</param>
        /// <param name="readOnly">Whether the property cannot be updated</param>
        /// <param name="isSensitive">Whether the property content is displayed masked</param>
        /// <param name="hasHelp">Whether the property has help</param>
        public ExternalPropertyAttribute(String nameKey, TabType tab = TabType.General, Boolean required = false, Int32 orderPriority = 100, String group = "", Boolean readOnly = false, Boolean isSensitive = false, Boolean hasHelp = false)
        {
            // Every constructor overload chains here, so this is the only place the fields are
            // set.
            _nameKey = nameKey;
            Tab = tab;
            _required = required;
            _orderPriority = orderPriority;
            _group = group;
            _readOnly = readOnly;
            IsSensitive = isSensitive;
            HasHelp = hasHelp;
        }

        /// <summary>
        /// The named form the levels call: popupText is the name key, tabType the tab, category the group,
        /// and the order priority comes from sequence, at or rank (whichever is given; 100 when none is).
        /// </summary>
        public ExternalPropertyAttribute(String popupText, TabType tabType = TabType.General, Int32 sequence = -1, String category = "",
            Int32 at = -1, Int32 rank = -1, Boolean readOnly = false, String mode = null, Boolean isCollectionEditor = false,
            Boolean include = true, Boolean durationFormat = false)
            : this(popupText, tabType, false, sequence >= 0 ? sequence : at >= 0 ? at : rank >= 0 ? rank : 100, category, readOnly)
        {
            Mode = mode;
            IsCollectionEditor = isCollectionEditor;
            Include = include;
            DurationFormat = durationFormat;
        }
        #endregion

        /// <summary>
        /// The editing mode the UI should use for the value (e.g. "text"), or null for the default.
        /// </summary>
        public virtual String Mode { get; }

        /// <summary>
        /// Whether the value is edited with a collection editor.
        /// </summary>
        public virtual Boolean IsCollectionEditor { get; }

        /// <summary>
        /// Whether the property is included in the list of fields shown.
        /// </summary>
        public virtual Boolean Include { get; } = true;

        /// <summary>
        /// Whether the value is shown as a duration.
        /// </summary>
        public virtual Boolean DurationFormat { get; }

        #region Properties
        /// <summary>
        /// Gets the name key for localization of the property display.
        /// </summary>
        public virtual String NameKey
        {
            get
            {
                return _nameKey;
            }
        }

        /// <summary>
        /// Gets and sets whether a null value should be ignored for display purposes.
        /// </summary>
        public virtual Boolean IgnoreNull { get; set; }

        /// <summary>
        /// Gets the required state of the property.
        /// </summary>
        public virtual Boolean Required
        {
            get
            {
                return _required;
            }
        }

        /// <summary>
        /// An indicator of whether the property can be updated.
        /// </summary>
        public virtual Boolean ReadOnly
        {
            get
            {
                return _readOnly;
            }
        }

        /// <summary>
        /// Describes where the UI should display this field on a list of fields, general or advanced.
        /// </summary>
        public virtual TabType Tab { get; }

        /// <summary>
        /// Identifies fields that contain sensitive content to be displayed masked at all times.
        /// </summary>
        public virtual Boolean IsSensitive { get; }
        
        /// <summary>
        /// Identifies fields that have help
        /// </summary>
        public virtual Boolean HasHelp { get; }

        /// <summary>
        /// Gets the group name for column header information
        /// </summary>
        public virtual string Group
        {
            get { return _group; }
        }

        /// <summary>
        /// Gets the custom order priority for UI display. Use a value 0 to 99 to force the sort above default. A 
        /// value of 101-9999 will sort fields at the bottom of the default list. A value greater than or equal to 
        /// 10000 will place the field at the top of the default sort.
        /// </summary>
        public virtual Int32 OrderPriority
        {
            get
            {
                return _orderPriority;
            }
        }
        #endregion
    }
}
