/*
 * Drives the app tree grid: it loads apps and app categories from the data provider service into
 * grid rows, and runs the create, edit, import, move and delete operations that change them. Each
 * changing operation first asks OpChecker for permission, usually shows a dialog through
 * DialogDispatcher, then writes to the data provider. Afterwards it refreshes either one node in
 * place through FillAppNode or the whole grid through LoadAppGrid. ItemMap links each item's
 * UniqueId to its grid node and is cleared and refilled on every full load, while _newItems keeps
 * the ids of categories and apps added through this controller so their rows are highlighted.
 * Delete and import pause autosave and resume it in a finally block; app packages are also
 * downloaded and expanded on demand to locate their documentation file.
 */
namespace ContentManager.UI.Apps
{
  using static Logging;
  using LevelManager = ContentManager.UI.LevelManager;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Data.Common;
  using System.Drawing;
  using System.IO;
  using System.Linq;
  using System.Windows.Forms;
  using ContentManager.DataModel;
  using ContentManager.DataModel.Apps;
  using ContentManager.DataModel.Security;
  using ContentManager.Services;
  using ContentManager.UI;
  using ContentManager.UI.Saving;
  using ContentManager.UI.Shared;
  using ContentManager.UI.TreeGrid;
  using ContentManager.Util;
  using ZalvaTro.Base;
  using ZalvaTro.Download;
  using ZalvaTro.Download.Context;
  using ZALVATRO.Import.Apps;

  /// <summary>
  /// Encapsulates methods for working with the App grid.
  /// </summary>
  public class AppGridController : GridControllerBase
  {
    #region ItemGridControllerBase overrides

    /// <summary>
    /// Maps a grid node back to its model object by trying the node's key first as an app id and
    /// then as an app category id. Returns null when the node has no key or neither lookup matches.
    /// </summary>
    public override ILevel LevelFromNode(ITreeGridNode node)
    {
      ILevel result = null;

      if (TryGetKey(node, out Guid id))
      {
        result = DataProviderService.FindApp(id);

        if (result == null)
        {
          result = DataProviderService.FindAppCategory(id);
        }
      }

      return result;
    }

    #endregion ItemGridControllerBase overrides

    #region API

    /// <summary>
    /// Creates a new app category, adds it to the appropriate list in the data provider, updates the grid
    /// </summary>
    /// <param name="parentCategory">null if adding to the Level root.</param>
    public bool CreateAndAddAppCategory(SignAppCategory parentCategory = null)
    {
      bool result = false;
      // CreationTime is stamped before the dialog opens, so it records when the add began rather
      // than when the user confirmed it.
      SignAppCategory category = new SignAppCategory { CreationTime = DateTime.Now };

      if (OpChecker.CheckAddAppCategory(parentCategory, DataProviderService))
      {
        // If the entity cannot be edited, result stays false and nothing is added, even though the
        // permission check passed.
        if (EntityPropertiesForm.CanEditEntity(category))
        {
          AccessControlList acl = AclForEntity(category);
          result = DialogDispatcher.EditEntity(category, DataProviderService, acl);
        }

        if (result)
        {
          // The id is recorded so the category's row is highlighted the next time the grid is
          // built; this method does not reload the grid itself.
          _newItems.Add(category.UniqueId);

          // A null parent puts the category in the data provider's root list; otherwise it becomes
          // a child of the given category.
          if (parentCategory != null)
          {
            parentCategory.AddCategory(category);
          }
          else
          {
            DataProviderService.AddAppCategory(category);
          }
        }
      }

      return result;
    }

    public bool EditAppCategory(SignAppCategory category)
    {
      bool result = false;

      if (OpChecker.CheckEditAppCategory(category, DataProviderService))
      {
        if (EntityPropertiesForm.CanEditEntity(category))
        {
          AccessControlList acl = AclForEntity(category);
          result = DialogDispatcher.EditEntity(category, DataProviderService, acl);
        }

        // The data provider is told about the change only when the dialog reports success.
        if (result)
        {
          DataProviderService.UpdateAppCategory(category);
        }
      }

      return result;
    }

