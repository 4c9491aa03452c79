/*
 * Drives the content tree grid: it loads contents and content categories from DataProviderService
 * into nodes, and keeps ItemMap (id to node), _visibleContentIds and ItemCount in step as rows are
 * added, moved, replaced and deleted. Edits, imports, file drops, uploads and downloads go through
 * permission checks in OpChecker and dialogs in DialogDispatcher. Loading first builds root-level
 * rows and category subtrees as "Loading..." placeholders, then PopulateContentRows fills them and
 * recurses into sub-categories. Under workflow, an edit can run on a working copy, which is
 * committed and then swapped into the grid in place of the item's row. Changes to category
 * membership are copied into the category's scheduled occurrences, after which Mediator refreshes
 * the preview and timeline.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Saving;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.Util;
using ZALVATRO.ContentManagerShared;
using ZALVATRO.ContentManagerShared.Export;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using static Logging;

using Settings = ContentManager.UI.Properties.Settings;
using PathUtil = ContentManager.Util.Paths;
using IOUtils = ContentManager.Util.IO;
using IOPath = System.IO.Path;

namespace ContentManager.UI.Contents
{
    public partial class ContentGridController : GridControllerBase
    {
        #region Properties

        /// <summary>
        /// Ids of non-category content rows currently in the grid. AddVisibleContentId filters out
        /// categories, so this set can be smaller than ContentIds. It is passed to property dialogs
        /// as the set of visible items.
        /// </summary>
        public override IEnumerable<Guid> VisibleIds => _visibleContentIds;

        /// <summary>
        /// Every id that has a node, categories included, read straight from ItemMap. It reflects
        /// the grid after the last load or change, not the database.
        /// </summary>
        public IEnumerable<Guid> ContentIds => ItemMap.Keys;

        #endregion

        #region Events

        /// <summary>
        /// Raised by UploadContents with a view model for the upload dialog. A handler shows the
        /// dialog and sets DialogResult, and only a value of true makes UploadContents apply the
        /// new content URLs.
        /// </summary>
        public event EventHandler<UploadDialogEventArgs> ShowUploadDialogRequested;

        #endregion

        #region Public Methods

        /// <summary>
        /// Maps a grid node back to its model object by looking up the node's ItemMap key in the
        /// data provider. Returns null for a null node, a node with no key, or an id the provider
        /// does not resolve.
        /// </summary>
        public override ILevel LevelFromNode(ITreeGridNode node)
        {
            ILevel level = null;
            Guid id;
            if (node != null && TryGetKey(node, out id))
            {
                level = DataProviderService.FindContent(id);
            }

            return level;
        }

        /// <summary>
        /// Thin wrapper over the base-class selection logic. forContextMenu is passed through
        /// unchanged, and selectedContent is the item the action was started on.
        /// </summary>
        public IList<Content> GetSelectedContentItems(Content selectedContent, bool forContextMenu = false)
        {
            return GetSelectedTreeGridItems(selectedContent, forContextMenu);
        }

        /// <summary>
        /// Edits the condition of a content item. When OpChecker asks for checkout, the dialog
        /// works on a working copy, and only if the dialog reports a change is that copy committed
        /// and its row swapped in. When the item itself is edited, this method does no further
        /// saving or row refresh.
        /// </summary>
        public void EditContentCondition(Content c)
        {
            if (OpChecker.CheckEditItem(c, DataProviderService, out bool shouldCheckout))
            {
                var editItem = shouldCheckout ? (Content)DataProviderService.CreateWorkingCopy(c) : c;
                if (DialogDispatcher.EditTemplateOrContentOrAppCondition(editItem, DataProviderService, Mediator.GetCloudLabelSettings()))
                {
                    // Only a working copy needs committing and a row swap. The grid row built from
                    // the item is replaced by one built from the committed copy.
                    if (!ReferenceEquals(c, editItem))
                    {
                        DataProviderService.CommitWorkingCopy(editItem);
                        ReplaceContentRow(c, editItem);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same checkout, commit and row-swap sequence as EditContentCondition. Here
        /// the variables dialog from EditTemplateOrContentVariables decides whether anything
        /// changed.
        /// </summary>
        public void EditContentVariables(Content c)
        {
            if (OpChecker.CheckEditItem(c, DataProviderService, out bool shouldCheckout))
            {
                var editItem = shouldCheckout ? (Content)DataProviderService.CreateWorkingCopy(c) : c;
                if (EditTemplateOrContentVariables(editItem))
                {
                    if (!ReferenceEquals(c, editItem))
                    {
                        DataProviderService.CommitWorkingCopy(editItem);
                        ReplaceContentRow(c, editItem);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the read-only properties view, with the item's ACL from AclForEntity shown
        /// alongside. Null items and SystemContent are ignored silently.
        /// </summary>
        public void ViewContent(Content c)
        {
            if (c != null && !(c is SystemContent))
            {
                string title = c.Name + " Properties (Read Only)";
                var acl = AclForEntity(c);
                DialogDispatcher.ViewContentItem(title, c, acl, DataProviderService, VisibleIds);
            }
        }

        /// <summary>
        /// Opens the full properties dialog, on a working copy when OpChecker requires checkout.
        /// Afterwards it either saves the item in place or commits the copy and swaps its row. sc
        /// and wormholePropertyType are passed to the dialog unchanged.
        /// </summary>
        public async Task EditContentAsync(Content content, ScheduledContent sc, WormholePropertyType wormholePropertyType)
        {
            // The preview is suspended while the dialog is open, and the level previewed before
            // that is handed back to RestorePreview at the end, whichever branch runs in between.
            var lastPreviewedLevel = Mediator.SuspendPreview();
            if (OpChecker.CheckEditItem(content, DataProviderService, out bool shouldCheckout))
            {
                // Determine whether we will edit the content, or edit a working copy of the content and later commit the changes.
                var c = shouldCheckout ? (Content)DataProviderService.CreateWorkingCopy(content) : content;

                // SystemContent never reaches the editor; for it the method goes straight on to
                // restoring the preview.
                if (!(c is SystemContent))
                {
                    var title = c.Name + " Properties";
                    var acl = AclForEntity(c);
                    if (await DialogDispatcher.EditContentAsync(title, c, acl, DataProviderService, VisibleIds, sc, wormholePropertyType))
                    {
                        // For file-based content, EnsureContentExists rewrites FileName before
                        // saving, so the stored name is the one PathToUnc returns.
                        if (c.IsFileBased())
                        {
                            EnsureContentExists(c);
                        }

                        // If the item was edited in place, it is saved and re-sorted. If a working
                        // copy was edited, the copy is committed and the row is swapped so the
                        // grid shows the committed copy.
                        if (ReferenceEquals(c, content))
                        {
                            UpdateContent(c);
                        }
                        else
                        {
                            DataProviderService.CommitWorkingCopy(c);

                            ReplaceContentRow(content, c);
                        }
                    }
                }
            }

            Mediator.RestorePreview(lastPreviewedLevel);
        }

        /// <summary>
        /// Imports a content library file; an empty path shows an open-file dialog first. The media
        /// folder and the target category id are passed by ref so the import dialogs can change
        /// them. Their final values decide where the new rows go and which media folder is
        /// remembered.
        /// </summary>
        public void ImportContentLibrary(
            string path,
            Func<ICollection<Conflict>, bool> handleConflicts,
            ContentCategory category = null)
        {
            // Permission gate for adding content anywhere. When it fails, nothing is shown or
            // imported.
            if (!OpChecker.CheckAddContentAnywhere(DataProviderService))
            {
                return;
            }

            // The remembered media folder from user settings is where the resource-folder dialog
            // starts during import.
            string defaultMediaFolder = Properties.Settings.Default.MediaPath;
            // Guid.Empty means no category. The selection dialog may replace it with the category
            // the user picks.
            Guid categoryParentId = category == null ? Guid.Empty : category.UniqueId;
            var contentAdded = string.IsNullOrEmpty(path) ?
                ImportContentFromFileDialog(DataProviderService, handleConflicts, ref defaultMediaFolder, ref categoryParentId) :
                ImportContentFromFile(path, DataProviderService, handleConflicts, ref defaultMediaFolder, ref categoryParentId);
            if (contentAdded.Any())
            {
                // The category id may have been changed by the dialog, so it is looked up again.
                // An id that does not resolve to a ContentCategory, Guid.Empty included, puts the
                // imported items at root level.
                var category2 = DataProviderService.FindContent(categoryParentId) as ContentCategory;
                if (category2 != null)
                {
                    AddImportedContentToCategory(contentAdded, defaultMediaFolder, category2);
                }
                else
                {
                    AddImportedContent(contentAdded, defaultMediaFolder);
                }
            }
        }

        /// <summary>
        /// Handles a file dropped onto the grid. It infers the content type from the file
        /// extension, finds the category under the drop point and builds a new content item that
        /// points at the file. The item is then added through the usual properties dialog. Unknown
        /// extensions and Flash files are rejected with an error message.
        /// </summary>
        public void ImportContent(DroppedFileCoordinates dfCoordinates)
        {
            var droppedFile = dfCoordinates.File;
            // TypeFromFileExtension returns a Type, or null for an extension it does not map, and
            // null leads to the error below.
            var mediaType = ContentDescriptor.TypeFromFileExtension(IOPath.GetExtension(droppedFile.Path));
            if (mediaType is null)
            {
                DialogDispatcher.ShowErrorMessage($"Unable to import file {IOPath.GetFileName(droppedFile.Path)}. Content type could not be determined from extension.", "Error");
                return;
            }

            if (mediaType == typeof (FlashContent))
            {
                DialogDispatcher.ShowErrorMessage($"Unable to import file {IOPath.GetFileName(droppedFile.Path)}. Flash content is not supported.", "Error");
                return;
            }

            ContentCategory parent = null;
            // Hit-tests at the drop coordinates. The second argument is passed as true, and its
            // effect lies inside DragDropHitTest.
            ITreeGridNode node = DragDropHitTest(new Point(dfCoordinates.X, dfCoordinates.Y), true);
            Guid id;
            if (node != null && TryGetKey(node, out id))
            {
                ILevel nodeLevel = DataProviderService.FindContent(id);

                // Find last content category in ancestors (or self).
                while (nodeLevel != null && !(nodeLevel is ContentCategory))
                {
                    nodeLevel = nodeLevel.Parent;
                }

                // Point content category at last content category found.
                parent = nodeLevel as ContentCategory;
            }

            // NewContent copies a configured default item of this type when one exists. The
            // workflow status is then set from the target category before the permission check.
            var content = NewContent(mediaType);
            SetWorkflowStatus(parent, content);

            // Creation rights are checked against the resolved parent, or against the root when
            // parent is null. A failure just returns without a message here.
            bool isValid = OpChecker.CanCreateContent(parent, DataProviderService);
            if (!isValid)
            {
                return;
            }

            // Only URL-based, file-based and text content take a path from the dropped file. Any
            // other type is added without one.
            if (content.IsUrlBased() ||
                content.IsFileBased() ||
                content is TextContent)
            {
                string dynamicUrlPath;
                // A dropped attachment is moved into the user's application data folder under its
                // own file name, and that moved location becomes the content's path. If a file
                // already exists there, the user must confirm replacing it; declining aborts the
                // import.
                if (droppedFile.IsOutlookAttachment)
                {
                    string fileName = IOPath.GetFileName(droppedFile.Path);
                    dynamicUrlPath = IOPath.Combine(PathUtil.UserAppDataPath, fileName);
                    isValid = !File.Exists(dynamicUrlPath) || DialogDispatcher.ShowPromptMessage($"A file exists at '{dynamicUrlPath}'.\nReplace it?", "Confirm File Replacement");
                    if (isValid)
                    {
                        // Overwriting is allowed here because the prompt above has already
                        // confirmed it, or no file existed.
                        File.Move(droppedFile.Path, dynamicUrlPath, true);
                    }
                }
                else
                {
                    // Ordinary dropped files are referenced where they lie; no copy is made.
                    dynamicUrlPath = droppedFile.Path;
                    isValid = true;
                }

                if (isValid)
                {
                    // Assign the origin path using an absolute path
                    if (content.DynamicUrl is null)
                    {
                        content.DynamicUrl = new DynamicUrl(dynamicUrlPath);
                    }
                    else
                    {
                        content.DynamicUrl.Path = dynamicUrlPath;
                    }

                    // Data-parser content has its data format detected from the new URL, and a
                    // null detection leaves the current format unchanged. Text content instead has
                    // its TextUrl pointed at the same path.
                    if (content is IDataParser dataParserContent)
                    {
                        var dataFormat = EventListContent.DetectDataFormat(content.DynamicUrl);
                        if (dataFormat != null)
                        {
                            dataParserContent.DataFormat = dataFormat;
                        }
                    }
                    else
                    {
                        if (content is TextContent textContent)
                        {
                            textContent.TextUrl.Path = dynamicUrlPath;
                        }
                    }
                }
            }

            // CreationTime and a default Recurrence are set only after the file step succeeds. The
            // ??= keeps a recurrence that came with the defaults.
            if (isValid)
            {
                content.CreationTime = DateTime.Now;
                content.SuggestedRecurrence ??= new Recurrence();
                // A drop outside any category, or where no ancestor is a category, adds the item
                // at root. Otherwise the category path also schedules the item into the category's
                // timeline occurrences.
                if (parent == null)
                {
                    AddContent(content);
                }
                else
                {
                    AddNewContentToCategory(content, parent);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of the content type specified, sets the workflow status for the content,
        /// opens a dialog to enter data for the new content instance , then creates and adds the new item to the specified category node.<br/><br/>
        ///
        /// If the item was added successfully, returns the newly created content instance,
        /// or <c>null</c> otherwise (including if the user didn't finish entering data in the dialog).
        /// </summary>
        /// <param name="contentType">.NET Type for the content instance to create.</param>
        /// <param name="parentCategory"><see cref="ContentCategory"/> object to become the parent of the new content instance.</param>
        /// <returns>Newly created content instance if it was added successfully, or <c>null</c> otherwise
        /// (including if the user didn't finish entering data in the dialog).</returns>
        public Content CreateNewContent(Type contentType, ContentCategory parentCategory)
        {
            // No permission check runs here before the dialog. The checks inside AddContent or
            // AddNewContentToCategory decide whether the item is added.
            var c = NewContent(contentType);
            c.CreationTime = DateTime.Now;
            c.SuggestedRecurrence ??= new Recurrence();
            SetWorkflowStatus(parentCategory, c);
            var success = parentCategory == null ? AddContent(c) : AddNewContentToCategory(c, parentCategory);
            if (!success) { return null; }
            return c;
        }

        /// <summary>
        /// Creates an empty category with a fresh Recurrence and adds it at root or under
        /// parentCategory, through the same properties dialog that content uses. Returns null when
        /// the user cancels or a check fails.
        /// </summary>
        public ContentCategory CreateAndAddCategory(ContentCategory parentCategory = null)
        {
            var c = new ContentCategory();
            c.CreationTime = DateTime.Now;
            c.SuggestedRecurrence = new Recurrence();
            var resp = parentCategory == null ? AddContent(c) : AddNewContentToCategory(c, parentCategory);
            if (!resp) { return null; }
            return c;
        }

        /// <summary>
        /// Adds an item at root level. AddContentSilently runs the dialog and storage; then a root
        /// row is created, the grid is re-sorted and the new node is scrolled into view. Returns
        /// false without touching the grid when the check or the dialog fails.
        /// </summary>
        public bool AddContent(Content c)
        {
            bool added = false;
            if (AddContentSilently(c, null))
            {
                AddContentRow(c);

                if (TryGetValue(c.UniqueId, out var node))
                {
                    node.EnsureVisible();
                }

                added = true;
            }

            return added;
        }

        /// <summary>
        /// Checks, opens the properties editor and stores the item, but creates no grid row;
        /// callers add the row themselves. parent is used only for the permission check. On success
        /// the id goes into _newItems, which makes its row highlighted when the row is built.
        /// </summary>
        public bool AddContentSilently(Content c, ContentCategory parent)
        {
            if (OpChecker.CheckAddContent(c, parent, DataProviderService))
            {
                string propertiesTitle = ContentDescriptor.MediaType(c) + " Properties";
                // An ACL is edited along with the item only when the database is secured and the
                // current user is an administrator. Otherwise it stays null and no access list is
                // written.
                var acl = DataProviderService.IsSecured && DataProviderService.IsAdministrator ? new AccessControlList(c) : null;
                if (ContentPropertiesFormFactory.EditEntity(c, acl, propertiesTitle, DataProviderService, VisibleIds))
                {
                    if (c.IsFileBased())
                    {
                        EnsureContentExists(c);
                    }

                    // Storage happens only after the dialog confirms, so a cancelled dialog leaves
                    // the database unchanged.
                    DataProviderService.AddContent(c);
                    _newItems.Add(c.UniqueId);

                    _grid.Select();

                    // The ACL is saved after AddContent, with LevelId set from the content's
                    // UniqueId as it stands after storing.
                    if (acl != null)
                    {
                        acl.LevelId = c.UniqueId;
                        DataProviderService.SetAclForEntity(c, acl);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves items into category. contents maps each item to the category it now sits in, or to
        /// null for root. Permission is checked for adding to the target, for taking root-level
        /// categories off the root, and once for each distinct source category. Any failing check
        /// leaves everything unchanged. Then each item is removed from its source, added to the
        /// target and has its node moved under the target node, and the timeline is refreshed if
        /// either side is scheduled.
        /// </summary>
        public void AddContentToCategory(ContentCategory category, IDictionary<Content, ContentCategory> contents)
        {
            if (OpChecker.CheckCategoryChange(category, contents.Keys, true, DataProviderService))
            {
                // Moving a category that has no parent counts as removing it from the root, which
                // needs the same right as deleting a root-level category.
                if (contents.Keys.Any(
                        content => content.Parent == null && content is ContentCategory) &&
                    !OpChecker.CanDeleteContentCategory(null, DataProviderService))
                {
                    return;
                }

                var success = true;
                // Source categories are tracked by UniqueId so each one is checked once, together
                // with every item leaving it. For example, items a and b from category X and item
                // c from category Y give two checks: X with {a, b} and Y with {c}.
                ISet<Guid> visitedContentCategories = new HashSet<Guid>();
                foreach (var currentCategory in contents.Values)
                {
                    if (currentCategory != null && !visitedContentCategories.Contains(currentCategory.UniqueId))
                    {
                        ICollection<Content> contentList = new List<Content>();
                        foreach (var content in contents.Keys)
                        {
                            // Grouping compares the dictionary values by reference, while the
                            // visited tracking above uses UniqueId.
                            if (ReferenceEquals(contents[content], currentCategory))
                            {
                                contentList.Add(content);
                            }
                        }

                        success = OpChecker.CheckCategoryChange(currentCategory, contentList, false, DataProviderService);
                        visitedContentCategories.Add(currentCategory.UniqueId);
                    }

                    // The first failing source check ends the loop, and through success it also
                    // cancels the whole move.
                    if (!success) { break; }
                }

                if (success)
                {
                    // The target's scheduled occurrences are gathered once. Each source's
                    // occurrences are appended in the loop, so timelineLevels is non-empty when
                    // either side appears in the timeline.
                    var schCategories = DataProviderService.FindScheduledOccurrences(category);
                    var timelineLevels = new List<ScheduledContent>(schCategories);
                    // The target category must already have a node, because ItemMap's indexer
                    // throws otherwise.
                    var categoryNode = ItemMap[category.UniqueId];
                    foreach (var kvp in contents)
                    {
                        Content content = kvp.Key;
                        ContentCategory contentCategory = kvp.Value;
                        if (contentCategory != null)
                        {
                            var schContentCategories = DataProviderService.FindScheduledOccurrences(contentCategory);
                            timelineLevels.AddRange(schContentCategories);
                            RemoveContentFromCategory(content, contentCategory, schContentCategories);
                        }

                        // If the target refuses the item, its node stays where
                        // RemoveContentFromCategory left it: at root level when the item had a
                        // source category.
                        if (AddContentToCategory(content, category, schCategories))
                        {
                            var node = ItemMap[content.UniqueId];
                            // The node is deselected and detached first so it can be re-parented
                            // under the target node.
                            node.Selected = false;
                            node.Remove();
                            AddContentNodeToCategoryNode(categoryNode, node, category);
                        }
                    }

                    if (timelineLevels.Any())
                    {
                        Mediator.RefreshPreviewAndTimeline();
                    }
                }
            }
        }

        /// <summary>
        /// Duplicates originalContent into category. The permission checks run on an unsaved clone
        /// marked New, so they judge the duplicate as a new item rather than as an item with its
        /// current status. Only then does CopyContent create the stored copy, which is scheduled
        /// and given a node.
        /// </summary>
        public bool AddDuplicatedContentToCategory(Content originalContent, ContentCategory category)
        {
            var addedDuplicate = false;
            var check = (Content)originalContent.Clone();
            check.WorkflowStatus = ApprovalStatus.New;
            if (OpChecker.CheckCategoryChange(category, new List<Content> { check }, true, DataProviderService) &&
                OpChecker.CheckAddContent(check, category, DataProviderService))
            {
                var content = DataProviderService.CopyContent(originalContent);
                AddInstantiatedContentToCategory(content, category, out bool updateTimelineAndPreview);
                if (updateTimelineAndPreview)
                {
                    Mediator.RefreshPreviewAndTimeline();
                }

                addedDuplicate = true;
                // Re-sorts so the new row takes its sorted place.
                _grid.Sort();
            }

            return addedDuplicate;
        }

        /// <summary>
        /// Duplicates an item at root level; a category must also pass the sub-category check
        /// against the root. A duplicated category is rebuilt together with its subtree, and any
        /// other item gets a single root row. Returns true once the checks pass and the copy has
        /// been attempted, even if CopyContent returned null and no row was added.
        /// </summary>
        public bool DuplicateContent(Content c)
        {
            var duplicated = false;

            if (OpChecker.CheckAddContent(c, null, DataProviderService))
            {
                if (!(c is ContentCategory) || CheckCreateSubCategory(null, new[] { c }))
                {
                    var content = DataProviderService.CopyContent(c);
                    if (content != null)
                    {
                        if (content is ContentCategory cc)
                        {
                            // AddContentCategoryRow walks cc.Nodes and builds rows for the
                            // sub-categories and contents beneath it. AddContentRow builds one
                            // root row and counts it.
                            AddContentCategoryRow(cc, null);
                            _grid.Sort();
                        }
                        else
                        {
                            AddContentRow(content);
                        }
                    }

                    duplicated = true;
                }
            }

            return duplicated;
        }

        /// <summary>
        /// Adds a brand-new item to category. The category change is checked before the properties
        /// dialog, and storage happens in AddContentSilently. Only after that is the item put into
        /// the category model, scheduled into its timeline occurrences and given a node.
        /// </summary>
        public bool AddNewContentToCategory(Content content, ContentCategory category)
        {
            bool added = false;
            var checkContents = new List<Content> { content };
            if (OpChecker.CheckCategoryChange(category, checkContents, true, DataProviderService) && AddContentSilently(content, category))
            {
                AddInstantiatedContentToCategory(content, category, out bool updateTimelineAndPreview);

                if (updateTimelineAndPreview)
                {
                    Mediator.RefreshPreviewAndTimeline();
                }

                _grid.Sort();

                added = true;
            }

            return added;
        }

        /// <summary>
        /// Builds a new instance of type, preferring a copy of the database's configured default
        /// for that type so new items inherit preset values. Without settings or a default,
        /// Activator needs a public parameterless constructor, and type must derive from Content
        /// for the cast.
        /// </summary>
        public Content NewContent(Type type)
        {
            var levelDefaults = DataProviderService.Settings?.GetDefault(type);
            return levelDefaults == null ?
                (Content)Activator.CreateInstance(type) :
                BaseLevel.CopyLevel<Content>(levelDefaults);
        }

        /// <summary>
        /// Delegates to the grid; isHeaderRow reports whether the point fell on the header row.
        /// </summary>
        public ITreeGridNode ContentGridMouseClickHitTest(Point point, out bool isHeaderRow)
        {
            return _grid.MouseClickHitTest(point, out isHeaderRow);
        }

        /// <summary>
        /// Moves items out of their categories back to root level. Each item belongs to the first
        /// category whose Contents list its id, and items in no category are ignored. Categories
        /// are then processed one at a time. A failed removal check stops processing at that
        /// category, and the categories already handled stay changed.
        /// </summary>
        public void RemoveFromCategory(ICollection<Content> contentsToRemove)
        {
            // The items end up at root level, so the sub-category rule is checked first against a
            // null (root) category.
            if (!CheckCreateSubCategory(null, contentsToRemove))
            {
                return;
            }

            var contentCategories = DataProviderService.FindContentCategoryItems();
            IDictionary<ContentCategory, ICollection<Content>> categoryContentMap =
                new Dictionary<ContentCategory, ICollection<Content>>();

            // Find category for each content item
            foreach (var i in contentsToRemove)
            {
                foreach (var c in contentCategories)
                {
                    if (c.Contents.Values.Contains(i.UniqueId))
                    {
                        ICollection<Content> newList;
                        if (!categoryContentMap.TryGetValue(c, out newList))
                        {
                            // A HashSet stops an item from being listed twice for the same
                            // category.
                            newList = new HashSet<Content>();
                            categoryContentMap[c] = newList;
                        }

                        newList.Add(i);
                        break;
                    }
                }
            }

            var updatedCategories = new List<Guid>();
            foreach (var kvp in categoryContentMap)
            {
                var c = kvp.Key;
                var schCategories = DataProviderService.FindScheduledOccurrences(c);

                if (!CheckCategoryChange(c, kvp.Value, false))
                {
                    break;
                }

                foreach (var content in kvp.Value)
                {
                    RemoveContentFromCategory(content, c, schCategories);
                }

                // Occurrences are cast to ScheduledCategory to collect their ids, and any
                // collected id triggers the refresh below.
                updatedCategories.AddRange(schCategories.Cast<ScheduledCategory>().Select(schCategory => schCategory.UniqueId));
            }

            // Update timeline and preview
            if (updatedCategories.Any())
            {
                Mediator.RefreshPreviewAndTimeline();
            }
        }

        /// <summary>
        /// Deletes with confirmation while autosave is paused. The finally block resumes autosave
        /// even if the deletion throws.
        /// </summary>
        public void DeleteContents(IList<Content> contents)
        {
            try
            {
                Autosave.Pause();
                DeleteContents(contents, true);
            }
            finally
            {
                Autosave.Resume();
            }
        }

        /// <summary>
        /// Deletes items and, for categories, their whole subtrees. Steps in order: expand the
        /// selection, gather referring items, check permissions and workflow state, check
        /// references, confirm, then delete bottom-up while clearing references. Null or empty
        /// input, or a missing data provider, returns at once.
        /// </summary>
        public void DeleteContents(IList<Content> contents, bool showConfirmation)
        {
            var dataHelper = DataProviderService;
            if (contents is null || !contents.Any() || dataHelper is null) { return; }

            // categories holds every category found while walking the selection. contentItems
            // holds the non-category items plus categories that are already empty. A non-empty
            // category is deleted only after its last child is gone.
            DetermineContentToDelete(contents, dataHelper, out IEnumerable<ContentCategory> categories, out IEnumerable<Content> contentItems);
            // References are looked up only for contentItems. A non-empty category has no entry
            // here and later gets a check result built on the spot.
            var referringItems = dataHelper.FindContentReferences(contentItems);

            if (CheckDeleteContents(contents) &&
                CheckClearContentReferences(referringItems, contentItems, dataHelper, out IDictionary<Guid, DeleteReferringItemsCheckResult> checkResults))
            {
                // When showConfirmation is false the prompt is skipped, but the permission and
                // reference checks above still run. The message names the item only when the
                // caller passed exactly one.
                if (showConfirmation)
                {
                    var msg = contents.Count == 1 ?
                        $"Are you sure you want to delete the content '{contents[0].Name}'?" :
                        "Are you sure you want to delete these content items?";
                    if (!DialogDispatcher.ShowPromptMessage(msg, "Confirm Content Deletion")) { return; }
                }

                // Delete Confirmed
                if (CheckReferencesForDeletion(contentItems, ContentRefType.Content, referringItems))
                {
                    _grid.BeginInit();
                    foreach (var c in contentItems)
                    {
                        // Perform DFS so we delete sub-items first
                        var contentToDelete = new Stack<Content>();
                        contentToDelete.Push(c);
                        while (contentToDelete.Any())
                        {
                            var item = contentToDelete.Pop();
                            // Items with no check result, meaning nothing referred to them, get a
                            // default result, which ClearContentReferences processes like any
                            // other.
                            var checkResult = checkResults.ContainsKey(item.UniqueId) ? checkResults[item.UniqueId] : new DeleteReferringItemsCheckResult();
                            ClearContentReferences(checkResult, item, dataHelper);

                            if (dataHelper.Delete(item))
                            {
                                var map = ItemMap;
                                if (map.TryGetValue(item.UniqueId, out var node) && node != null)
                                {
                                    node.Selected = false;
                                    var parentNode = node.Parent;
                                    // Only nodes inside a real category node take this branch;
                                    // root rows skip the category bookkeeping.
                                    if (parentNode != null &&
                                        !parentNode.IsRoot &&
                                        map.TryGetKey(parentNode, out var parentId) && Guid.Empty != parentId)
                                    {
                                        var parent = (ContentCategory)item.Parent;
                                        var schCategories = DataProviderService.FindScheduledOccurrences(parent);
                                        RemoveContentFromCategory(item, parent, schCategories);
                                        // Worked example: deleting category A with children x and
                                        // y puts x and y in contentItems and A in categories.
                                        // Deleting y empties A, so A gets a success check result
                                        // and is pushed onto the stack, and the next pop deletes A
                                        // itself.
                                        if (parent != null &&
                                            !parent.Contents.Values.Any() &&
                                            categories.Contains(parent))
                                        {
                                            // A category reached this way had no reference check
                                            // earlier, so its own scheduled occurrences become its
                                            // check result.
                                            if (!checkResults.ContainsKey(parent.UniqueId))
                                            {
                                                var parentSchCategories = dataHelper.FindScheduledOccurrences(parent);
                                                checkResults[parent.UniqueId] = new DeleteReferringItemsCheckResult(parentSchCategories, new List<ILevel>(), DeleteStatus.Success);
                                            }

                                            contentToDelete.Push(parent);
                                        }
                                    }

                                    // The node leaves the grid and ItemMap together so the two
                                    // stay consistent. ItemCount and _visibleContentIds track only
                                    // non-category items.
                                    _grid.RemoveNode(node);
                                    map.Remove(node);
                                    if (!(item is ContentCategory))
                                    {
                                        ItemCount--;
                                    }

                                    _visibleContentIds.Remove(item.UniqueId);
                                }
                            }
                        }
                    }

                    _grid.EndInit();
                }

                // Update timeline and preview
                Mediator.RefreshPreviewAndTimeline();
            }
        }

        /// <summary>
        /// Uploads the selected contents to the cloud database. A preview player context and cloud
        /// access settings feed CloudUploadController, which works out the uploads, with the grid's
        /// current sort columns passed as sort definitions. A subscriber to
        /// ShowUploadDialogRequested then runs the dialog.
        /// </summary>
        public void UploadContents(IEnumerable<Content> selectedContents)
        {
            // Upload is only available against a Zalvatro Cloud database. Empty selection or
            // missing settings return silently.
            if (selectedContents is null || !selectedContents.Any() || DataProviderService?.Settings is null || !DataProviderService.Settings.IsZalvatroCloudDatabase) { return; }
            var playerContext = new BasicContext(Machine.CreatePreviewMachine(DataProviderService), DataProviderService);
            var cloudSettings = new CloudAccessSettings
            {
                BaseUrl = UiUtil.GetZalvatroCloudUrl(),
                TokenContainer = Mediator.CloudTokenContainer,
                CompanyId = DataProviderService.Settings.ZalvatroCloudCompanyId
            };
            var cloudUploadController = new CloudUploadController(cloudSettings, OpChecker, playerContext, DataProviderService, DialogDispatcher);
            var uploadItems = cloudUploadController.GetUploads(selectedContents, GetContentSortDefinitions());
            if (uploadItems != null && uploadItems.Any())
            {
                // The view model is disposed when the method leaves this block, after the dialog
                // has returned and the URLs have been applied.
                using var uploadDialogVM = new UploadDialogViewModel(
                    uploadItems,
                    cloudSettings,
                    playerContext,
                    DataProviderService.Settings.UploadConnectionProperties);
                var eventArgs = new UploadDialogEventArgs(uploadDialogVM);
                ShowUploadDialogRequested?.Invoke(this, eventArgs);
                if (eventArgs.DialogResult.HasValue &&
                    eventArgs.DialogResult.Value)
                {
                    // UpdateContentUrls yields pairs. When both elements are the same object, the
                    // item was updated in place and is just saved and re-sorted; otherwise a
                    // working copy is committed and the rows are swapped.
                    foreach (var (oldContent, newContent) in cloudUploadController.UpdateContentUrls(uploadDialogVM.Items))
                    {
                        if (ReferenceEquals(oldContent, newContent))
                        {
                            UpdateContent(oldContent);
                        }
                        else
                        {
                            DataProviderService.CommitWorkingCopy(oldContent);
                            ReplaceContentRow(newContent, oldContent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole grid from the database and returns the number of non-category content
        /// rows, which also becomes ItemCount. Expanded and selected ids are captured first and
        /// reapplied to the new nodes, so a reload keeps the user's tree state. With no grid or
        /// data provider, ItemCount becomes 0.
        /// </summary>
        public int LoadContentGrid()
        {
            var grid = _grid;
            var itemCount = 0;
            var dataHelper = DataProviderService;
            if (grid == null || dataHelper == null)
            {
                ItemCount = itemCount;
                return itemCount;
            }

            var expandedIds = new HashSet<Guid>();
            var selectedIds = new HashSet<Guid>();
            // This must run before ItemMap is cleared, because the map is what turns the existing
            // nodes back into ids.
            TreeUtil.GetExpandedSelected(grid.TypedRows, ItemMap, expandedIds, selectedIds);

            grid.BeginUpdate();
            try
            {
                _visibleContentIds.Clear();
                ItemMap.Clear();

                var rows = grid.Rows;
                rows.Clear();
                var categoryIds = dataHelper.FindContentCategories();
                var topCategoryIds = dataHelper.FindTopCategories();
                ISet<Guid> contentsInCategories = new HashSet<Guid>();
                IDictionary<KeyValuePair<ContentCategory, IList>, IList<Guid>> categoryInfos =
                    new Dictionary<KeyValuePair<ContentCategory, IList>, IList<Guid>>();

                if (categoryIds != null)
                {
                    // Every category is visited, top-level or not, so contentsInCategories
                    // collects the children of all of them. Only viewable top-level categories get
                    // a node here; nested ones are built by PopulateContentRows.
                    foreach (var categoryId in categoryIds)
                    {
                        if (dataHelper.FindContent(categoryId) is ContentCategory category)
                        {
                            var isViewable = OpChecker.CanViewContent(category, dataHelper);
                            var isTopCategory = isViewable && topCategoryIds.Contains(category.UniqueId);

                            ITreeGridNode node = null;
                            if (isTopCategory)
                            {
                                node = AddContentNode(rows, category);
                                if (expandedIds.Contains(categoryId))
                                {
                                    node.Expanded = true;
                                }

                                if (selectedIds.Contains(categoryId))
                                {
                                    node.Selected = true;
                                }
                            }

                            var childIds = category.Contents.Values;
                            if (childIds != null && childIds.Any())
                            {
                                IList<Guid> categoryContents = new List<Guid>();
                                foreach (var contentId in childIds)
                                {
                                    // An id already claimed by an earlier category is skipped, so
                                    // an item listed in two categories appears under the first one
                                    // visited. Children of categories the user cannot view are not
                                    // recorded, so the root filter below does not exclude them on
                                    // that account.
                                    if (contentsInCategories.Contains(contentId) || !isViewable)
                                    {
                                        continue;
                                    }

                                    categoryContents.Add(contentId);
                                    contentsInCategories.Add(contentId);
                                }

                                // Child lists are kept only for top categories, keyed by the
                                // category and the Items list of its node that the rows go into.
                                if (isTopCategory)
                                {
                                    categoryInfos[new KeyValuePair<ContentCategory, IList>(category, node.Items)] = categoryContents;
                                }
                            }
                        }
                    }
                }

                // Root-level items are the contents that are neither children of a recorded
                // category nor listed by FindSubContents.
                ISet<Guid> subContents = new HashSet<Guid>(dataHelper.FindSubContents());
                var contentIds = dataHelper
                    .FindContents()
                    .Where(c => !contentsInCategories.Contains(c) && !subContents.Contains(c))
                    .ToList();

                // All placeholder rows share this icon until FillContentNode sets each row's own
                // icon.
                var contentImageIndex = grid.ImageIndexOfKey(LevelManager.ImageKeyForLevel(new GoogleEarthContent(), DataProviderService));

                var addedCount = 0;
                if (contentIds != null)
                {
                    addedCount = AddContentRows(null, rows, contentIds, contentImageIndex, expandedIds, selectedIds);
                    itemCount += addedCount;
                }

                // Category children are added after the root rows. Each call recurses into nested
                // categories through PopulateContentRows, and its count covers the whole subtree.
                foreach (var categoryKVP in categoryInfos)
                {
                    addedCount = AddContentRows(categoryKVP.Key.Key, categoryKVP.Key.Value, categoryKVP.Value, contentImageIndex, expandedIds, selectedIds);
                    itemCount += addedCount;
                }
            }
            finally
            {
                // EndUpdate runs in finally, so a failure while loading does not leave the grid in
                // update mode.
                grid.EndUpdate();
            }

            // Recalculating and sorting happen only after updates have ended.
            grid.RecalculateGrid();
            grid.Sort();
            ItemCount = itemCount;
            return itemCount;
        }

        /// <summary>
        /// The Status column appears only when workflow is enabled, and it is hidden when there are
        /// no settings.
        /// </summary>
        public void FilterContentGridColumns()
        {
            _grid.SetColumnVisible("Status", DataProviderService.Settings != null && DataProviderService.Settings.WorkflowEnabled);
        }

        /// <summary>
        /// Captures the grid's current column layout as the default before applying the saved
        /// order. ResetColumnOrder later restores that captured layout, so it depends on this
        /// method having run first.
        /// </summary>
        public void RestoreColumnOrder(Properties.Settings settings)
        {
            ColumnSettingsDefault = _grid.GetColumnSettings();
            _grid.RestoreColumnOrderForGrid(_gridColumnMap, settings.ContentColumns);
        }

        public void RestoreColumnVisibility(Properties.Settings settings)
        {
            _grid.RestoreColumnVisibilityForGrid(settings.ContentColumns);
        }

        public void ResetColumnOrder(Properties.Settings settings)
        {
            // Writes the captured default layout back into settings and reapplies it to the grid.
            settings.ContentColumns = ColumnSettingsDefault;
            _grid.RestoreColumnOrderForGrid(_gridColumnMap, settings.ContentColumns);
        }

        public void SaveTreeGridSettings(Properties.Settings userSettings)
        {
            userSettings.ContentColumns = _grid.GetColumnSettings();
        }

        #endregion

        #region Update UI Methods

        /// <summary>
        /// Saves the content through the data provider and re-sorts so the edited row moves to its
        /// sorted place.
        /// </summary>
        private void UpdateContent(Content content)
        {
            MarkContentEditedAndUpdateViews(content);
            _grid.Sort();
        }

        /// <summary>
        /// Adds a collection of content to the tree.<br/><br/>
        ///
        /// Returns the number of content rows that weren't category rows, i.e. the number of actual content rows added.
        /// </summary>
        private int AddContentRows(ContentCategory parent, IList rows, ICollection<Guid> contentIds, int iconIndex, ISet<Guid> expandedIds, ISet<Guid> selectedIds)
        {
            // Works in two passes. The first checks each id against the database, hidden working
            // copies and view rights, keeping the accepted items and counting the non-category
            // ones. Then placeholder rows are created for the accepted ids, and
            // PopulateContentRows fills them and recurses into sub-categories. The return value
            // adds both counts: for example, 2 items here plus 3 inside a sub-category gives 5.
            int count = 0;

            // Load all content rows up front, then populate them.
            var llla = new ListLoadArgs<Content>(parent, new Dictionary<Guid, Content>(), contentIds, rows, expandedIds, selectedIds);
            var lastContents = llla.Items;
            var dataHelper = DataProviderService;

            foreach (var id in llla.ItemIds)
            {
                var content = dataHelper.FindContent(id); // DB request.
                if (content != null)
                {
                    // Under workflow, items that have a working copy are left out of the grid, and
                    // items the user cannot view are dropped as well.
                    if (!HasWorkingCopy(content) && OpChecker.CanViewContent(content, dataHelper))
                    {
                        lastContents[id] = content;
                        AddVisibleContentId(content);
                        if (!(content is ContentCategory))
                        {
                            count++;
                        }
                    }
                    else
                    {
                        lastContents.Remove(id);
                    }
                }
                else
                {
                    // A dangling id is only logged. No row is created for it, and the category
                    // keeps the id.
                    Logger.Warn($"Category {parent} references a content id {id} that does not exist in the database.");
                }
            }

            // Rows are created only for the accepted ids and registered in ItemMap, so the
            // population pass can find them by id.
            AddLoadingRows(rows, ItemMap, lastContents.Keys, iconIndex, expandedIds, selectedIds);
            var populatedCount = PopulateContentRows(llla);

            count += populatedCount;
            return count;
        }

        /// <summary>
        /// Fills each placeholder row with real values, sets each item's Parent to the category
        /// being loaded (null at root) and recurses into sub-categories. Returns the number of
        /// non-category items found in those subtrees. Entries with a null value are logged, and
        /// their nodes are removed after the loop.
        /// </summary>
        private int PopulateContentRows(ListLoadArgs<Content> llla)
        {
            int count = 0;
            var itemsById = llla.Items;
            ContentCategory cc = llla.Parent;
            var map = ItemMap;

            IList<KeyValuePair<Guid, ITreeGridNode>> removeNodes = new List<KeyValuePair<Guid, ITreeGridNode>>();
            foreach (var kvp in itemsById)
            {
                var content = kvp.Value;
                // Ids without a node are skipped; AddLoadingRows normally creates one for each
                // key.
                if (!map.TryGetValue(kvp.Key, out var node) || node == null)
                {
                    continue;
                }

                if (content == null)
                {
                    Logger.Error("Content for ID \"" + kvp.Key + "\" appears to be missing.");
                    removeNodes.Add(new KeyValuePair<Guid, ITreeGridNode>(kvp.Key, node));
                    continue;
                }

                // Parent is assigned during loading, and later code such as ReplaceContentRow and
                // CheckDeleteContents reads it through content.Parent.
                content.Parent = cc;

                FillContentNode(content, node);

                if (content is ContentCategory cc2)
                {
                    // Nested categories use the same placeholder icon as the top-level load.
                    var imageIndex = _grid.ImageIndexOfKey(LevelManager.ImageKeyForLevel(new GoogleEarthContent(), DataProviderService));
                    var childItems = new List<Guid>(cc2.Contents.Values.Count);
                    foreach (var childItem in cc2.Contents.Values)
                    {
                        childItems.Add(childItem);
                    }

                    var childCount = AddContentRows(cc2, node.Items, childItems, imageIndex, llla.ExpandedIds, llla.SelectedIds);

                    count += childCount;
                }
            }

            // Each node for missing content is detached from its parent's Items. When that parent
            // maps to a category, the id is also removed from the category and the category's row
            // is refilled.
            if (removeNodes.Any())
            {
                foreach (var kvp in removeNodes)
                {
                    if (kvp.Value.Parent is null) { continue; }

                    kvp.Value.Parent.Items.Remove(kvp.Value);
                    if (!map.TryGetKey(kvp.Value.Parent, out var id))
                    {
                        continue;
                    }

                    if (DataProviderService.FindContent(id) is ContentCategory category)
                    {
                        category.RemoveContent(kvp.Key);
                        FillContentNode(category, kvp.Value.Parent);
                    }
                }
            }

            return count;
        }

        #endregion

        /// <summary>
        /// Returns the working copy, found through RelatedItemId, when workflow is enabled and a
        /// working copy exists; otherwise returns c itself.
        /// </summary>
        public Content GetContentWorkingCopy(Content c)
        {
            var vc = c;
            if (HasWorkingCopy(vc))
            {
                vc = DataProviderService.FindContent(vc.RelatedItemId);
            }

            return vc;
        }

        /// <summary>
        /// Downloads using a player context built for a preview machine from the current database.
        /// </summary>
        public async Task DownloadContentAsync(Content c)
        {
            var playerContext = new BasicContext(Machine.CreatePreviewMachine(DataProviderService), DataProviderService);
            await DownloadContentAsync(c, playerContext);
        }

        /// <summary>
        /// Downloads the item's DynamicUrl through a progress dialog, then lets the user move the
        /// temporary file to a chosen location. The suggested name is the content name cleaned with
        /// "_", plus the extension of the downloaded file: a local file name ending in ".mp4" adds
        /// ".mp4". Items without a URL do nothing. A cancel is silent; other errors are logged and
        /// shown.
        /// </summary>
        public async Task DownloadContentAsync(Content c, IPlayerContext context)
        {
            var url = c.DynamicUrl;
            if (!DynamicUrl.IsNullOrEmpty(url))
            {
                DynamicUrlDownloadResult result = null;
                var body = $"Downloading content file for '{c.Name}'.";
                var header = "Download Content";
                using (var downloader = new DynamicUrlDownloader(url, context, Signage.Settings.DownloadService))
                {
                    try
                    {
                        result = await DialogDispatcher.DownloadUsingSimpleTaskDialog(body, header, downloader);
                        // A null result, or a result without a stream, means there is nothing to
                        // save.
                        if (result is not null && result.Stream != null)
                        {
                            string saveAs = IOUtils.CleanFileName(c.Name, "_");
                            string extension = IOPath.GetExtension(result.LocalFileName());
                            if (!string.IsNullOrWhiteSpace(extension))
                            {
                                saveAs += extension;
                            }

                            DialogDispatcher.MoveFile(result.TempPath, ContentDescriptor.FileDialogFilter(c), saveAs);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // The user canceled the download, nothing to do
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unexpected exception while downloading file.", ex);
                        DialogDispatcher.ShowErrorMessage($"Unexpected error while downloading file:\n{ex.Message}", "Error Downloading File");
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the row for content if it has a node; items that are not in the grid are
        /// ignored.
        /// </summary>
        public void UpdateContentNode(Content content)
        {
            var id = content.UniqueId;
            if (TryGetValue(id, out var node) && node != null)
            {
                FillContentNode(content, node);
            }
        }

        /// <summary>
        /// Needs no permission: returns true only for feed content.
        /// </summary>
        public static bool CanViewContentFeed(Content c)
        {
            return c is ContentFeedContent;
        }

        /// <summary>
        /// This and the Can* members below only delegate to OpChecker or WorkflowPermissionsManager
        /// with the current data provider. They query permissions without changing anything.
        /// </summary>
        public bool CanPreviewContent(Content c)
        {
            return OpChecker.CanPreviewContent(c, DataProviderService);
        }

        /// <summary>
        /// Only administrators can view history.
        /// </summary>
        public bool CanViewHistory()
        {
            return DataProviderService.IsAdministrator;
        }

        /// <summary>
        /// True when the properties factory has a layout editor for this item.
        /// </summary>
        public static bool CanEditContentLayout(Content c)
        {
            return ContentPropertiesFormFactory.ContentPropertyWormhole(c, WormholePropertyType.Layout) != null;
        }

        public static bool CanEditContentWayfinding(Content c)
        {
            return ContentPropertiesFormFactory.ContentPropertyWormhole(c, WormholePropertyType.Wayfinding) != null;
        }

        public bool CanAddToCategory(Content c)
        {
            return OpChecker.CanAddToCategory(c, DataProviderService);
        }

        public bool CanAddCategoryToCategory(Content c)
        {
            return OpChecker.CanAddCategoryToCategory(c, DataProviderService);
        }

        public bool CanRemoveFromCategory(Content c)
        {
            return OpChecker.CanRemoveFromCategory(c, DataProviderService);
        }

        public bool CanDuplicateInCategory(Content c)
        {
            return OpChecker.CanDuplicateInCategory(c, DataProviderService);
        }

        public bool CanRequestApproval(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanRequestApproval(wfItem, DataProviderService);
        }

        public bool CanSelfApprove(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanSelfApprove(wfItem, DataProviderService);
        }

        public bool CanApproveOrReject(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanApproveOrRejectItem(wfItem, DataProviderService);
        }

        public bool CanCancelApprovalRequest(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanCancelApprovalRequest(wfItem, DataProviderService);
        }

        public bool CanRevertToApproved(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanRevertToApproved(wfItem, DataProviderService);
        }

        public bool CanViewWorkflowHistory(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanViewWorkflowHistory(wfItem, DataProviderService);
        }

        public bool CanViewProperties(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanViewProperties(wfItem, DataProviderService);
        }

        #region Private Methods

        /// <summary>
        /// Expands a selection for deletion by walking categories depth-first with a stack. Every
        /// category found goes into categories, and every non-category item and every empty
        /// category goes into contentItems. A child id that no longer resolves is removed from the
        /// category's Contents, and if that empties the category, the category itself becomes a
        /// deletable item. Null entries in contents are ignored.
        /// </summary>
        private static void DetermineContentToDelete(IList<Content> contents, IDataProviderService dataHelper, out IEnumerable<ContentCategory> categories, out IEnumerable<Content> contentItems)
        {
            var categoriesToExplore = new Stack<ContentCategory>();
            var allCategories = new List<ContentCategory>();
            var allContents = new List<Content>();

            foreach (var content in contents)
            {
                if (content is ContentCategory c)
                {
                    categoriesToExplore.Push(c);
                    allCategories.Add(c);
                }
                else if (content != null)
                {
                    allContents.Add(content);
                }
            }

            while (categoriesToExplore.Any())
            {
                var c = categoriesToExplore.Pop();
                if (!c.Contents.Any())
                {
                    allContents.Add(c);
                    continue;
                }

                // Iterates a copy of the ids, because dangling ones are removed from Contents
                // during the loop.
                foreach (var id in c.Contents.Values.ToList())
                {
                    var child = dataHelper.FindContent(id);
                    if (child is ContentCategory categoryChild)
                    {
                        categoriesToExplore.Push(categoryChild);
                        allCategories.Add(categoryChild);
                    }
                    else if (child != null)
                    {
                        allContents.Add(child);
                    }
                    else
                    {
                        // The entry is removed using the id's string form as the key.
                        c.Contents.Remove(id.ToString());
                        if (!c.Contents.Any())
                        {
                            allContents.Add(c);
                        }
                    }
                }
            }

            categories = allCategories;
            contentItems = allContents;
        }

        /// <summary>
        /// Runs the referring-items check for each item that has referrers and stores each result
        /// by id for the later clearing step. Items without referrers get no entry. It stops at the
        /// first failure, passes the final status to ShowDeleteCheckErrorMessage and returns true
        /// only for Success.
        /// </summary>
        private bool CheckClearContentReferences(IDictionary<Guid, IList<ILevel>> referringItems, IEnumerable<Content> itemsToDelete, IDataLookupHelper dataHelper, out IDictionary<Guid, DeleteReferringItemsCheckResult> checkResults)
        {
            var status = DeleteStatus.Success;
            checkResults = new Dictionary<Guid, DeleteReferringItemsCheckResult>();
            foreach (var item in itemsToDelete)
            {
                if (referringItems.TryGetValue(item.UniqueId, out var itemReferring))
                {
                    var result = DeleteUtils.CheckDeleteContentReferringItems(itemReferring, item, dataHelper);
                    checkResults[item.UniqueId] = result;
                    if (!result.IsSuccess)
                    {
                        status = result.Status;
                        break;
                    }
                }
            }

            ShowDeleteCheckErrorMessage(status);
            return status == DeleteStatus.Success;
        }

        /// <summary>
        /// Administrators skip these checks when workflow is off. Otherwise every selected item
        /// needs delete rights in its parent category, with categories and contents using different
        /// rights. Under workflow, each item must also be New or Approved, its descendants
        /// included. The first failure shows one message and returns false.
        /// </summary>
        private bool CheckDeleteContents(IEnumerable<Content> contents)
        {
            var result = true;
            var dataHelper = DataProviderService;
            var workflow = dataHelper.Settings.WorkflowEnabled;
            if (CurrentUserIsAdmin(dataHelper) && !workflow)
            {
                return result;
            }

            foreach (var content in contents)
            {
                var category = content.Parent as ContentCategory;
                if (!(content is ContentCategory ? OpChecker.CanDeleteContentCategory(category, dataHelper) : OpChecker.CanDeleteContent(category, dataHelper)))
                {
                    DialogDispatcher.ShowErrorMessage("You don't have sufficient permissions to delete all selected items.", "Permissions");
                    result = false;
                    break;
                }

                if (workflow && !WorkflowUtils.ContentIsNewOrApprovedRecursive(content))
                {
                    DialogDispatcher.ShowErrorMessage(
                        "You can only delete items with New or Approved status.",
                        "Workflow Status");
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes references to item before it is deleted. Scheduled items go through Mediator,
        /// sign apps and other contents drop their references, and a content is saved only if
        /// something changed. Database settings have their default items cleaned and written back.
        /// Scheduled apps have the reference removed from their configuration and are then marked
        /// edited.
        /// </summary>
        private void ClearContentReferences(
            DeleteReferringItemsCheckResult checkResult,
            Content item,
            ContentManager.Services.IDataProviderHelper dataHelper)
        {
            Mediator.RemoveScheduledItems(checkResult.ReferringScheduledItems);

            foreach (var referringItem in checkResult.ReferringItems)
            {
                switch (referringItem)
                {
                    case SignApp signApp:
                        signApp.RemoveContentReferences(item);
                        break;
                    case Content refContent:
                        if (refContent.RemoveContentReferences(item))
                        {
                            dataHelper.UpdateContent(refContent);
                        }

                        break;
                    case DatabaseSettings _:
                        // Iterates a snapshot of the default items, because SetDefault writes back
                        // into the settings while the loop runs.
                        foreach (var cc in dataHelper.Settings.DefaultContentItems.ToList())
                        {
                            if (cc.RemoveContentReferences(item))
                            {
                                dataHelper.Settings.SetDefault(cc.GetType(), cc);
                            }
                        }

                        break;
                }
            }

            foreach (var (scheduledApp, config) in checkResult.ReferringScheduledApps)
            {
                config.RemoveContentReference(item.UniqueId, scheduledApp.App.Manifest.MetaParameters);
                Mediator.MarkScheduledContentEditedAndUpdateViews(scheduledApp, true);
            }
        }

        /// <summary>
        /// Removes contentToRemove from category in the model and saves the category. It then
        /// deletes every scheduled instance of that item from each scheduled occurrence of the
        /// category; each entry in schCategories must be a ScheduledCategory, or the foreach cast
        /// throws. Finally the item's node moves to root level and the category's Name cell is
        /// refreshed. Nothing happens if the category did not contain the item.
        /// </summary>
        private void RemoveContentFromCategory(Content contentToRemove, ContentCategory category, ICollection<ScheduledContent> schCategories)
        {
            var removed = category.RemoveContent(contentToRemove);
            if (removed)
            {
                DataProviderService.UpdateContent(category);
                foreach (ScheduledCategory schCategory in schCategories)
                {
                    // A copy of ScheduledContents is iterated, because DeleteContent removes from
                    // the list itself.
                    foreach (var sc in new List<ScheduledContent>(schCategory.ScheduledContents))
                    {
                        if (sc.ContentUniqueId == contentToRemove.UniqueId)
                        {
                            schCategory.DeleteContent(sc);
                            Mediator.DeleteScheduledContent(sc);
                        }
                    }
                }

                MoveContentNodeToTop(contentToRemove);

                if (TryGetValue(category.UniqueId, out var categoryNode) && categoryNode != null)
                {
                    SetContentCategoryNodeName(categoryNode, category);
                }
            }
        }

        /// <summary>
        /// Replaces the row of oldContent with one built from newContent. The new row goes under
        /// the same category node when the old item's category has a node, and at root otherwise.
        /// Passing replace=true keeps ItemCount unchanged, and the root path does not touch
        /// ItemCount. Nothing happens when oldContent has no node.
        /// </summary>
        private void ReplaceContentRow(Content oldContent, Content newContent)
        {
            if (TryGetValue(oldContent.UniqueId, out var node) && node != null)
            {
                node.Remove();
                ItemMap.Remove(oldContent.UniqueId);
                var category = oldContent.Parent as ContentCategory;
                if (category != null && TryGetValue(category.UniqueId, out var categoryNode))
                {
                    AddContentToCategoryNode(newContent, category, categoryNode, true);
                }
                else
                {
                    AddContentNode(_grid.Rows, newContent);
                }

                _grid.Sort();
            }
        }

        /// <summary>
        /// Creates and registers a node for content under categoryNode, fills it, records the id as
        /// visible and scrolls to it. ItemCount grows only for a new non-category item, so
        /// replace=true keeps the count.
        /// </summary>
        private void AddContentToCategoryNode(Content content, ContentCategory category, ITreeGridNode categoryNode, bool replace)
        {
            var contentNode = TreeGridNodeFactory.Create();
            contentNode.Highlighted = _newItems.Contains(content.UniqueId);
            ItemMap[content.UniqueId] = contentNode;

            AddContentNodeToCategoryNode(categoryNode, contentNode, category);
            FillContentNode(content, contentNode);
            AddVisibleContentId(content);

            if (!(content is ContentCategory) && !replace)
            {
                ItemCount++;
            }

            if (TryGetValue(content.UniqueId, out var node))
            {
                node.EnsureVisible();
            }
        }

        /// <summary>
        /// Creates a node for content in nodes, registers it in ItemMap and fills it. The
        /// "Loading..." value remains if FillContentNode returns early because the grid is missing
        /// or disabled. Neither ItemCount nor _visibleContentIds changes here.
        /// </summary>
        private ITreeGridNode AddContentNode(IList nodes, Content content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            var id = content.UniqueId;
            var node = TreeGridNodeFactory.Create();
            node.Highlighted = _newItems.Contains(id);
            node.Value = "Loading...";
            ItemMap[id] = node;

            node.AddToList(nodes);

            FillContentNode(content, node);
            return node;
        }

        /// <summary>
        /// Writes the icon and the column values into node. values has one slot per grid column,
        /// and each column in _gridColumnMap is filled by its function from
        /// GetContentColumnFunctions. A mapped column without a function throws
        /// KeyNotFoundException, and unmapped slots stay null. Nodes outside a grid, or in a
        /// disabled one, are left unchanged.
        /// </summary>
        private void FillContentNode(Content content, ITreeGridNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            var grid = node.TreeGrid;

            // Invisible items shouldn't run calculations
            if (grid == null || !grid.IsEnabled) return;

            grid.BeginUpdate();

            var imageIndex = _grid.ImageIndexOfKey(LevelManager.ImageKeyForLevel(content, DataProviderService));
            node.ImageIndex = imageIndex;
            node.SelectedImageIndex = imageIndex;

            var columnFunctions = GetContentColumnFunctions();
            var values = new object[_grid.ColumnCount];

            foreach (var (colName, col) in _gridColumnMap)
            {
                values[col] = columnFunctions[colName].Invoke(content);
            }

            node.Value = values;

            grid.EndUpdate();
        }

        /// <summary>
        /// Only rewrites FileName through ShareCollection.PathToUnc; no file is checked or created
        /// here.
        /// </summary>
        static void EnsureContentExists(Content content)
        {
            content.FileName = ShareCollection.PathToUnc(content.FileName);
        }

        /// <summary>
        /// Adds a root row for c, counting it unless it is a category, then re-sorts.
        /// </summary>
        private void AddContentRow(Content c)
        {
            if (!(c is ContentCategory))
            {
                ItemCount++;
            }

            AddVisibleContentId(c);
            AddContentNode(_grid.Rows, c);
            _grid.Sort();
        }

        private void AddVisibleContentId(Content content)
        {
            if (content != null && !(content is ContentCategory))
            {
                _visibleContentIds.Add(content.UniqueId);
            }
        }

        #region Column value funcs

        /// <summary>
        /// Ids of non-category items that have rows. It is cleared on reload, updated as rows are
        /// added or deleted, and backs VisibleIds.
        /// </summary>
        private readonly ISet<Guid> _visibleContentIds = new HashSet<Guid>();

        /// <summary>
        /// Maps each column name to the function that computes its value for one content item. A
        /// new dictionary is built on every call, so the Name cell reads the workflow setting
        /// current at that time. FillContentNode and GetContentSortDefinitions look columns up by
        /// these names. Categories show an empty duration, and a null CreationTime gives an empty
        /// date text.
        /// </summary>
        private IDictionary<string, Func<Content, object>> GetContentColumnFunctions()
        {
            return new Dictionary<string, Func<Content, object>>
            {
                { "Name", (c) => new NameLevelValue(c, DataProviderService.Settings.WorkflowEnabled) },
                { "Status", (c) => c.WorkflowStatus },
                { "Description", (c) => c.Description },
                { "MediaType", ContentDescriptor.MediaType },
                { "Recurrence", (c) => c.SuggestedRecurrence },
                { "Duration", (c) => c is ContentCategory ? string.Empty : c.Duration.ToString() },
                { "Location", ContentPathForDisplay },
                { "DeploymentBehavior", (c) => DeploymentBehaviorForDisplay(c.DynamicUrl) },
                { "CreationTime", (c) => c.CreationTime is null ? new DateTextValue(string.Empty) : new DateTextValue(c.CreationTime.Value) },
                { "AlternateContent", (c) => AlternateContentName(c, DataProviderService)},
                { "FallbackContent", (c) => FallbackContentName(c, DataProviderService)},
            };
        }
        #endregion

        /// <summary>
        /// Builds rows for cc and, recursively, for its whole subtree. cc goes under parent's node,
        /// which must already be in ItemMap, or at root when parent is null. Sub-categories recurse
        /// with cc as their parent, and other items are added as counted content rows.
        /// </summary>
        private void AddContentCategoryRow(ContentCategory cc, ContentCategory parent)
        {
            AddVisibleContentId(cc);
            ITreeGridNode categoryNode;
            if (parent != null)
            {
                var parentNode = ItemMap[parent.UniqueId];
                categoryNode = AddContentNode(parentNode.Items, cc);
            }
            else
            {
                categoryNode = AddContentNode(_grid.Rows, cc);
            }

            // Entries of cc.Nodes that are neither a category nor content are skipped.
            foreach (var cl in cc.Nodes)
            {
                if (cl is ContentCategory category)
                {
                    AddContentCategoryRow(category, cc);
                }
                else if (cl is Content content)
                {
                    AddContentToCategoryNode(content, cc, categoryNode, false);
                }
            }
        }

        private bool CheckCreateSubCategory(ContentCategory category, ICollection<Content> contents)
        {
            return OpChecker.CheckCreateSubCategory(category, contents, DataProviderService);
        }

        /// <summary>
        /// Adds a content to the category provided and the nodes in the tree <br/>
        /// Updates preview and timeline if the category provided is found in the timeline.
        /// </summary>
        private void AddInstantiatedContentToCategory(Content content, ContentCategory category, out bool updateTimelineAndPreview)
        {
            // Adds content to category and to its scheduled occurrences, then creates its row when
            // the category has a node: a sub-category gets its subtree via AddContentCategoryRow,
            // and any other item a row via AddContentToCategoryNode. updateTimelineAndPreview is
            // true only when the add succeeded and the category has scheduled occurrences.
            updateTimelineAndPreview = false;
            var schCategories = DataProviderService.FindScheduledOccurrences(category);
            var timelineLevels = new List<ScheduledContent>(schCategories);
            if (AddContentToCategory(content, category, schCategories))
            {
                if (TryGetValue(category.UniqueId, out var categoryNode))
                {
                    if (content is ContentCategory)
                    {
                        // The sub-category's node goes under the node of content.Parent as read
                        // here. When that is not a category, AddContentCategoryRow puts the node
                        // at root.
                        var parent = content.Parent as ContentCategory;
                        AddContentCategoryRow(content as ContentCategory, parent);
                    }
                    else
                    {
                        AddContentToCategoryNode(content, category, categoryNode, false);
                    }
                }

                updateTimelineAndPreview = timelineLevels.Any();
            }
        }

        /// <summary>
        /// Adds content to the category model, saves the category and schedules the item at the end
        /// of each scheduled occurrence. row is the current count, so an occurrence holding 3
        /// scheduled items gets the new item at row 3. Each occurrence must be a ScheduledCategory.
        /// </summary>
        private bool AddContentToCategory(Content content, ContentCategory contentCategory, ICollection<ScheduledContent> schCategories)
        {
            var added = contentCategory.AddContent(content);

            if (added)
            {
                DataProviderService.UpdateContent(contentCategory);
                foreach (ScheduledCategory category in schCategories)
                {
                    var row = category.ScheduledContents.Count();
                    Mediator.ScheduleContent(content, category, row);
                }
            }

            return added;
        }

        /// <summary>
        /// Expands the category node so the moved or added row is visible, then refreshes the
        /// category's Name cell.
        /// </summary>
        private void AddContentNodeToCategoryNode(ITreeGridNode categoryNode, ITreeGridNode contentNode, ContentCategory contentCategory)
        {
            categoryNode.Items.Add(contentNode);
            categoryNode.Expanded = true;
            SetContentCategoryNodeName(categoryNode, contentCategory);
        }

        /// <summary>
        /// Replaces only the Name cell. node.Value must already be the object[] that
        /// FillContentNode writes, so a node still showing "Loading..." throws on the cast.
        /// </summary>
        private void SetContentCategoryNodeName(ITreeGridNode categoryNode, ContentCategory cc)
        {
            var isWorkflow = DataProviderService.Settings.WorkflowEnabled;
            ((object[])categoryNode.Value)[_gridColumnMap["Name"]] = new NameLevelValue(cc, isWorkflow);
        }

        /// <summary>
        /// Deselects and detaches the node, then re-adds it at the grid's top level; used after an
        /// item is removed from a category.
        /// </summary>
        private void MoveContentNodeToTop(Content content)
        {
            if (TryGetValue(content.UniqueId, out var node) && node != null)
            {
                node.Selected = false;
                node.Remove();
                _grid.AddNode(node);
            }
        }

        private bool CheckCategoryChange(ContentCategory category, ICollection<Content> contents, bool addContent)
        {
            return OpChecker.CheckCategoryChange(category, contents, addContent, DataProviderService);
        }

        private void AddImportedContent(IEnumerable<Guid> contentAdded, string mediaPath)
        {
            AddImportedContentToCategory(contentAdded, mediaPath, null);
        }

        /// <summary>
        /// Creates rows for the imported ids. Root rows are counted directly, and items for a
        /// category go through AddInstantiatedContentToCategory. Every id is marked new for
        /// highlighting, and the first one is scrolled into view after sorting. A non-empty
        /// mediaPath is stored into Settings.Default.MediaPath.
        /// </summary>
        private void AddImportedContentToCategory(IEnumerable<Guid> contentAdded, string mediaPath, ContentCategory category)
        {
            var updateTimelineAndPreview = false;
            foreach (var id in contentAdded)
            {
                _newItems.Add(id);
                var content = DataProviderService.FindContent(id);

                if (category == null)
                {
                    AddContentNode(_grid.Rows, content);
                    ItemCount++;
                }
                else
                {
                    AddInstantiatedContentToCategory(content, category, out updateTimelineAndPreview);
                }

                AddVisibleContentId(content);
            }

            _grid.Sort();
            _grid.Select();
            if (contentAdded.Any() && TryGetValue(contentAdded.First(), out var node))
            {
                node.EnsureVisible();
            }

            if (updateTimelineAndPreview)
            {
                Mediator.RefreshPreviewAndTimeline();
            }

            if (!string.IsNullOrEmpty(mediaPath))
            {
                Properties.Settings.Default.MediaPath = mediaPath;
            }
        }

        /// <summary>
        /// Imports from a known path, but only when StorageHasUpdates returns false; otherwise an
        /// empty list comes back and nothing is imported.
        /// </summary>
        private IEnumerable<Guid> ImportContentFromFile(string path, IDataProviderHelper dataHelper, Func<ICollection<Conflict>, bool> handleConflicts, ref string defaultMediaFolder, ref Guid category)
        {
            var result = new List<Guid>();
            if (!StorageHasUpdates(dataHelper))
            {
                result.AddRange(ImportContentImpl(path, dataHelper, handleConflicts, ref defaultMediaFolder, ref category));
            }

            return result;
        }

        /// <summary>
        /// Applies the same guard, then asks for a library file with the .cl filter before
        /// importing. A cancelled dialog returns an empty list.
        /// </summary>
        private IEnumerable<Guid> ImportContentFromFileDialog(IDataProviderHelper dataHelper, Func<ICollection<Conflict>, bool> handleConflicts, ref string defaultMediaFolder, ref Guid category)
        {
            var result = new List<Guid>();

            if (!StorageHasUpdates(dataHelper) &&
                DialogDispatcher.ShowOpenFileDialog(".cl", ZALVATRO.ContentManagerShared.Export.ContentLibrary.FileDialogFilter, "Import Content Library", out var selectedPath))
            {
                result.AddRange(ImportContentImpl(selectedPath, dataHelper, handleConflicts, ref defaultMediaFolder, ref category));
            }

            return result;
        }

        /// <summary>
        /// The library is disposed after selection and extraction. A completion log line is written
        /// only when something was imported.
        /// </summary>
        private IEnumerable<Guid> ImportContentImpl(string path, IDataProviderHelper dataHelper, Func<ICollection<Conflict>, bool> handleConflicts, ref string defaultMediaFolder, ref Guid category)
        {
            var result = new List<Guid>();
            using (var lib = new ZALVATRO.ContentManagerShared.Export.ContentLibrary(path))
            {
                result.AddRange(ShowContentSelectionDialog(dataHelper, lib, handleConflicts, ref defaultMediaFolder, ref category));
            }

            if (result.Any())
            {
                Logger.InfoFormat("Completed content library import from path '{0}'", path);
            }

            return result;
        }

        private IEnumerable<Guid> ShowContentSelectionDialog(IDataProviderHelper dataHelper, ZALVATRO.ContentManagerShared.Export.ContentLibrary lib, Func<ICollection<Conflict>, bool> handleConflicts, ref string defaultMediaFolder, ref Guid category)
        {
            var result = new List<Guid>();
            ICollection<Content> contents = lib.Contents;
            // As for template libraries: an empty library gets a warning, a cancelled selection, folder choice or
            // conflict resolution imports nothing, and the chosen category and media folder go back to the caller.
            if (contents == null || !contents.Any())
            {
                DialogDispatcher.ShowWarningMessage("The selected library is empty or corrupt.", "Import Failed");
            }
            else if (DialogDispatcher.ShowContentImportDialog(contents, dataHelper, category, out IEnumerable<Content> selectedItems, out ContentCategory contentCategory))
            {
                category = contentCategory == null ? Guid.Empty : contentCategory.UniqueId;

                // The folder dialog appears only when the selected items need file storage, and it
                // starts at the remembered media folder. The chosen folder becomes the new default
                // through the ref parameter.
                bool hasFiles = ZALVATRO.ContentManagerShared.Export.ContentLibrary.NeedFileStorage(selectedItems, dataHelper);
                string newFilesPath = hasFiles ? defaultMediaFolder : null;
                if (hasFiles)
                {
                    if (!DialogDispatcher.ShowFolderBrowserDialog("Select folder in which to place associated resource files.", true, newFilesPath, out string path))
                    {
                        return result;
                    }
                    newFilesPath = path;
                    defaultMediaFolder = path;
                }

                // Conflicts are found by name against the database and resolved by
                // handleConflicts; cancelling here imports nothing.
                ICollection<Content> extractItems = ZALVATRO.ContentManagerShared.Export.ContentLibrary.DetermineItemsToExtract(selectedItems, dataHelper.FindContentByName, handleConflicts, out bool cancelled);
                if (cancelled)
                {
                    return result;
                }

                // An exception stops the extraction but keeps the ids extracted before it, so the
                // caller still adds rows for them.
                try
                {
                    foreach (Content content in extractItems)
                    {
                        // ExtractContent returns a tuple whose Item1 is the stored content.
                        result.Add(lib.ExtractContent(content, newFilesPath, dataHelper).Item1.UniqueId);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected exception while importing contents.", ex);
                    DialogDispatcher.ShowErrorMessage($"There was an error importing the contents: {ex.Message}", "Error");
                }
            }

            return result;
        }

        /// <summary>
        /// Creates placeholder rows for itemIds with a shared icon and registers each one in the
        /// map. Expanded and selected state is restored from the ids captured before the reload,
        /// and highlighting follows _newItems.
        /// </summary>
        private void AddLoadingRows(IList rows, BidiMap<Guid, ITreeGridNode> itemNodeMap, ICollection<Guid> itemIds, int iconIndex, ISet<Guid> expandedIds, ISet<Guid> selectedIds)
        {
            foreach (var id in itemIds)
            {
                var node = TreeGridNodeFactory.Create();
                node.Highlighted = _newItems.Contains(id);
                node.Value = "Loading...";
                node.ImageIndex = iconIndex;
                node.SelectedImageIndex = iconIndex;
                itemNodeMap[id] = node;

                rows.Add(node);
                if (expandedIds.Contains(id))
                {
                    node.Expanded = true;
                }

                if (selectedIds.Contains(id))
                {
                    node.Selected = true;
                }
            }
        }

        private static bool CurrentUserIsAdmin(ContentManager.DataModel.IDataLookupHelper dataHelper)
        {
            return dataHelper.IsAdministrator;
        }

        #endregion

        /// <summary>
        /// Only saves through the data provider; UpdateContent adds the re-sort.
        /// </summary>
        private void MarkContentEditedAndUpdateViews(Content content)
        {
            DataProviderService.UpdateContent(content);
        }

        /// <summary>
        /// Working copies are only looked for under workflow, so with workflow off this returns
        /// false without asking WorkflowUtils.
        /// </summary>
        private bool HasWorkingCopy(Content content)
        {
            var hasWc = false;
            if (DataProviderService.Settings.WorkflowEnabled)
            {
                hasWc = WorkflowUtils.HasWorkingCopy(content);
            }

            return hasWc;
        }

        /// <summary>
        /// Gets the sort definition state of the content grid, for contents only (no ContentCategories).
        /// Intended for batchwise sorting of content collections, not as an approximation to "tableview-style ordering".
        /// </summary>
        /// <returns><see cref="IEnumerable{Tuple{Func{Content,object},ListSortDirection}}"/></returns>
        private IEnumerable<Tuple<Func<Content, object>, ListSortDirection>> GetContentSortDefinitions()
        {
            // Each sort column of the grid becomes a value function plus a direction; a sort
            // column with no function in GetContentColumnFunctions throws KeyNotFoundException.
            // For example, Name ascending then Duration descending yields two tuples in that
            // order.
            var result = new List<Tuple<Func<Content, object>, System.ComponentModel.ListSortDirection>>();
            var funcs = GetContentColumnFunctions();
            foreach (var (name, ascending) in _grid.GetSortColumns())
            {
                var func = funcs[name];
                var dir = ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                result.Add(Tuple.Create(func, dir));
            }

            return result;
        }

        /// <summary>
        /// Picks the location text by content kind, and the first match wins. File-based content
        /// shows only the file name. URL-based content shows the file name for file URLs and the
        /// full URL otherwise. Map content uses its first floor URL and text content its TextUrl.
        /// Anything else, or a missing URL, gives an empty string. Example: FileName
        /// "media\clip.mp4" shows "clip.mp4".
        /// </summary>
        private static string ContentPathForDisplay(Content content)
        {
            var path = string.Empty;
            if (content.IsFileBased())
            {
                path = IOPath.GetFileName(content.FileName);
            }
            else if (content.IsUrlBased())
            {
                var url = content.DynamicUrl;
                if (url is not null)
                {
                    path = url.IsFile()
                        ? IOPath.GetFileName(url.ToString())
                        : url.ToString();
                }
            }
            else if (content is MapContent mapContent)
            {
                if (mapContent.FloorUrls.Any())
                {
                    var url = mapContent.FloorUrls.First();
                    path = url.IsFile()
                        ? IOPath.GetFileName(url.ToString())
                        : url.ToString();
                }
            }
            else if (content is TextContent textContent)
            {
                var textUrl = textContent.TextUrl;
                if (textUrl is not null)
                {
                    path = textUrl.IsFile()
                        ? IOPath.GetFileName(textUrl.ToString())
                        : textUrl.ToString();
                }
            }

            return path;
        }

        /// <summary>
        /// Gives the display text for the deployment behavior, or an empty string for a null URL. A
        /// behavior value outside the four listed makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static string DeploymentBehaviorForDisplay(DynamicUrl dynamicUrl)
        {
            var output = string.Empty;
            if (dynamicUrl is not null)
            {
                var deploymentBehaviorEnumValueDictionary = new Dictionary<DeploymentBehavior, string>
                {
                    { DeploymentBehavior.None, "None" },
                    { DeploymentBehavior.PushContent, "Copy to Player" },
                    { DeploymentBehavior.PullFromSource, "Player downloads" },
                    { DeploymentBehavior.PersistLocal, "Play from location" }
                };
                output = deploymentBehaviorEnumValueDictionary[dynamicUrl.DeploymentBehavior];
            }

            return output;
        }

        /// <summary>
        /// Returns the name of the alternate content, or an empty string when the item has none or
        /// the id no longer resolves. The stored id is a string parsed with new Guid, which throws
        /// FormatException for a malformed value.
        /// </summary>
        private static string AlternateContentName(Content c, IEntityLookupHelper helper)
        {
            var name = string.Empty;
            if (c is IAlternateContentProvider p && p.AlternateContentUniqueId is not null)
            {
                var alt = helper.FindContent(new Guid(p.AlternateContentUniqueId));
                if (alt != null)
                {
                    name = alt.Name;
                }
            }

            return name;
        }

        /// <summary>
        /// Does the same lookup and parsing for the fallback content id.
        /// </summary>
        private static string FallbackContentName(Content c, IEntityLookupHelper helper)
        {
            var name = string.Empty;
            if (c is IAlternateContentProvider p && p.FallbackContentUniqueId is not null)
            {
                var fb = helper.FindContent(new Guid(p.FallbackContentUniqueId));
                if (fb != null)
                {
                    name = fb.Name;
                }
            }

            return name;
        }
    }
}
