using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Xml.Serialization;

using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.Services.SaveConflicts
{
    /// <summary>
    /// Encapsulates the intersection of conflict detection and
    /// resolution. In short this is a struct.
    /// </summary>
    public class SaveConflict
    {
        #region Fields

        /// <summary>
        /// Backs the Resolution property.
        /// </summary>
        private ResolutionType _resolution;

        /// <summary>
        /// Holds all child objects of type SaveConflict.
        /// </summary>
        private Dictionary<Guid, SaveConflict> _dependentConflicts = new Dictionary<Guid, SaveConflict>();

        /// <summary>
        /// Backs the Resolutions property.
        /// </summary>
        private List<ResolutionType> _resolutions = new List<ResolutionType>();

        #endregion Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the SaveConflict class.
        /// Creates an empty version data dictionary.
        /// </summary>
        public SaveConflict()
        {
            // Starts with an empty version map so that VersionData is never null on a conflict
            // built for deserialization.
            VersionData = new Dictionary<Guid, int>();
        }

        /// <summary>
        /// Initializes and returns a new instance of the SaveConflict class.
        /// Copies the given version data into VersionData.
        /// </summary>
        /// <param name="itemName">A <see cref="System.String"/>
        /// representing the name of the user level.</param>
        /// <param name="conflict">
        /// A <see cref="AuditEntry"/> containing conflict data.
        /// </param>
        /// <param name="userItemIsDeleted">
        /// Boolean indicating whether the level is
        /// deleted in WorkingData (and thus will not be saved).
        /// </param>
        /// <param name="ignoreOnly">
        /// True - only Ignore is provided (others are disabled
        /// in UI).
        /// </param>
        /// <param name="versionData">
        /// The version data (UniqueId mapped to VersionNumber) containing
        /// information about updated tables for this conflict.
        /// </param>
        /// <remarks>
        /// Creates a dictionary to hold the versioned data.
        /// Sets the FriendlyAffectedObject in the display to the given object.
        /// Clears the resolutions collection
        /// </remarks>
        public SaveConflict(string itemName, AuditEntry conflict, bool userItemIsDeleted, bool ignoreOnly,
            IDictionary<Guid, int> versionData)
        {
            UserName = conflict.UserName;
            FullUserName = conflict.FullUserName;
            Comments = conflict.Text;
            ModifiedDate = conflict.Date;
            LevelId = conflict.LevelId;
            LevelAuditType = conflict.LevelType;
            LevelIsDeleted = userItemIsDeleted;

            if (conflict.Level != null)
            {
                // LevelType stays null when the audit entry carries no level.
                // SerializableLevelType dereferences it, so it would then throw.
                LevelType = conflict.Level.GetType();
            }

            VersionData = new Dictionary<Guid, int>();

            if (versionData != null)
            {
                // Version data is copied entry by entry, so later changes to the caller's
                // dictionary do not reach this conflict.
                foreach (KeyValuePair<Guid, int> kvp in versionData)
                {
                    VersionData[kvp.Key] = kvp.Value;
                }
            }

            // An empty or null itemName falls back to the name recorded in the audit entry.
            FriendlyAffectedObject = string.IsNullOrEmpty(itemName) ? conflict.LevelName : itemName;

            _resolutions.Clear();
            // Deleted or ignore-only conflicts offer just Ignore, and Ignore is preselected.
            if (userItemIsDeleted || ignoreOnly)
            {
                _resolutions.Add(ResolutionType.Ignore);
                _resolution = ResolutionType.Ignore;
            }
            else
            {
                // The GUI depends on this logic
                // If we get any collision in a structure then we are going to
                // always offer IGNORE and ACCEPT only.
                if (!(conflict.Level is Content) ||
                    conflict.Level is ContentCategory ||
                    conflict.Level is FormatTemplateRegion)
                {
                    _resolutions.AddRange(new ResolutionType[] { ResolutionType.Ignore, ResolutionType.Replace });
                }
                else
                {
                    // Plain content gets every ResolutionType value. The selected resolution stays
                    // at the enum default until it is set.
                    _resolutions.AddRange(
                        (ResolutionType[])Enum.GetValues(typeof(ResolutionType)));
                }
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public string Comments { get; set; }

        /// <summary>
        /// Gets a reference to the _dependentConflicts dictionary of
        /// child save conflicts (SaveConflict).
        /// </summary>
        public IEnumerable<SaveConflict> DependentConflicts
        {
            // Order follows the dictionary and is not the order in which conflicts were added.
            get
            {
                return _dependentConflicts.Values.AsEnumerable();
            }
        }

        /// <summary>
        /// Gets or sets the FriendlyAffectedObject property.
        /// </summary>
        /// <value>
        /// The FriendlyAffectedObject string...the name of the object (if any).
        /// </value>
        public string FriendlyAffectedObject { get; set; }

        /// <summary>
        /// Gets or sets the full user name (first name, last name, employee ID).
        /// </summary>
        public string FullUserName { get; set; }

        /// <summary>
        /// Gets or sets the LevelId property.
        /// </summary>
        /// <value>
        /// The Id of the affected level.
        /// </value>
        public Guid LevelId { get; set; }

        /// <summary>
        /// Gets or setss the LevelIsDeleted property.
        /// </summary>
        /// <value>
        /// Indicates whether the level was deleted
        /// in the user database.
        /// </value>
        public bool LevelIsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the LevelType property.
        /// </summary>
        /// <value>
        /// The Type of the conflict level (Type).
        /// </value>
        [XmlIgnore]
        public Type LevelType { get; set; }

        /// <summary>
        /// Gets or sets the LevelAuditType property.
        /// </summary>
        /// <value>
        /// The level type recorded in the audit entry.
        /// </value>
        [XmlIgnore]
        public Type LevelAuditType { get; set; }

        /// <summary>
        /// Gets or sets the UserName property.
        /// </summary>
        /// <value>
        /// The user name of the user that made the save conflict.
        /// </value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the ModifiedDate property.
        /// </summary>
        /// <value>
        /// The ModifiedDate to use for this Conflict.
        /// </value>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the Resolution.
        /// Backs the _resolution field.
        /// </summary>
        /// <value>
        /// A ResolutionType defining the selected resolution of this
        /// conflict (or Replace by default).
        /// </value>
        public ResolutionType Resolution
        {
            get
            {
                return _resolution;
            }

            // Each selection is pushed down to every dependent conflict, and from there through
            // their own dependents.
            set
            {
                _resolution = value;
                foreach (SaveConflict conflict in DependentConflicts)
                {
                    // Replace falls back to Ignore for dependents that do not offer Replace, so a
                    // revert is never requested where it cannot run.
                    if (value == ResolutionType.Replace)
                    {
                        //
                        // A ContentPlayer that only has a change to ItemOrder
                        // was causing a conflict because its parent had been deleted.
                        //
                        // Since then we've added accomodations for changes to ItemOrder.
                        // During merge if the database version had been deleted, then the
                        // resolution was automatically Replace for the child ContentPlayer,
                        // which caused Revert to fail and an exception was then thrown.
                        //
                        // If a Replace resolution is not available,
                        // the resolution is set to Ignore rather than Replace.
                        //
                        if (conflict.Resolutions.Contains(ResolutionType.Replace))
                        {
                            conflict.Resolution = value;
                        }
                        else
                        {
                            conflict.Resolution = ResolutionType.Ignore;
                        }
                    }
                    else
                    {
                        conflict.Resolution = value;
                    }
                }
            }
        }

        #endregion Public Properties

        #region Public Serialization Properties and Methods

        /// <summary>
        /// Gets or sets the collection of resolutions available
        /// to this conflict.
        /// </summary>
        /// <value>
        /// A ReadOnlyCollection of available resolutions.
        /// </value>
        [XmlIgnore]
        public IList<ResolutionType> Resolutions
        {
            get
            {
                // Callers get a read-only wrapper, so the list can only be changed through the
                // setter.
                return _resolutions.AsReadOnly();
            }

            set
            {
                // A null value leaves the list empty instead of throwing.
                _resolutions.Clear();

                if (value != null)
                {
                    _resolutions.AddRange(value);
                }
            }
        }

        [XmlIgnore]
        public IDictionary<Guid, int> VersionData { get; set; }

        /// <summary>
        /// Gets the DependentConflicts property.
        /// Creates an XmlSerializable dictionary of SaveConflict.
        /// </summary>
        /// <value>
        /// A SerializableDictionary representing all the
        /// dependent conflicts.
        /// </value>
        [XmlElement("DependentConflicts")]
        public virtual SerializableDictionary<Guid, SaveConflict> SerializableDependentConflicts
        {
            get
            {
                return _dependentConflicts.ToSerializableDictionary();
            }

            set
            {
                // Deserialized entries are loaded into the existing dictionary rather than
                // replacing it.
                value.FromSerializableDictionary(_dependentConflicts);
            }
        }

        /// <summary>
        /// Gets the version data
        /// as an XMLSerializable dictionary.
        /// </summary>
        /// <value>
        /// A SerializableDictionary representing the version data.
        /// </value>
        [XmlElement("VersionData")]
        public virtual SerializableDictionary<Guid, int> SerializableVersionData
        {
            get
            {
                return VersionData.ToSerializableDictionary();
            }

            set
            {
                value.FromSerializableDictionary(VersionData);
            }
        }

        /// <summary>
        /// Gets or sets the LevelAuditType for XmlSerialization purposes.
        /// </summary>
        [XmlElement("LevelAuditType")]
        public virtual string SerializableLevelAuditType
        {
            get
            {
                // Throws if LevelAuditType is null when serializing.
                return LevelAuditType.AssemblyQualifiedName;
            }

            set
            {
                LevelAuditType = TypeUtil.GetType(value);
            }
        }

        /// <summary>
        /// Gets or sets the LevelType for XmlSerialization purposes.
        /// </summary>
        [XmlElement("LevelType")]
        public virtual string SerializableLevelType
        {
            get
            {
                return LevelType.AssemblyQualifiedName;
            }

            set
            {
                LevelType = TypeUtil.GetType(value);
            }
        }

        /// <summary>
        /// Gets or sets the resolutions.
        /// </summary>
        [XmlArray("Resolutions")]
        public virtual ResolutionType[] SerializableResolutions
        {
            get
            {
                return _resolutions.ToArray();
            }

            set
            {
                // A null array throws here, because the List constructor rejects null.
                Resolutions = new List<ResolutionType>(value);
            }
        }

        #endregion Public Serialization Properties and Methods

        #region Public Methods

        /// <summary>
        /// Add a child save conflict to this save conflict.
        /// </summary>
        /// <param name="conflict">
        /// A <see cref="SaveConflict"/> containing conflict data
        /// of a child save conflict.
        /// </param>
        public void AddDependentConflict(SaveConflict conflict)
        {
            Logging.Logger.Debug("Added dependent save conflict for " + conflict);
            // Keyed by LevelId, so adding a second dependent with the same id replaces the first.
            _dependentConflicts[conflict.LevelId] = conflict;
        }

        public override string ToString()
        {
            // An empty type name is shown when LevelType is null.
            return "SaveConflict. Name: " + FriendlyAffectedObject +
                ", Resolution: " + Resolution.ToString() +
                ", LevelId: " + LevelId.ToString() +
                ", Type: " + (LevelType != null ? LevelType.Name : string.Empty) +
                ", Date: " + ModifiedDate.ToString() +
                ", User: " + UserName +
                ", FullUserName: " + FullUserName +
                ", DeletedItem: " + LevelIsDeleted.ToString();
        }

        #endregion Public Methods
    }
}