    /// <summary>
    /// Shows the app editor for the specified app and updates the grid when the app was changed.
    /// </summary>
    /// <param name="app">The app to edit.</param>
    /// <param name="channel">The app editor needs the channel to execute the app preview.</param>
    public void EditApp(SignApp app, Channel channel)
    {
      if (OpChecker.CheckEditApp(app, DataProviderService))
      {
        // The context pairs the channel with the data provider so the editor can run its preview.
        var previewContext = new BasicContext(channel, DataProviderService);

        if (DialogDispatcher.EditSignApp(app, DataProviderService, previewContext))
        {
          // Refreshes the existing node in place instead of rebuilding the grid, then scrolls that
          // node into view and refreshes the preview and timeline.
          UpdateApp(app);
          ITreeGridNode foundNode;

          if (TryGetValue(app.UniqueId, out foundNode))
          {
            foundNode.EnsureVisible();
          }

          Mediator.RefreshPreviewAndTimeline();
        }
      }
    }

    public void DeleteAppsAndCategories(IEnumerable<ILevel> itemsToDelete, bool showConfirmation = true)
    {
      // Null or empty input returns before autosave is paused, so no pause/resume pair happens.
      if (itemsToDelete == null || !itemsToDelete.Any())
      {
        return;
      }

      try
      {
        // Autosave stays paused through the checks and the deletion; the finally block resumes it
        // even when the workflow check returns early.
        Autosave.Pause();

        if (OpChecker.CheckDeleteAppsAndCategories(itemsToDelete, forMove: false, showErrorMessage: true, dataHelper: DataProviderService))
        {
          // A failed workflow check shows its own error message inside
          // CheckWorkflowStatusForAppDeletion.
          if (!CheckWorkflowStatusForAppDeletion(itemsToDelete, forMove: false))
          {
            return;
          }

          // Only the items reported back as deleted have their output directories removed and
          // trigger a reload; if none come back, the grid is left untouched.
          IEnumerable<ILevel> deletedItems = DeleteItemsAndCategories(itemsToDelete, showConfirmation, ContentRefType.App);

          if (deletedItems.Any())
          {
            foreach (var item in deletedItems)
            {
              if (item is SignApp app)
              {
                // Only apps own an output directory on disk, so categories in the deleted set are
                // skipped here.
                DeleteAppOutputDirectory(app.Manifest);
              }
            }

            LoadAppGrid();
          }
        }
      }
      finally
      {
        Autosave.Resume();
      }
    }

    /// <summary>
    /// Rebuilds the whole grid from the data provider and keeps which rows were expanded. Returns
    /// the number of visible apps.
    /// </summary>
    public int LoadAppGrid()
    {
      ITreeGrid tg = _grid;
      var expandedIds = new HashSet<Guid>();

      // Expanded ids must be captured from the current rows before ItemMap and the rows are
      // cleared below; selection is not captured.
      TreeUtil.GetExpandedSelected(tg.TypedRows, ItemMap, expandedIds, selectedIds: null);
      // EndUpdate sits in finally so the grid is not left suspended if building the rows throws.
      tg.BeginUpdate();

      try
      {
        ItemMap.Clear();
        IList nodeCollection = tg.Rows;
        nodeCollection.Clear();
        // Only apps are counted; categories add just the count of their visible descendant apps.
        // Example: two root apps plus a category holding three apps and an empty subcategory gives
        // 5.
        ItemCount = AddAppRows(nodeCollection, expandedIds);
      }
      finally
      {
        tg.EndUpdate();
      }

      // Recalculation and sorting run after EndUpdate, so they work on the complete row set.
      tg.RecalculateGrid();
      tg.Sort();

      return ItemCount;
    }

