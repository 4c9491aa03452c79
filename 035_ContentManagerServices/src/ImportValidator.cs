using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using static Logging;

namespace ContentManager.Services
{
    /// <summary>
    /// Decides, per item being imported, whether it clashes with an item of the same UniqueId in
    /// the target database and which resolutions the user may pick. A null conflict with error
    /// false means the item can be imported as is; error true means no resolution is offered and
    /// the item must be reported instead.
    /// </summary>
    public static class ImportValidator
    {
        #region Methods

        /// <summary>
        /// Confirm that database settings can be imported.
        /// </summary>
        /// <param name="sourceHelper">The source data helper instance.</param>
        /// <param name="targetHelper">The target data helper instance.</param>
        /// <param name="sourceSettings">The database settings being imported.</param>
        /// <returns>The conflict for the database settings.</returns>
        public static Conflict DetermineConflictForDatabaseSettings(IDataLookupHelper sourceHelper, IDataLookupHelper targetHelper, DatabaseSettings sourceSettings)
        {
            // Replace is withheld when either side has workflow enabled or is a Zalvatro cloud
            // database; a missing helper or missing settings counts as neither, so two null
            // helpers still allow Replace.
            ResolutionType[] supportedResolutions =
                IsWorkflowEnabled(sourceHelper) || IsWorkflowEnabled(targetHelper) ||
                IsZalvatroCloudDatabase(sourceHelper) || IsZalvatroCloudDatabase(targetHelper)
                    ? new [] { ResolutionType.Copy }
                    : new [] { ResolutionType.Copy, ResolutionType.Replace };
            // A conflict is always returned for settings, even when nothing differs, so the caller
            // always gets a choice with Copy (keep both) as the default.
            return new Conflict(sourceSettings, sourceSettings.Name, ConflictType.ItemExists, ResolutionType.Copy, supportedResolutions);
        }

        /// <summary>
        /// Returns null with error false when the app is not in the target. When the app is found,
        /// a parent mismatch is an error only if the source app has a parent; a source app with no
        /// parent yields an ordinary conflict even if the target app has one.
        /// </summary>
        public static Conflict CanImportApp(IDataLookupHelper targetHelper, SignApp sourceApp, ResolutionType[] allResolutions, out bool error)
        {
            Conflict conflict = null;
            error = false;

            SignApp targetApp = targetHelper.FindApp(sourceApp.UniqueId);
            if (targetApp == null)
            {
                // no matching app in destination database -- nothing to do
                return conflict;
            }

            // Guid.Empty stands for "no parent" so that two root-level apps compare as equal.
            Guid sourceParentId = sourceApp.Parent == null ? Guid.Empty : sourceApp.Parent.UniqueId;
            Guid targetParentId = targetApp.Parent == null ? Guid.Empty : targetApp.Parent.UniqueId;

            // Check for matching parent categories by id.
            if (targetParentId != sourceParentId)
            {
                // Parent IDs don't match.
                // Only flag an error if the source item HAS a parent.
                error = sourceParentId != Guid.Empty;
            }
            
            if (error)
            {
                // Ids don't match.  Report an error
                Guid guid = targetApp.Parent != null ? targetApp.Parent.UniqueId : Guid.Empty;
                string message = string.Format("SignApp {0} has a different parent (target id={1}, source id={2}) in the target database.", sourceApp, guid, sourceParentId);
                Logger.Info(message);
            }
            else
            {
                // Only reached when the app exists in the target and the parents match, or the
                // source has no parent.
                conflict = new Conflict(sourceApp, sourceApp.Name, ConflictType.ItemExists, ResolutionType.Copy, allResolutions);
            }

            return conflict;
        }

        /// <summary>
        /// Confirm that content or template can be imported.
        /// </summary>
        /// <param name="targetHelper">The target data helper instance.</param>
        /// <param name="sourceContent">The content being imported.</param>
        /// <param name="allResolutions">The permitted resolutions.</param>
        /// <param name="error">Flag value indicating whether there is a problem that cannot be resolved.</param>
        /// <returns></returns>
        public static Conflict CanImportContentOrTemplate(IDataLookupHelper targetHelper, Content sourceContent, ResolutionType[] allResolutions, out bool error)
        {
            // Passing no source helper makes ValidateTemplateOrCategory treat the content as
            // referenced in the source.
            return CanImportContentOrTemplate(null, targetHelper, sourceContent, allResolutions, out error);
        }

