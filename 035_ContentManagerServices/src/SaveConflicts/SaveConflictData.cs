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
    /// Holds the save conflicts detected for a save operation.
    /// </summary>
    public class SaveConflictData
    {
        #region Fields

        /// <summary>
        /// Holds the top-level conflicts by level id.
        /// </summary>
        private Dictionary<Guid, SaveConflict> _conflicts = new Dictionary<Guid, SaveConflict>();

        /// <summary>
        /// Holds a reference to the db ExternallyReferencedLevel by given Guid for the purpose of hierarchical comparison
        /// </summary>
        private Dictionary<Guid, ExternallyReferencedLevel> _dbDataMap = new Dictionary<Guid, ExternallyReferencedLevel>();

        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Flattens the tree one level only: each top-level conflict is followed by its direct
        /// dependents, and deeper dependents are left out.
        /// </summary>
        public IEnumerable<SaveConflict> AllConflicts
        {
            get
            {
                List<SaveConflict> conflicts = new List<SaveConflict>();
                foreach (SaveConflict conflict in Conflicts)
                {
                    conflicts.Add(conflict);
                    conflicts.AddRange(conflict.DependentConflicts);
                }

                return conflicts;
            }
        }

        /// <summary>
        /// Gets the ConflictCount property.
        /// </summary>
        /// <value>
        /// The number of top-level conflicts to this save.
        /// </value>
        public int ConflictCount
        {
            get
            {
                return _conflicts.Count;
            }
        }

        /// <summary>
        /// Gets the Conflicts property.
        /// </summary>
        /// <value>
        /// An IEnumerable of type SaveConflict representing the
        /// conflicts to this save.
        /// </value>
        public IEnumerable<SaveConflict> Conflicts
        {
            get
            {
                return _conflicts.Values.AsEnumerable();
            }
        }

        /// <summary>
        /// Gets the HasConflicts property.
        /// </summary>
        /// <value>
        /// A Boolean indicating whether the user needs to resolve
        /// some save conflicts.
        /// </value>
        public bool HasConflicts
        {
            get
            {
                return _conflicts.Count > 0;
            }
        }

        #endregion Public Properties

        #region Public Serialization Properties and Methods

        /// <summary>
        /// Creates an XmlSerializable dictionary of SaveConflict.
        /// </summary>
        /// <value>
        /// A SerializableDictionary representing all the
        /// conflicts.
        /// </value>
        [XmlElement("Conflicts")]
        public virtual SerializableDictionary<Guid, SaveConflict> SerializableConflicts
        {
            get
            {
                return _conflicts.ToSerializableDictionary();
            }

            set
            {
                value.FromSerializableDictionary(_conflicts);
            }
        }

        #endregion Public Serialization Properties and Methods

        #region Public Methods

        /// <summary>
        /// Adds a save conflict to AddConflict, setting up SaveConflict objects
        /// as dependents as necessary.
        /// </summary>
        /// <param name="itemName">
        /// The name of the affected item (if any).
        /// </param>
        /// <param name="auditData">
        /// AuditEntry containing conflict data.
        /// </param>
        /// <returns>
        /// The SaveConflict added as a result of this operation.
        /// If a SaveConflict representing the same conflict as passed in already
        /// exists, that SaveConflict is returned.
        /// If a SaveConflict can't be added as a result of this operation, null is returned.
        /// </returns>
        public SaveConflict AddConflict(string itemName, AuditEntry auditData)
        {
            return AddConflict(itemName, auditData, false, false);
        }

        /// <summary>
        /// Adds a save conflict to AddConflict, setting up SaveConflict objects
        /// as dependents as necessary.
        /// </summary>
        /// <param name="itemName">
        /// The name of the affected item (if any).
        /// </param>
        /// <param name="auditData">
        /// AuditEntry containing conflict data.
        /// </param>
        /// <param name="levelIsDeleted">
        /// A Boolean indicating whether this conflict is the
        /// result of a user-initiated delete made to the
        /// data model.
        /// </param>
        /// <param name="ignoreOnly">
        /// True if only Ignore is supported, otherwise false
        /// (meaning that multiple conflict resolutions are supported).
        /// </param>
        /// <returns>
        /// The SaveConflict added as a result of this operation.
        /// If a SaveConflict representing the same conflict as passed in already
        /// exists, that SaveConflict is returned.
        /// If a SaveConflict can't be added as a result of this operation, null is returned.
        /// </returns>
        public SaveConflict AddConflict(string itemName, AuditEntry auditData, bool levelIsDeleted, bool ignoreOnly)
        {
            SaveConflict retVal = null;

            // Only audit entries whose level is an ExternallyReferencedLevel can be recorded;
            // anything else throws.
            if (auditData != null && auditData.Level != null && auditData.Level is ExternallyReferencedLevel)
            {
                // this table(s) will be used to later update the database for conflict resolutions
                IDictionary<Guid, int> versionData = ((ExternallyReferencedLevel)auditData.Level).GetDatabaseVersionData();

                SaveConflict conflict = new SaveConflict(itemName, auditData, levelIsDeleted, ignoreOnly, versionData);

                // A repeat conflict for the same level is kept only when it offers fewer
                // resolutions. For example, an Ignore-only entry (1 choice) replaces a stored one
                // offering Ignore and Replace (2). Otherwise the method returns null and the stored
                // conflict stays.
                if (!_conflicts.ContainsKey(auditData.LevelId) ||
                    _conflicts[auditData.LevelId].Resolutions.Count > conflict.Resolutions.Count)
                {
                    // The database level is remembered so later conflicts can be matched to it by
                    // parent relationships.
                    _dbDataMap[auditData.LevelId] = (ExternallyReferencedLevel)auditData.Level;
                    if (_conflicts.ContainsKey(auditData.LevelId))
                    {
                        foreach (var dependent in _conflicts[auditData.LevelId].DependentConflicts.ToList())
                        {
                            conflict.AddDependentConflict(dependent);
                        }
                    }

                    AddIndependentOrDependentConflict(conflict, auditData.Level);
                    retVal = conflict;
                }

                if ((retVal != null) &&
                    levelIsDeleted)
                {
                    // A deletion overrides earlier conflicts on descendants and on this level's
                    // deleted ancestors.
                    CleanUpDescendentConflicts(retVal, auditData.Level);
                }
            }
            else
            {
                Logging.Logger.Error("Invalid auditData passed to SaveConflict.AddConflict.");
                throw new ArgumentException("Invalid auditData passed to SaveConflict.AddConflict.", "auditData");
            }

            return retVal;
        }

        /// <summary>
        /// Replaces the current set of resolutions.
        /// </summary>
        /// <param name="resolutions">
        /// An IEnumerable of Tuples of GUID to ResolutionType where the GUIDs are
        /// resource ids and the ResolutionTypes are what the user has selected.
        /// </param>
        /// <remarks>
        /// if resolutions is null, a NullArgumentException is thrown
        /// if resolutions contains an id we don't know about,
        /// an ArgumentException is thrown.
        /// </remarks>
        public void ReplaceResolutions(IEnumerable<Tuple<Guid, ResolutionType>> resolutions)
        {
            if (resolutions == null)
            {
                // The whole batch is checked lazily while it is applied. An unknown id throws
                // after the earlier entries have already been applied.
                throw new ArgumentNullException("resolutions");
            }

            foreach (Tuple<Guid, ResolutionType> resolution in resolutions)
            {
                if (!_conflicts.ContainsKey(resolution.Item1))
                {
                    throw new ArgumentException("Passed in list contains conflict for a wrong entity.");
                }
                // Only top-level ids are accepted; dependents receive their value through the
                // parent's Resolution setter.
                _conflicts[resolution.Item1].Resolution = resolution.Item2;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Add a conflict at the same level as another,
        /// or add a dependent save conflict.
        /// </summary>
        /// <param name="conflict">
        /// A <see cref="SaveConflict"/> representing
        /// the new conflict to add.
        /// </param>
        /// <param name="level">
        /// A <see cref="ILevel"/> representing the
        /// affected level itself.
        /// </param>
        private void AddIndependentOrDependentConflict(SaveConflict conflict, ILevel level)
        {
            // First try to find this conflict's descendant(s) and add them
            // as a child(ren) of this conflict rather than independent conflict(s)
            Content parentContent = level as Content;
            ScheduledContent scConflict = level as ScheduledContent;
            bool addToConflictList = true;

            // When the level is content that holds scheduled items, top-level conflicts for
            // scheduled items pointing at it are moved under this new conflict.
            if (parentContent != null && parentContent.IsContainerForScheduledItems)
            {
                List<SaveConflict> pseudoChildern = new List<SaveConflict>();
                foreach (var existingConflict in Conflicts)
                {
                    var conflictLevel = _dbDataMap[existingConflict.LevelId];
                    var sc = conflictLevel as ScheduledContent;
                    if (sc != null && sc.ContentUniqueId == level.UniqueId && _conflicts.ContainsKey(conflictLevel.UniqueId))
                    {
                        pseudoChildern.Add(existingConflict);
                    }
                }

                // The matches are collected first and removed afterwards, because the loop above
                // enumerates _conflicts and cannot change it.
                foreach (var child in pseudoChildern)
                {
                    _conflicts.Remove(child.LevelId);
                    conflict.AddDependentConflict(child);
                }
            }
            else if (scConflict != null && _conflicts.ContainsKey(scConflict.ContentUniqueId))
            {
                parentContent = _dbDataMap[scConflict.ContentUniqueId] as Content;
                if (parentContent != null && parentContent.IsContainerForScheduledItems)
                {
                    _conflicts[scConflict.ContentUniqueId].AddDependentConflict(conflict);
                    addToConflictList = false;
                }
            }

            if (addToConflictList)
            {
                // Indexed assignment overwrites any earlier top-level conflict for the same level.
                _conflicts[level.UniqueId] = conflict;
            }
        }

        /// <summary>
        /// The user has chosen to delete the specified level, make sure that
        /// the decision to delete is the final one and remove any child or parent
        /// item(s) conflicts that were previously added.
        /// </summary>
        /// <param name="conflict">
        /// The conflicting level upon which the user wants to be cleaning up
        /// child and parent conflicts.
        /// </param>
        /// <param name="level">
        /// The affected ILevel of the conflict.
        /// </param>
        private void CleanUpDescendentConflicts(SaveConflict conflict, ILevel level)
        {
            // Runs only for deletions; other conflicts leave the tree unchanged.
            if (!conflict.LevelIsDeleted)
            {
                return;
            }

            var oldConflictLevelIds = new List<Guid>();
            var potentialParentLevelIds = new List<Guid>();

            var parentLevel = level.Parent;
            while (parentLevel != null)
            {
                potentialParentLevelIds.Add(parentLevel.UniqueId);
                parentLevel = parentLevel.Parent;
            }

            // If any ancestor already has a deletion conflict, this level's own conflict is
            // dropped, since the ancestor's deletion already covers it.
            foreach (var pl in potentialParentLevelIds)
            {
                if (_conflicts.ContainsKey(pl) && _conflicts[pl].LevelIsDeleted)
                {
                    _conflicts.Remove(level.UniqueId);
                    _dbDataMap.Remove(level.UniqueId);
                }
            }

            // Finds every mapped level that lies below the deleted level at any depth.
            foreach (var child in _dbDataMap.Values)
            {
                parentLevel = child.Parent;
                while (parentLevel != null)
                {
                    if (parentLevel.UniqueId == level.UniqueId)
                    {
                        oldConflictLevelIds.Add(child.UniqueId);
                        break;
                    }
                    parentLevel = parentLevel.Parent;
                }
            }

            foreach (var oc in oldConflictLevelIds)
            {
                // Only deletion conflicts of descendants are removed; other descendant conflicts
                // stay. Mapped ids without a top-level conflict are skipped.
                if (_conflicts.ContainsKey(oc) && _conflicts[oc].LevelIsDeleted)
                {
                    _conflicts.Remove(oc);
                    _dbDataMap.Remove(oc);
                }
            }
        }

        #endregion Private Methods
    }
}
