namespace ContentManager.UI.Wayfinding
{
	/// <summary>
    /// Represents the user's selected action when resolving floor/spot conflicts during import.
    /// </summary>
    internal enum FloorImportAction
    {
        /// <summary>
        /// The user wishes to drop the floor and its spots from the import.
        /// </summary>
        Ignore,

        /// <summary>
        /// The user wishes to append a unqiue numeric ID onto the conflicting floor's name.
        /// </summary>
        Append,

        /// <summary>
        /// The user wishes to replace the existing floor with the imported floor and its spots.
        /// </summary>
        Replace
    }
}
