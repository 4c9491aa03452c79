using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Content that represents a digital clock.
    /// </summary>
    public class ClockContent : InteractiveContent
    {
        /// <summary>
        /// Backing field that holds the outer data.
        /// </summary>
        protected ClockLayout _layout = null;

        /// <summary>
        /// Gets or sets the URL of the content. Passes through to the base class.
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

        /// <summary>
        /// Gets or sets the amount of time the interaction should idle after the field data
        /// updates to allow the user to review the current status.
        /// </summary>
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

        /// <summary>
        /// Provides access to the free form layout that represents this clock.
        /// The setter is used to assign the layout during save and load procedures.
        /// </summary>
        [ExternalProperty("property_layout")]
        public virtual ClockLayout Layout 
        {
            get 
            {
                // Created lazily and linked back to this clock so the layout always knows its
                // owner.
                if (_layout == null)
                {
                    _layout = new ClockLayout{
                        ClockContent = this
                    };
                }
                return _layout; 
            }
            set
            {
                ProcessAssociationChange(ref _layout, value, "Layout");
                // The back-link is reset after each assignment, including shared layouts when not
                // cloning.
                if (_layout != null)
                {
                    _layout.ClockContent = this;
                }
            }
        }

        /// <summary>
        /// Gets the collection of interaction events that control navigation.
        /// Collects the behaviors of every item in the layout.
        /// Clients should perform additional edits and validations.
        /// </summary>
        public override IEnumerable<InteractiveClickBehavior> ClickBehaviors
        {
            get
            {
                List<InteractiveClickBehavior> result = new List<InteractiveClickBehavior>();
                foreach (FreeFormItemData item in Layout.ItemData)
                {
                    result.AddRange(item.ClickBehaviors);
                }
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

            ClockContent clockSource = (ClockContent)source;

            // This object's setter handles the assignment of the parent property.
            Layout = Cloning ? this.Clone(clockSource.Layout) : clockSource.Layout;

            // Goes through the validating setter, so a source holding 0 or less would throw.
            Resolution = clockSource.Resolution;
        }

        /// <summary>
        /// Gets or sets the resolution of the clock in milliseconds
        /// </summary>
        public virtual Int32 Resolution
        {
            get { return _resolution; }
            set
            {
                // Zero or negative would not give a usable tick interval.
                if (value <= 0)
                {
                    throw new ArgumentException("Resolution must be positive, not " + value);
                }
                ProcessChange(ref _resolution, value, "Resolution");
            }
        }
        
        /// <summary>
        /// Gets or sets the resolution type in milliseconds
        /// </summary>
        [ExternalProperty("property_resolution")]
        [XmlIgnore]
        public virtual ClockResolution ResolutionType 
        {
            // Cast without checking, so a value with no matching ClockResolution member still
            // comes back as that number.
            get { return (ClockResolution)_resolution; }
            set { Resolution = (Int32)value; }
        }
        
        // The backing field for Resolution
        private Int32 _resolution = 60000;

        /// <summary>
        /// Provides a list of the Guid to RowVersion value for each persistent item in this object.
        /// </summary>
        /// <returns>The dictionary</returns>
        public override IDictionary<Guid, int> GetDatabaseVersionData()
        {
            IDictionary<Guid, int> result = base.GetDatabaseVersionData();
            if (_layout != null)
            {
                // Need to capture the old persistence id for the clock layout
                result[Guid.Empty] = _layout.RowVersion;
            }
            return result;
        }

        /// <summary>
        /// Overriden to fix-up the RowVersion number that was changed by the DbUpdater
        /// </summary>
        /// <param name="versionData">id to RowVersion mapping</param>
        public override void SetRowVersion(IDictionary<Guid, int> versionData)
        {
            base.SetRowVersion(versionData);
            // The layout's version is stored under Guid.Empty, see GetDatabaseVersionData above.
            Int32 version;
            // Moves the version from the Guid.Empty slot back onto the layout's real id.
            if (_layout != null && versionData.TryGetValue(Guid.Empty, out version))
            {
                Dictionary<Guid, Int32> nsVersionData = new Dictionary<Guid, Int32>();
                nsVersionData.Add(_layout.UniqueId, version); // Re-apply the real clock layout id
                _layout.SetRowVersion(nsVersionData);
            }
        }

        /// <summary>
        /// Gets the list of dependent persistent items.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> result = new List<ILevel>(base.DependentPersistentItems);

                // Note that in this case we don't need adding the child nodes
                // because Layout.DependentPersistentItems will include itself.
                if (Layout != null)
                {
                    result.Add(Layout);
                }
                return result;
            }
        }
    }
}
