using System;

using ContentManager.DataModel;

namespace ContentManager.Services.SaveConflicts
{
    /// <summary>
    /// Encapsulates resolution of conflicts between user and database data
    /// for templates.
    /// </summary>
    public class MergeTemplateConflict : MergeCategoryItemConflict
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the MergeTemplateConflict class.
        /// </summary>
        /// <param name="session">
        /// A <see cref="MergeSaveConflictsSession"/> representing the
        /// instance to use for session data.
        /// </param>
        public MergeTemplateConflict(MergeSaveConflictsSession session)
            : base(session)
        {
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Copies the user template into its parent category and then reverts
        /// the conflicting item.
        /// </summary>
        /// <param name="conflict">
        /// A <see cref="SaveConflict"/> containing conflict data.
        /// </param>
        protected override void Copy(SaveConflict conflict)
        {
            // The user's template is duplicated before the revert so the user's edits survive as a
            // copy while the original goes back to the stored version. The copy must come first,
            // because Revert replaces the working template.
            FormatTemplate sourceTemplate = WorkingData.FindTemplate(conflict.LevelId);
            // A template with no parent, or whose parent is not a category, gives a null category
            // here; the copy call receives that null.
            FormatTemplateCategory parentCategory = sourceTemplate?.Parent as FormatTemplateCategory;

            WorkingData.CopyTemplate(sourceTemplate, parentCategory);
            Revert(conflict);
        }

        /// <summary>
        /// GetExistingItem is called with the Id of the conflicting item.
        /// Retrieves the item from WorkingData.
        /// </summary>
        /// <param name="id">
        /// A <see cref="System.Guid"/> representing the id of the item to revert.
        /// </param>
        protected override ExternallyReferencedLevel GetExistingItem(Guid id)
        {
            // A missing template is logged and null is returned, so callers have to handle null.
            FormatTemplate template = WorkingData.FindTemplate(id);

            if (template == null)
            {
                Logging.Logger.Warn(string.Format("GetExistingItem: cannot find existing item with id {0}", id));
            }

            return template;
        }

        #endregion Protected Methods
    }
}