        /// <summary>
        /// Confirm that content or template can be imported.
        /// </summary>
        /// <param name="sourceHelper">The source data helper instance.</param>
        /// <param name="targetHelper">The target data helper instance.</param>
        /// <param name="sourceContent">The content being imported.</param>
        /// <param name="allResolutions">The permitted resolutions.</param>
        /// <param name="error">Flag value indicating whether there is a problem that cannot be resolved.</param>
        /// <returns></returns>
        public static Conflict CanImportContentOrTemplate(IDataLookupHelper sourceHelper, IDataLookupHelper targetHelper, Content sourceContent, ResolutionType[] allResolutions, out bool error)
        {
            Conflict conflict = null;
            error = false;

            // Categories are checked before templates and other content; each kind has its own
            // rules for when Replace is allowed.
            if (sourceContent is ContentCategory)
            {
                // Check for changes in parent categories.  If any exist, flag an error.
                Conflict parentConflict = ValidateParentCategories(targetHelper, sourceContent, allResolutions, out error);
                // A non-null parent conflict means the category exists in the target with the same
                // parent; null with no error means it is absent from the target.
                if (error == false && parentConflict != null)
                {
                    // Parent categories match.
                    // Now check to see if the category has matching children in the target database.
                    ContentCategory targetCategory = (ContentCategory)targetHelper.FindContent(sourceContent.UniqueId);
                    // Same-parent categories with identical children need no conflict; only
                    // differing children go through the reference checks.
                    if (((ContentCategory)sourceContent).MatchesChildren(targetCategory) == false)
                    {
                        // Category has different matching children.  This can be resolved with ValidateTemplateOrCategory()
                        conflict = ValidateTemplateOrCategory(sourceHelper, targetHelper, sourceContent, allResolutions, out error);
                    }
                    else
                    {
                        // Category has matching children.  Since this is a category, no action is required.
                        string message = string.Format("CanImportContentOrTemplate:  Category {0} has matching children in the target and source databases.", sourceContent);
                        Logger.Info(message);
                    }
                }
                else if (error == false)
                {
                    // No parent category conflict
                    conflict = parentConflict;
                }
            }
            else if (sourceContent is FormatTemplate)
            {
                // Check the target database for a matching template.
                FormatTemplate targetTemplate = targetHelper.FindTemplate(sourceContent.UniqueId);
                // The template's parent category is not compared here; only the template lookup
                // and its children decide the result.
                conflict = ValidateTemplate(sourceHelper, targetHelper, sourceContent, targetTemplate, allResolutions, out error);
            }
            else
            {
                // For non-category content items, simply check for matching parent categories.
                conflict = ValidateContent(targetHelper, sourceContent, allResolutions, out error);
            }

            return conflict;
        }