    public void EditAppCondition(SignApp app)
    {
      if (OpChecker.CheckEditApp(app, DataProviderService))
      {
        // Cloud label settings from the mediator are passed to the condition dialog; the dialog's
        // result is not used and nothing is written back here.
        DialogDispatcher.EditTemplateOrContentOrAppCondition(app, DataProviderService, Mediator.GetCloudLabelSettings());
      }
    }

    public void UpdateApp(SignApp app)
    {
      MarkAppEditedAndUpdateViews(app);
    }

    public void UpdateImageIndexesForApp(SignApp app, SignAppConfiguration appConfig, ITreeGridNode treeNode)
    {
      // The icon depends on the given configuration as well as the app, and the same index is used
      // for the selected state so the icon does not change on selection.
      int imageIndex = _grid.ImageIndexForApp(app, appConfig, DataProviderService);
      treeNode.ImageIndex = treeNode.SelectedImageIndex = imageIndex;
    }

    public bool MoveToAppCategory(IEnumerable<ILevel> items, SignAppCategory targetCategory)
    {
      // What the target must allow depends on the item kinds in the set: apps need the right to
      // create apps there, categories the right to create categories.
      bool itemsIncludeSignApps = items.Any(x => x is SignApp);
      bool itemsIncludeSignAppCategories = items.Any(x => x is SignAppCategory);
      bool inPermissions = true;

      if (itemsIncludeSignApps && !OpChecker.CanCreateApp(targetCategory, DataProviderService))
      {
        inPermissions = false;
      }

      if (inPermissions && itemsIncludeSignAppCategories && !OpChecker.CanCreateAppCategory(targetCategory, DataProviderService))
      {
        inPermissions = false;
      }

      if (inPermissions)
      {
        // The items must also be removable from where they are now; this check runs without its
        // own error message.
        inPermissions = OpChecker.CheckDeleteAppsAndCategories(items, forMove: true, showErrorMessage: false, dataHelper: DataProviderService);
      }

      // The permissions message below covers only permission and removal failures; a workflow
      // failure shows its own message instead.
      if (inPermissions)
      {
        inPermissions = CheckWorkflowStatusForAppDeletion(items, forMove: true);
      }
      else
      {
        // A null target means the root level.
        string where = targetCategory != null ? targetCategory.Name : "Root Level";
        DialogDispatcher.ShowErrorMessage("You don't have sufficient permissions to move the selected apps and/or categories to '" + where + "'.", "Permissions");
      }

      if (inPermissions)
      {
        // Every item that is not a SignApp is cast to SignAppCategory, so the set must contain
        // only apps and categories. The grid is not reloaded here.
        foreach (var item in items)
        {
          if (item is SignApp app)
          {
            DataProviderService.MoveApp(app, targetCategory);
          }
          else
          {
            DataProviderService.MoveAppCategory((SignAppCategory)item, targetCategory);
          }
        }
      }

      return inPermissions;
    }

    /// <summary>
    /// Shows the import app dialog.
    /// </summary>
    /// <param name="parent">Parent of imported app. Null if root.</param>
    public void ImportApp(SignAppCategory parent)
    {
      // With a parent, the add check is made against that category; with no parent, the recursive
      // check is used.
      if (parent != null)
      {
        if (!OpChecker.CheckAddApp(parent, DataProviderService))
        {
          return;
        }
      }
      else if (!OpChecker.CheckAddAppRecursive(DataProviderService))
      {
        return;
      }

      // If the user cancels the file dialog, nothing is imported.
      if (DialogDispatcher.ShowOpenFileDialog(".dsapp", ContentDescriptor.FileDialogFilter(typeof(SignApp)), "Import App", out string filePath))
      {
        var dynUrl = new DynamicUrl(filePath);
        AddAppFromLocation(dynUrl, parent);
      }
    }

