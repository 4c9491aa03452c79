using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using static Logging;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Summary description for ClickBehavior;
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PlayContentClickBehavior))]
    [XmlInclude(typeof(ListClickBehavior))]
    [XmlInclude(typeof(PopupListClickBehavior))]
    [XmlInclude(typeof(PopupDirectoryListClickBehavior))]
    [XmlInclude(typeof(KeyboardEventBehavior))]
    [XmlInclude(typeof(PlayerCommandBehavior))]
    [XmlInclude(typeof(ExecuteScriptBehavior))]
    [XmlInclude(typeof(RestartClickBehavior))]
    public abstract class InteractiveClickBehavior : BaseLevel, ICompanyItem
    {
        #region Private Members

        /// <summary>
        /// Never null after construction: the Arguments setter swaps a null value for an empty
        /// container, so Equals and DependentPersistentItems can rely on it.
        /// </summary>
        private QueryContainer _arguments = new QueryContainer();
        private Nullable<Guid> _companyId;
        private BooleanValue _condition;
        private GestureType _gesture;
        private GestureDirection _gestureDirection;

        #endregion

        #region CTORs

        protected InteractiveClickBehavior()
        {
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Allows for scheduled content levels to adjust their references when copying from one playlist to another. Returns true if adjustment
        /// was successful; false if it was not and the item should not be copied.
        /// </summary>
        public abstract bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, 
                                              Playlist sourcePlaylist, Playlist targetPlaylist);
        /// <summary>
        /// Gives the InteractiveContent a chance to delete any references it has to the passed in content. If the
        /// references should no longer be valid, the function should return false. If it should be treated as a reference
        /// change and not removal, it should change the reference and return true.
        /// </summary>
        public abstract bool DeleteContent(string contentId);

        /// <summary>
        /// Textual representation of this behavior.
        /// </summary>
        public abstract string ToString(IDataLookupHelper dataHelper);

        /// <summary>
        /// Textual representation of this behavior that differs from the normal represenstation returned from
        /// ToString(). This is used by objects that can get a textual representation from a non-context specific object.
        /// </summary>
        public abstract string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem);

        #endregion

        /// <summary>
        /// Initialize theis content with default values.
        /// </summary>
        public virtual void InitializeDefault(ScheduledContent schContent)
        {
        }

        #region Public Properties

        /// <summary>
        /// Hidden from XML serialization; behaviors are saved without their name.
        /// </summary>
        [XmlIgnore]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        /// <summary>
        /// Returns a clone of the source address, or the source itself as null when it is null.
        /// Returns null when the address points to a template that is neither known to the lookup
        /// helper nor a scheduled template in the source playlist; callers treat null as "do not
        /// copy".
        /// </summary>
        public virtual ContentAddress CreateAdjustedAddress(IDataLookupHelper dataHelper, Playlist sourcePlaylist, ContentAddress sourceAddress)
		{
			ContentAddress adjustedAddress = null;
			if (sourceAddress != null) {
			    adjustedAddress = (ContentAddress) sourceAddress.Clone();
				// An address with no template id is copied unchanged.
				if (!String.IsNullOrEmpty(sourceAddress.TemplateId)) {
					// Throws FormatException if TemplateId is not a valid Guid string.
					Guid templateId = new Guid(sourceAddress.TemplateId);
					// A template the lookup helper already knows needs no remapping; only
					// scheduled template ids local to the source playlist are rewritten.
					if (dataHelper.FindTemplate(templateId) == null) {
						if (sourcePlaylist.FindScheduledContent(templateId) is ScheduledFormatTemplate) {
							Guid targetId = Guid.Empty;
							int targetIndex = 0;
							// Maps the playlist-scoped scheduled id to the global template id plus
							// the index of that occurrence, so the target playlist can resolve it.
							ScheduledContent.FromScheduledIdToGlobalId(sourcePlaylist.ScheduledItems, templateId, out targetId, out targetIndex);

							adjustedAddress.TemplateId = targetId.ToString();
							adjustedAddress.TemplateIndex = targetIndex;
						} else {
							return null;
						}
					}
				}
			}
			return adjustedAddress;
		}

        /// <summary>
        /// Parameters can be used to define what should be passed between scenes
        /// </summary>
        [ExternalProperty("property_parameters")]
        public virtual QueryContainer Arguments
        {
            get
            {
                return _arguments;
            }
            set
            {
                // A null value is stored as an empty container, so Arguments is never null through
                // this setter.
                ProcessChange(ref _arguments, value ?? new QueryContainer(), "Parameters");
            }
        }

		[ExternalProperty("property_condition")]
		public virtual BooleanValue Condition {
			get {
				return _condition;
			}
			set {
				ProcessChange( ref _condition, value, "Condition" );
			}
		}

        /// <summary>
        /// The select parameters to run the selected command on
        /// </summary>
        [ExternalProperty("property_gesture")]
        [XmlIgnore]
		public virtual GestureType Gesture {
			get {
				return _gesture;
			}
			set {
				ProcessChange( ref _gesture, value, "Gesture" );
			}
		}

    	/// <summary>
    	/// Gesture is saved as its enum name; an unreadable value falls back to Touch when loaded.
    	/// </summary>
    	[XmlElement("Gesture")]
		public virtual string SerializableGesture {
			get {
				return _gesture.ToString();
			}
			set {
				// Writes the field directly, so loading from XML raises no change notification.
				_gesture = EnumUtils.Convert( this, value, GestureType.Touch );
			}
		}

        [XmlIgnore]
		public virtual GestureDirection GestureDirection {
			get {
				return _gestureDirection;
			}
			set {
				ProcessChange( ref _gestureDirection, value, "Gesture direction" );
			}
		}

		[XmlElement("GestureDirection")]
		public virtual string SerializableGestureDirection {
			get {
				return _gestureDirection.ToString();
			}
			set {
				// An unreadable direction loads as Any.
				_gestureDirection = EnumUtils.Convert( this, value, GestureDirection.Any );
			}
		}

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Cloning decides whether Arguments and Condition get deep copies or shared references;
        /// gesture values are copied either way. The CompanyId setter also sets IsCompanyItem, so
        /// IsCompanyItem is assigned again just after.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                InteractiveClickBehavior behavior = (InteractiveClickBehavior) source;

            	CompanyId = behavior.CompanyId;
            	
                IsCompanyItem = behavior.IsCompanyItem;

                Arguments = Cloning ? Clone(behavior.Arguments) : behavior.Arguments;

				Condition = Cloning ? Clone(behavior.Condition) : behavior.Condition;

                Gesture = behavior.Gesture;

                GestureDirection = behavior.GestureDirection;
            }
        }

        /// <summary>
        /// Two behaviors are equal only if they have the exact same runtime type. CompanyId,
        /// IsCompanyItem and Name take no part in the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as BaseLevel;
            if (other == null || other.GetType() != GetType())
                return false;

            var behavior = (InteractiveClickBehavior)obj;

            if (Arguments == null ? behavior.Arguments != null : !Arguments.Equals(behavior.Arguments))
                return false;

            if (!(Condition == null ? behavior.Condition == null : Condition.Equals(behavior.Condition)))
                return false;

            if (Gesture != behavior.Gesture)
                return false;

            if (GestureDirection != behavior.GestureDirection)
                return false;

            return true;
        }

        /// <summary>
        /// Only the type is hashed. This agrees with Equals, because equal objects always have the
        /// same type, but all instances of one type fall into one hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        /// <summary>
        /// Arguments and Condition are persisted together with this behavior when they are set.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var dependentItems = new List<ILevel>(base.DependentPersistentItems);
                
                if (Arguments != null)
                    dependentItems.Add(Arguments);

                if (Condition != null)
					dependentItems.Add(Condition);

                return dependentItems;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns an empty string when the region is not found.
        /// </summary>
        protected string FindRegionName(IDataLookupHelper dataHelper, Guid regionId)
        {
            string regionName = String.Empty;
            FormatTemplateRegion region = dataHelper.FindRegion(regionId);
            if (region != null)
            {
                regionName = region.Name;
            }
            return regionName;
        }

        #endregion

        #region ICompanyItem Members

        [XmlIgnore]
        public virtual Guid? CompanyId {
			get {
				return _companyId;
			}
			set {
            	_companyId = value;
				// Null and Guid.Empty both mean "not a company item".
				IsCompanyItem = value != null && value != Guid.Empty;
			}
		}

        [XmlIgnore]
        public virtual bool IsCompanyItem { get; set; }

        #endregion
    }
}