        /// <summary>
        /// Sorts each descendant app into one of three places: the errors collection, the conflicts
        /// collection, or the returned list of apps missing from the target. The flag is true if
        /// any descendant exists in the target, even if it only produced an error.
        /// </summary>
        public static Tuple<bool, IEnumerable<SignApp>> ValidateDescendantApps(
            IDataLookupHelper targetHelper,
            SignAppCategory sourceCategory,
            ResolutionType[] allResolutions,
            ICollection<Conflict> conflicts,
            ICollection<ILevel> errors)
        {
            bool foundMatchingItems = false;
            List<SignApp> listOfNewApps = new List<SignApp>();

            // Check apps
            foreach (var sourceApp in sourceCategory.DescendantApps)
            {
                SignApp targetApp = targetHelper.FindApp(sourceApp.UniqueId);
                if (targetApp != null)
                {
                    foundMatchingItems = true;

                    bool error;

                    // CanImportApp looks the app up again; the lookup above only decides whether
                    // the app counts as matching or new.
                    Conflict conflict = CanImportApp(targetHelper, sourceApp, allResolutions, out error);

                    if (error)
                    {
                        errors.Add(sourceApp);
                    }
                    else if (conflict != null)
                    {
                        conflicts.Add(conflict);
                    }
                }
                else
                {
                    listOfNewApps.Add(sourceApp);
                }
            }

            return Tuple.Create(foundMatchingItems, listOfNewApps.AsEnumerable());
        }
        /// <summary>
        /// Same sorting as ValidateDescendantApps, for templates; the target template already found
        /// is passed on, so it is not looked up twice.
        /// </summary>
        public static Tuple<bool, IEnumerable<FormatTemplate>> ValidateDescendantTemplates(
            IDataLookupHelper sourceHelper,
            IDataLookupHelper targetHelper,
            FormatTemplateCategory sourceCategory,
            ResolutionType[] allResolutions,
            ICollection<Conflict> conflicts,
            ICollection<ILevel> errors)
        {
            bool foundMatchingItems = false;
            List<FormatTemplate> listOfNewItems = new List<FormatTemplate>();

            // Check templates.
            foreach (var sourceTemplate in sourceCategory.DescendantTemplates)
            {
                FormatTemplate targetTemplate = targetHelper.FindTemplate(sourceTemplate.UniqueId);
                if (targetTemplate != null)
                {
                    foundMatchingItems = true;

                    bool error;

                    Conflict conflict = ValidateTemplate(sourceHelper, targetHelper, sourceTemplate, targetTemplate, allResolutions, out error);
                    
                    if (error)
                    {
                        errors.Add(sourceTemplate);
                    }
                    else if (conflict != null)
                    {
                        conflicts.Add(conflict);
                    }
                }
                else
                {
                    listOfNewItems.Add(sourceTemplate);
                }
            }
            return Tuple.Create(foundMatchingItems, listOfNewItems.AsEnumerable());
        }