    /// <summary>
    /// Adds an App to the parent category.
    /// </summary>
    public bool AddAppFromLocation(DynamicUrl appLocation, SignAppCategory parent)
    {
      // The recursive add check runs here as well, so callers that reach this public method
      // directly are checked too.
      if (!OpChecker.CheckAddAppRecursive(DataProviderService))
      {
        return false;
      }

      try
      {
        Autosave.Pause();

        // A null parent is passed to the import dialog as Guid.Empty.
        Guid parentId = parent != null ? parent.UniqueId : Guid.Empty;
        SignApp importedApp;
        SignAppCategory importParent;

        if (DialogDispatcher.ShowAppImportDialog(appLocation, DataProviderService, parentId, out importedApp, out importParent))
        {
          // The dialog may return a different parent category; when it returns none, the original
          // parent is kept.
          parent = importParent ?? parent;
          // The workflow status is set from the final parent before the app is attached to it.
          SetWorkflowStatus(parent, importedApp.Configuration);

          if (parent != null)
          {
            parent.AddApp(importedApp);
          }
          else
          {
            DataProviderService.AddApp(importedApp);
          }

          // The id is added before the reload so the new row is highlighted and can be found and
          // scrolled into view afterwards.
          _newItems.Add(importedApp.UniqueId);
          LoadAppGrid();

          _grid.Select();
          ITreeGridNode foundNode;

          if (_newItems.Contains(importedApp.UniqueId) && TryGetValue(importedApp.UniqueId, out foundNode))
          {
            foundNode.EnsureVisible();
          }

          return true;
        }
      }
      finally
      {
        Autosave.Resume();
      }

      return false;
    }

    /// <summary>
    /// Ensures that the data for the app with the specified <see cref="SignApp.UniqueId"/> has
    /// been imported to disk, and returns the path to the documentation file, if any.
    /// </summary>
    /// <param name="appId">The ID of the app.</param>
    /// <returns>The local path to the documentation file, or <c>null</c> if the app isn't found
    /// or the app could not be downloaded and imported.</returns>
    public async System.Threading.Tasks.Task<string> EnsureAppImportedAsync(Guid appId)
    {
      var app = DataProviderService.FindApp(appId);
      string documentationPath = null;

      if (app != null)
      {
        // The documentation file's presence serves as the sign that the app is already expanded on
        // disk; if it exists, the path is returned without downloading.
        var outputDir = AppImport.OutputDirectory(app.Manifest, Paths.LocalAppsPath);
        var appDocumentationPath = System.IO.Path.Combine(outputDir, app.Manifest.DocumentationFile);

        if (!System.IO.File.Exists(appDocumentationPath))
        {
          // The download context uses a preview machine built from the data provider.
          var preview = Machine.CreatePreviewMachine(DataProviderService);
          var context = new BasicContext(preview, DataProviderService);
          DynamicUrlDownloadResult result = null;

          using (var downloader = new DynamicUrlDownloader(app.DynamicUrl, context, Signage.Settings.DownloadService))
          {
            const string message = "Downloading file for '{0}'.";
            const string title = "Download App";

            string tempFilePath = null, tempDirectory = null;

            try
            {
              // The download runs under a task dialog; a null result or stream leaves
              // documentationPath null and skips the import.
              result = await DialogDispatcher.DownloadUsingSimpleTaskDialog(string.Format(message, app.Name), title, downloader);

              if (result != null && result.Stream != null)
              {
                // The package is written into a fresh temp directory under the file name taken
                // from the download result, then imported into LocalAppsPath.
                tempDirectory = ContentManager.Util.IO.CreateTempDirectory(null);
                tempFilePath = System.IO.Path.Combine(tempDirectory, result.LocalFileName());

                using (var fileStream = new System.IO.FileStream(tempFilePath, FileMode.Create))
                {
                  await result.Stream.CopyToAsync(fileStream);
                }

                using (var import = new AppImport(tempFilePath))
                {
                  await new AppImportTask(import).ExecuteAsync(Paths.LocalAppsPath, progressAction: null, cancelToken: default);
                }

                // The path is set once the import finishes, without checking again that the
                // documentation file now exists.
                documentationPath = appDocumentationPath;
              }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
              Logger.Error("Unexpected exception while downloading and expanding app.", ex);
              DialogDispatcher.ShowErrorMessage("Unexpected error while downloading and expanding app:\n" + ex.Message, "Error Downloading File");
            }
            finally
            {
              // The temp directory is removed in every case; a failure there is only logged as a
              // warning, so it cannot replace the method's result.
              try
              {
                if (!string.IsNullOrEmpty(tempDirectory))
                {
                  Directory.Delete(tempDirectory, recursive: true);
                }
              }
              catch (Exception ex)
              {
                Logger.Warn("Error while deleting temporary directory at \"" + tempDirectory + "\".", ex);
              }
            }
          }

          return documentationPath;
        }

        documentationPath = appDocumentationPath;
      }

      return documentationPath;
    }

