using System;
using ContentManager.DataModel;

namespace ContentManager.Services {
	/// <summary>
	/// Contains the set of changes from the client that should be applied to the server
	/// </summary>
	public class SaveChangesResponse : Changes {
		/// <summary>
		/// Gets or sets the data refreshed.
		/// </summary>
		public bool DataRefreshed { get; set; }

		/// <summary>
		/// Gets or sets the result of the save.
		/// </summary>
		public Result SaveResult { get; set; }

        /// <summary>
        /// Gets or sets the save and conflicts.
        /// </summary>
        public SaveConflicts.SaveConflictData SaveConflicts { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SaveChangesResponse"/> was busy.
        /// </summary>
        /// <value>Set to true if the server was busy.</value>
	    public bool WasBusy { get; set; }

        #region overrides of Changes

		/// <summary>
		/// Applies the changes reported from the server or client.
		/// The data set that is provided is updated to reflect the applied changes.
		/// </summary>
		/// <param name="data">The data set.</param>
		/// <param name="identityMap"></param>
		public override void ApplyChangesToWorkingData(WorkingDataSet data, IdentityMap identityMap) {
			// Change tracking is turned off while server changes are applied, so applying them
			// does not produce new pending edits; the previous setting is restored at the end.
			var originalChangeTrackingSetting = data.DisableChangeTracking();
			ApplyChanges(data, identityMap);
			UpdateIdentityMap(data, identityMap);
			// The storage version is set before references are updated and dirty flags cleared, so
			// the data set matches the server state it was saved against.
			data.StorageVersion = StorageVersion;
			data.UpdateReferencesAndClearDirty();
			data.ClearCollectionsAfterSave();
			data.EnableChangeTracking(originalChangeTrackingSetting);
		}
		#endregion

        /// <summary>
        /// Lazy cleanup call on server right before serialization. 
        /// The items in the enumeraton will be subsequently serialized into JSON notation.
        /// </summary>
        public override void PrepareForSerialization() {
            foreach (var change in ChangeItems) //Fix issue of soft objects being serialized infinately.
                EnsureSaveWithApps(change);
        }

        public override void FixUpAfterDeserialization()
        {
            foreach (var change in ChangeItems)
            {
                if (change.Item != null)
                {
                    // Parent links on children are rebuilt after deserialization, since only
                    // downward references are serialized.
                    ExternallyReferencedLevel.FixParentRefsOfKids(change.Item);
                }
            }
        }

		#region private methods

		private void UpdateIdentityMap(WorkingDataSet data, IdentityMap identityMap) {
			if (identityMap != null) {
				identityMap.Load(data);
			}
		}

		#endregion
	}
}