        /// <summary>
        /// Stops at the first descendant found in the target. A null lookup function or a category
        /// with no descendants gives false.
        /// </summary>
        public static bool DescendantCategoriesExist<T>(
            Func<Guid, T> findCategoryFunction,
            CategoryBase sourceCategory) where T : class
        {
            bool foundMatchingItems = false;

            foreach (var childCategory in sourceCategory.DescendantCategories)
            {
                if (findCategoryFunction != null && findCategoryFunction(childCategory.UniqueId) != null)
                {
                    foundMatchingItems = true;
                    break;
                }
            }

            return foundMatchingItems;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Generate a conflict for the source content, without adding Replace as a permitted resolution.
        /// </summary>
        /// <param name="sourceContent">The source content.</param>
        /// <param name="conflictType">The type of the conflict.</param>
        /// <param name="allResolutions">The list of permitted resolutions.</param>
        /// <returns></returns>
        private static Conflict GenerateConflictWithoutReplaceResolution(ILevel sourceContent, ConflictType conflictType, ResolutionType[] allResolutions)
        {
            // Keeps the caller's order and any other resolutions; the default stays Copy, so
            // allResolutions should include it.
            ResolutionType[] supportedResolutions = allResolutions.Where(r => r != ResolutionType.Replace).ToArray();
            return new Conflict(sourceContent, sourceContent.Name, conflictType, ResolutionType.Copy, supportedResolutions);
        }

        /// <summary>
        /// Determine if the content has matching parent categories in the target database.
        /// </summary>
        /// <param name="targetHelper">The target data helper instance.</param>
        /// <param name="sourceItem">The content being imported.</param>
        /// <param name="targetItem">output: the matching content item in the target database (if one exists).</param>
        /// <returns></returns>
        private static bool ParentCategoriesMatch(IDataLookupHelper targetHelper, Content sourceItem, out Content targetItem)
        {
            bool categoriesMatch = true;

            targetItem = targetHelper.FindContent(sourceItem.UniqueId);
            if (targetItem != null)
            {
                // Check for matching parent categories by id.
                Guid sourceParentId = sourceItem.Parent == null ? Guid.Empty : sourceItem.Parent.UniqueId;
                Guid targetParentId = targetItem.Parent == null ? Guid.Empty : targetItem.Parent.UniqueId;

                if(targetParentId != sourceParentId)
                {
                    // Parent IDs don't match.
                    categoriesMatch = false;
                }
            }

            return categoriesMatch;
        }

        /// <summary>
        /// Validate imported content.
        /// </summary>
        /// <param name="targetHelper">The target data helper instance.</param>
        /// <param name="sourceContent">The imported content.</param>
        /// <param name="allResolutions">The permitted resolutions.</param>
        /// <param name="error">The error flag.</param>
        /// <returns></returns>
        private static Conflict ValidateContent(IDataLookupHelper targetHelper, Content sourceContent, ResolutionType[] allResolutions, out bool error)
        {
            // Mismatched parents are an error only when the source has a parent, as in
            // CanImportApp.
            Conflict conflict = null;
            Content targetItem = null;
            error = false;
            bool categoriesMatch = ParentCategoriesMatch(targetHelper, sourceContent, out targetItem);
            if (targetItem == null)
            {
                // Not found in target database.  No action required for import.
                return conflict;
            }

            Guid sourceParentId = sourceContent.Parent == null ? Guid.Empty : sourceContent.Parent.UniqueId;

            if (categoriesMatch == false)
            {
                error = sourceParentId != Guid.Empty;
            }
            
            if (error)
            {
                // Ids don't match.  Report an error
                Guid guid = targetItem.Parent != null ? targetItem.Parent.UniqueId : Guid.Empty;
                string message = string.Format("Content {0} has a different parent (target id={1}, source id={2}) in the target database.", sourceContent, guid, sourceParentId);
                Logger.Info(message);
            }
            else if (IsWorkflowEnabled(targetHelper) && WorkflowUtils.HasWorkingCopy(targetItem))
            {
                var resolutions = new [] {ResolutionType.Copy};
                conflict = new Conflict(sourceContent, sourceContent.Name, ConflictType.ItemExists, ResolutionType.Copy, resolutions);
            }
            else
            {
                conflict = new Conflict(sourceContent, sourceContent.Name, ConflictType.ItemExists, ResolutionType.Copy, allResolutions);
            }

            return conflict;
        }

        /// <summary>
        /// Validate the parent categories of the imported content.
        /// </summary>
        /// <param name="targetHelper">The target data helper instance.</param>
        /// <param name="sourceItem">The source item (category or template)</param>
        /// <param name="allResolutions">List of allowed resolutions.</param>
        /// <param name="error">The error flag.</param>
        /// <returns></returns>
        private static Conflict ValidateParentCategories(IDataLookupHelper targetHelper, Content sourceItem, ResolutionType[] allResolutions, out bool error)
        {
            // Unlike ValidateContent, any parent mismatch is an error here, including a source
            // item that has no parent.
            Conflict conflict = null;
            Content targetItem = null;
            error = !ParentCategoriesMatch(targetHelper, sourceItem, out targetItem);
            if (targetItem == null)
            {
                // Not found in target database.  No action required for import.
                return conflict;
            }
            
            if (error)
            {
                Guid guid = targetItem.Parent != null ? targetItem.Parent.UniqueId : Guid.Empty;
                Guid sourceItemGuid = sourceItem.Parent == null ? Guid.Empty : sourceItem.Parent.UniqueId;
                Logger.Info(string.Format("Item {0} has a different parent (target id={1}, source id={2}) in the target database.", sourceItem, guid, sourceItemGuid));
            }
            else
            {
                conflict = new Conflict(sourceItem, sourceItem.Name, ConflictType.ItemExists, ResolutionType.Copy, allResolutions);
            }

            return conflict;
        }

        private static Conflict ValidateTemplate(IDataLookupHelper sourceHelper, IDataLookupHelper targetHelper, Content sourceContent, FormatTemplate target, ResolutionType[] allResolutions, out bool error)
        {
            Conflict conflict = null;
            error = false;

            var sourceTemplate = sourceContent as FormatTemplate;
            // Goes to the reference checks only when the templates are equal by Equals but their
            // children differ; other matches get a plain conflict with all resolutions.
            if (target != null && target.Equals(sourceTemplate) && sourceTemplate.MatchesChildren(target) == false)
            {
                conflict = ValidateTemplateOrCategory(sourceHelper, targetHelper, sourceContent, allResolutions, out error);
            }
            else if (target != null)
            {
                // There is a matching template in the target DB.
                conflict = new Conflict(sourceContent, sourceContent.Name, ConflictType.ItemExists, ResolutionType.Copy, allResolutions);

                string message = string.Format("CanImportContentOrTemplate:  Template {0} has matching children in the target and source databases.", sourceContent);
                Logger.Info(message);
            }
            else
            {
                // There is not matching template in the target DB.  No action required for the import.
                string message = string.Format("CanImportContentOrTemplate:  Template {0} does not exist in the target database.", sourceContent);
                Logger.Info(message);
            }

            return conflict;
        }

        /// <summary>
        /// The result depends on two questions: is the content referenced in the source, and is it
        /// referenced in the target. Not in either gives all resolutions; source only gives Replace
        /// only; target only gives everything except Replace; both gives no conflict and error
        /// true.
        /// </summary>
        private static Conflict ValidateTemplateOrCategory(IDataLookupHelper sourceHelper, IDataLookupHelper targetHelper, Content sourceContent, ResolutionType[] allResolutions, out bool error)
        {
            // With no source helper the content is assumed to be referenced in the source. With a
            // helper but no company, it is treated as not referenced.
            bool isReferencedInSource = sourceHelper == null ? true : false;
            if (sourceHelper != null)
            {
                Company sourceCompany = sourceHelper.Company;
                isReferencedInSource = sourceCompany != null &&
                                       sourceCompany.FindContentReferences(sourceContent, sourceHelper).Count > 0;
            }

            bool isReferencedInTarget = false;
            IList<ILevel> existingReferences = targetHelper.FindContentReferences(sourceContent);
            // With a source helper, only references from a Company other than the target helper's
            // own company count. Without one, any reference counts.
            if (sourceHelper != null)
            {
                Guid companyUniqueId = Guid.Empty;
                if(targetHelper.Company != null)
                {
                    companyUniqueId = targetHelper.Company.UniqueId;
                }

                foreach (var eref in existingReferences)
                {
                    if ((eref is Company) && (eref.UniqueId != companyUniqueId))
                    {
                        isReferencedInTarget = true;
                    }
                }
            }
            else
            {
                isReferencedInTarget = existingReferences.Count > 0;
            }

            // Build the conflict for the considered content.  If there is no conflict, the content can be imported without problems.
            Conflict conflict = null;
            error = false;
            if (isReferencedInSource == false && isReferencedInTarget == false)
            {
                // The content (or template) is NOT referenced, so there is no apparent conflict.
                conflict = new Conflict(sourceContent, sourceContent.Name, ConflictType.ItemExists, ResolutionType.Copy, allResolutions);
            }
            else if (isReferencedInSource == true && isReferencedInTarget == false)
            {
                // The template is referenced in the source and NOT referenced in the target.
                // Keeping both templates would be bad because the template would be disconnected from its original company.
                // Allow Replacing, but no other options.
                var resolutions = new ResolutionType[1];
                resolutions[0] = ResolutionType.Replace;
                conflict = new Conflict(sourceContent, sourceContent.Name, ConflictType.ItemExistsSourceRefTargetNoRef, ResolutionType.Replace, resolutions);
            }
            else if (isReferencedInSource == false && isReferencedInTarget == true)
            {
                // The template is not referenced in the source and IS referenced in the target.
                // (ie:  used by another company's signs)
                // Allow all resolutions for the import EXCEPT Replacing.
                conflict = GenerateConflictWithoutReplaceResolution(sourceContent, ConflictType.ItemExistsSourceNoRefTargetRef, allResolutions);
            }

            // A null conflict here only happens when the content is referenced on both sides.
            error = (conflict == null);
            if (error)
            {
                // No conflict can be generated for content that is referenced in both the source and target
                string message = string.Format("Content {0} is different and is referenced in both the source and the target databases.", sourceContent);
                Logger.Info(message);
            }

            return conflict;
        }

        private static bool IsWorkflowEnabled(IDataLookupHelper dataHelper)
        {
            // Any null along the chain counts as disabled.
            return dataHelper?.Settings?.WorkflowEnabled ?? false;
        }

        private static bool IsZalvatroCloudDatabase(IDataLookupHelper dataHelper)
        {
            return dataHelper?.Settings?.IsZalvatroCloudDatabase ?? false;
        }

        #endregion
    }
}