    public IEnumerable<ILevel> GetSelectedAppItems(ILevel selectedAppOrCategory, bool forContextMenu = true)
    {
      return this.GetSelectedTreeGridItems<ILevel>(selectedAppOrCategory, forContextMenu);
    }

    public ITreeGridNode AppGridMouseClickHitTest(Point point, out bool isHeaderRow)
    {
      return _grid.MouseClickHitTest(point, out isHeaderRow);
    }

    public void RestoreColumnOrder(Properties.Settings settings)
    {
      // The grid's current layout is kept as the default before the saved order is applied.
      // ResetColumnOrder relies on this default, so this method must run first.
      ColumnSettingsDefault = _grid.GetColumnSettings();
      _grid.RestoreColumnOrderForGrid(_gridColumnMap, settings.AppColumns);
    }

    public void RestoreColumnVisibility(Properties.Settings settings)
    {
      _grid.RestoreColumnVisibilityForGrid(settings.AppColumns);
    }

    public void ResetColumnOrder(Properties.Settings settings)
    {
      // Overwrites the saved column settings with the defaults captured in RestoreColumnOrder.
      settings.AppColumns = ColumnSettingsDefault;
      _grid.RestoreColumnOrderForGrid(_gridColumnMap, settings.AppColumns);
    }

    public void SaveTreeGridSettings(Properties.Settings userSettings)
    {
      userSettings.AppColumns = _grid.GetColumnSettings();
    }

    public void RevertToApproved(IWorkflowItem wfItem)
    {
      DataProviderService.RevertToApproved(wfItem);
    }

    /// <summary>
    /// These Can* members forward to OpChecker or WorkflowPermissionsManager with this controller's
    /// data provider; they only answer and change nothing.
    /// </summary>
    public bool CanAddCategoryToAppCategory(ILevel appOrCategory)
    {
      return OpChecker.CanAddCategoryToAppCategory(appOrCategory, DataProviderService);
    }

    public bool CanRemoveFromAppCategory(ILevel appOrCategory)
    {
      return OpChecker.CanRemoveFromAppCategory(appOrCategory, DataProviderService);
    }

