using ContentManager.DataModel;

namespace ContentManager.Services {
	/// <summary>
	/// Result of a save attempt. The refreshed data travels either as an object or as a compressed
	/// string.
	/// </summary>
	public class SaveResultData {
		/// <summary>
		/// Gets or sets the result of the save attempt.
		/// </summary>
		public Result SaveResult { get; set; }

		/// <summary>
		/// Gets or sets the refreshed data.
		/// </summary>
		public WorkingDataSet DataAfterSave { get; set; }

		public string CompressedDataAfterSave { get; set; }
		/// <summary>
		/// Gets or sets the data refreshed.
		/// </summary>
		public bool DataRefreshed { get; set; }


        /// <summary>
        /// Gets or sets the save and conflicts.
        /// </summary>
        public SaveConflicts.SaveConflictData SaveConflicts { get; set; }

	}
}