    public bool CanAddAppToAppCategory(ILevel appOrCategory)
    {
      return OpChecker.CanAddAppToAppCategory(appOrCategory, DataProviderService);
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

    #endregion API

    #region LoadAppGrid methods

    private int AddAppRows(IList rows, ISet<Guid> expandedIds)
    {
      int itemCount = 0;
      // Apps from FindAppItems are added first, then the categories from AppCategories, each
      // category bringing its own subtree.
      IList<SignApp> apps = DataProviderService.FindAppItems();

      foreach (SignApp app in apps)
      {
        if (NewNodeFromApp(app, rows, expandedIds))
        {
          ++itemCount;
        }
      }

      IEnumerable<SignAppCategory> appCategories = DataProviderService.AppCategories;

      foreach (var category in appCategories)
      {
        itemCount += NewNodeFromAppCategory(category, rows, expandedIds);
      }

      return itemCount;
    }

    private bool NewNodeFromApp(SignApp app, IList rows, ISet<Guid> expandedIds)
    {
      bool result = false;
      // The image index is computed even for apps the user cannot view.
      int imgIndex = _grid.ImageIndexForApp(app, DataProviderService);

      // An app the user cannot view gets no node, no ItemMap entry, and is not counted.
      if (OpChecker.CanViewLevel(app, DataProviderService))
      {
        // The placeholder text is replaced by the column values that FillAppNode writes.
        ITreeGridNode node = TreeGridNodeFactory.Create("Loading...", imgIndex);
        // The node is registered under the app's id before it is filled, so lookups by id find it.
        ItemMap[app.UniqueId] = node;

        FillAppNode(app, node);

        node.Highlighted = _newItems.Contains(app.UniqueId);
        rows.Add(node);
        result = true;

        if (expandedIds.Contains(app.UniqueId))
        {
          node.Expanded = true;
        }
      }

      return result;
    }

    private int NewNodeFromAppCategory(SignAppCategory appCategory, IList rows, ISet<Guid> expandedIds)
    {
      int itemCount = 0;
      // The icon key comes from a new empty SignAppCategory, so every category row shares the same
      // icon whatever its own data.
      string imgKey = LevelManager.ImageKeyForLevel(new SignAppCategory(), DataProviderService);
      int imgIndex = _grid.ImageIndexOfKey(imgKey);

      // A category the user cannot view hides its whole subtree: its apps and subcategories are
      // never visited.
      if (OpChecker.CanViewLevel(appCategory, DataProviderService))
      {
        var childRow = TreeGridNodeFactory.Create("Loading...", imgIndex);
        ItemMap[appCategory.UniqueId] = childRow;

        int childCategoryCount = FillAppCategoryNode(appCategory, childRow, expandedIds);
        rows.Add(childRow);

        if (expandedIds.Contains(appCategory.UniqueId))
        {
          childRow.Expanded = true;
        }

        itemCount += childCategoryCount;
        childRow.Highlighted = _newItems.Contains(appCategory.UniqueId);
      }

      return itemCount;
    }

    /// <summary>
    /// Uses the app information to populate the specified node value, containing all information for one app.
    /// Can be used whenever app information changes.
    /// </summary>
    private void FillAppNode(SignApp app, ITreeGridNode node)
    {
      if (node == null)
      {
        throw new ArgumentNullException("node");
      }

      if (app == null)
      {
        throw new ArgumentNullException("app");
      }

      // The expansion state is read before the child items are cleared and is restored afterwards.
      bool nodeExpanded = node.Expanded;
      SignAppManifest manifest = app.Manifest;
      // The array is sized to the grid's column count and indexed through _gridColumnMap, so every
      // column name used below must be present in that map.
      object[] values = new object[_grid.ColumnCount];
      values[_gridColumnMap["Name"]] = new NameLevelValue(app);
      values[_gridColumnMap["Version"]] = manifest.Version;
      values[_gridColumnMap["Status"]] = app.Configuration.WorkflowStatus;
      values[_gridColumnMap["Description"]] = app.Description;
      // Null lists show as an empty string; for example, tags "news" and "weather" become "news,
      // weather".
      values[_gridColumnMap["Tags"]] = manifest.Tags == null ? string.Empty : string.Join(", ", manifest.Tags);

      values[_gridColumnMap["Resolutions"]] = manifest.SupportedResolutions == null ? string.Empty :
        string.Join<SupportedResolution>(", ", manifest.SupportedResolutions);

      values[_gridColumnMap["AspectRatios"]] = manifest.SupportedAspectRatios == null ? string.Empty :
        string.Join<SupportedAspectRatio>(", ", manifest.SupportedAspectRatios);

      values[_gridColumnMap["Hardware"]] = manifest.SupportedHardware == null ? string.Empty :
        string.Join(", ", manifest.SupportedHardware);

      values[_gridColumnMap["Platforms"]] = manifest.SupportedPlatforms == null ? string.Empty :
        string.Join(", ", manifest.SupportedPlatforms);

      values[_gridColumnMap["VerticalIndustries"]] = manifest.VerticalIndustries == null ? string.Empty :
        string.Join(", ", manifest.VerticalIndustries);

      values[_gridColumnMap["SuggestedRecurrence"]] = app.SuggestedRecurrence;
      node.Value = values;
      // App nodes keep no children; clearing removes any left from an earlier fill.
      node.Items.Clear();

      if (nodeExpanded)
      {
        node.ExpandAll();
      }
    }

    private int FillAppCategoryNode(SignAppCategory appCategory, ITreeGridNode node, ISet<Guid> expandedIds)
    {
      if (node == null)
      {
        throw new ArgumentNullException("node");
      }

      if (appCategory == null)
      {
        throw new ArgumentNullException("appCategory");
      }

      int itemCount = 0;
      bool nodeExpanded = node.Expanded;
      // TreeUtil fills the category's own columns; this method then adds apps before
      // subcategories.
      TreeUtil.FillCategoryNode(appCategory, node, _grid, _gridColumnMap);

      foreach (SignApp app in appCategory.Apps)
      {
        if (NewNodeFromApp(app, node.Items, expandedIds))
        {
          ++itemCount;
        }
      }

      foreach (SignAppCategory category in appCategory.Categories)
      {
        itemCount += NewNodeFromAppCategory(category, node.Items, expandedIds);
      }

      if (nodeExpanded)
      {
        node.ExpandAll();
      }

      return itemCount;
    }

    private void MarkAppEditedAndUpdateViews(SignApp app)
    {
      Guid id = app.UniqueId;

      DataProviderService.UpdateApp(app);
      ITreeGridNode node;

      // If the app has no node, for example because it is hidden, only the data provider is
      // updated.
      if (TryGetValue(id, out node) && node != null)
      {
        FillAppNode(app, node);
      }
    }

    #endregion LoadAppGrid methods

    #region Helper methods

    /// <returns>Returns true if the user can/wants to proceed with the operation, else false.</returns>
    private bool CheckWorkflowStatusForAppDeletion(IEnumerable<ILevel> items, bool forMove)
    {
      IDataLookupHelper lookupHelper = DataProviderService;
      bool result = true;

      // When workflow is disabled, the method always returns true and shows nothing.
      if (lookupHelper.Settings.WorkflowEnabled)
      {
        foreach (var item in items)
        {
          // Deletion also requires that descendants are not locked; a move relaxes that
          // requirement.
          bool descendantsMustNotBeLocked = !forMove;

          if (item is SignApp app)
          {
            result &= WorkflowUtils.AppConfigurationIsNewOrApproved(app, descendantsMustNotBeLocked, lookupHelper);
          }
          else if (item is DataModel.Apps.SignAppCategory category)
          {
            result &= WorkflowUtils.DescendantAppsAreNewOrApproved(category, descendantsMustNotBeLocked, lookupHelper);
          }

          // Checking stops at the first failing item.
          if (!result)
          {
            break;
          }
        }

        if (!result)
        {
          string message = forMove
            ? "All apps to be added to or removed from a category must be New or Approved status."
            : "All apps to be deleted and their scheduled occurrences must be New or Approved status.";

          DialogDispatcher.ShowErrorMessage(message, "Workflow Status");
        }
      }

      return result;
    }

    private static void DeleteAppOutputDirectory(SignAppManifest manifest)
    {
      // Errors are logged instead of thrown, so one failing directory neither stops the other
      // deletions nor prevents the grid reload.
      try
      {
        AppImport.DeleteOutputDirectory(manifest, Paths.LocalAppsPath);
      }
      catch(Exception e)
      {
        Logger.Error("Error deleting output directory for app " + manifest + ".", e);
      }
    }

    #endregion Helper methods
  }
}
