/*
 * Lets the main form, its MainFormController and the content, template and app grid controllers
 * reach one another through a single object. Most members forward one call to one of these.
 * Grid-wide operations such as highlighting, refresh and column settings are sent to all three
 * grids, in content, template, app order. Dropped files are routed to the matching import, and
 * library-import conflicts are put to the user through the dialog dispatcher. Only
 * ViewContentList, ShowAppConfigurationDialog and LevelFromNode contain logic of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Services;

using ContentManager.UI.Apps;
using ContentManager.UI.Contents;
using ContentManager.UI.Controls;
using ContentManager.UI.LiveData;
using ContentManager.UI.Properties;
using ContentManager.UI.Saving;
using ContentManager.UI.Templates;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.Wpf.Apps;
using ContentManager.UI.Wpf.Contents;

using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;

using ZALVATRO.ContentManagerShared.Conditions;

namespace ContentManager.UI
{
    public class MainFormMediator
    {
        private readonly MainForm _mainForm;
        private readonly ContentManager.UI.Templates.TemplateGridController _templateController;
        private readonly ContentManager.UI.Apps.AppGridController _appController;
        private readonly ContentManager.UI.Contents.ContentGridController _contentController;
        /// <summary>
        /// The main controller supplies the data provider, the cloud token container and the
        /// schedule operations.
        /// </summary>
        private readonly MainFormController _controller;


        /// <summary>
        /// Only stores the references and makes no calls into them. The drag-drop handlers and
        /// dispatcher are exposed as properties for other code to use.
        /// </summary>
        public MainFormMediator(MainForm mainForm,
                                    MainFormController controller,
                                    ControlDragDropHandler nodeDragDropHandler,
                                    FormDragDropHandler formDragDropHandler,
                                    IMainFormDialogDispatcher dialogDispatcher,
                                    ContentManager.UI.Templates.TemplateGridController templateController,
                                    ContentManager.UI.Apps.AppGridController appController,
                                    ContentManager.UI.Contents.ContentGridController contentController)
        {
            _mainForm = mainForm;
            _controller = controller;
            NodeDragDropHandler = nodeDragDropHandler;
            DragDropHandler = formDragDropHandler;
            DialogDispatcher = dialogDispatcher;
            _templateController = templateController;
            _appController = appController;
            _contentController = contentController;
        }

        public ControlDragDropHandler NodeDragDropHandler { get; }
        public FormDragDropHandler DragDropHandler { get; }

        /// <summary>
        /// Returns the controller itself, so the token container and the main controller are the
        /// same object.
        /// </summary>
        public IAccessTokenContainer CloudTokenContainer => _controller;
        /// <summary>
        /// Read from the controller on each access, so it reflects whatever service the controller
        /// holds at that moment.
        /// </summary>
        public IDataProviderService DataProvider => _controller.DataProviderService;
        public IMainFormDialogDispatcher DialogDispatcher { get; }

        /// <summary>
        /// ContentIds comes from the content controller's full set; the Visible* properties come
        /// from each grid's VisibleIds.
        /// </summary>
        public IEnumerable<Guid> ContentIds => _contentController.ContentIds;

        public IEnumerable<System.Guid> VisibleContentIds => _contentController.VisibleIds;

        public IEnumerable<System.Guid> VisibleTemplateIds => _templateController.VisibleIds;

        public IEnumerable<System.Guid> VisibleAppIds => _appController.VisibleIds;


        /// <summary>
        /// forContextMenu defaults to false here but to true for the template and app variants, so
        /// calls that rely on the defaults behave differently across grids.
        /// </summary>
        public IList<Content> GetSelectedContentItems(Content selectedContent, bool forContextMenu = false)
        {
            return _contentController.GetSelectedContentItems(selectedContent, forContextMenu);
        }

        public IEnumerable<ILevel> GetSelectedTemplateItems(ILevel selectedTemplateOrCategory, bool forContextMenu = true)
        {
            return _templateController.GetSelectedTemplateItems(selectedTemplateOrCategory, forContextMenu);
        }

        public IEnumerable<ILevel> GetSelectedAppItems(ILevel selectedAppOrCategory, bool forContextMenu = true)
        {
            return _appController.GetSelectedAppItems(selectedAppOrCategory, forContextMenu);
        }

        public IEnumerable<ITreeGridNode> GetAppGridSelectedNodes(ITreeGridNode selectedNode)
        {
            return _appController.GetGridSelectedNodes(selectedNode);
        }

        /// <summary>
        /// TryGetTemplateKey and TryGetTemplateValue map in opposite directions, node to Guid and
        /// Guid to node, for the template grid.
        /// </summary>
        public bool TryGetTemplateKey(ITreeGridNode node, out Guid key)
        {
            return _templateController.TryGetKey(node, out key);
        }

        public bool TryGetTemplateValue(Guid key, out ITreeGridNode node)
        {
            return _templateController.TryGetValue(key, out node);
        }

        /// <summary>
        /// Region nodes are looked up through the template controller.
        /// </summary>
        public bool TryGetRegionValue(Guid key, out ITreeGridNode node)
        {
            return _templateController.TryGetRegionValue(key, out node);
        }

        public bool TryGetAppKey(ITreeGridNode node, out Guid key)
        {
            return _appController.TryGetKey(node, out key);
        }

        public bool TryGetAppValue(Guid key, out ITreeGridNode node)
        {
            return _appController.TryGetValue(key, out node);
        }

        public bool TryGetContentValue(Guid key, out ITreeGridNode node)
        {
            return _contentController.TryGetValue(key, out node);
        }

        /// <summary>
        /// Updated templates are handled by the main controller, not the template grid.
        /// </summary>
        public void HandleUpdatedTemplate(Guid templateId) { _controller.HandleUpdatedTemplate(templateId); }

        public void DeleteTemplatesAndCategories(IEnumerable<ILevel> itemsToDelete, bool showConfirmation = true)
        {
            _templateController.DeleteTemplatesAndCategories(itemsToDelete, showConfirmation);
        }

        public void DeleteContents(IList<Content> contents, bool showConfirmation)
        {
            _contentController.DeleteContents(contents, showConfirmation);
        }

        public void DeleteAppsAndCategories(IEnumerable<ILevel> itemsToDelete, bool showConfirmation = true)
        {
            _appController.DeleteAppsAndCategories(itemsToDelete, showConfirmation);
        }

        public void ClearGridHighlighting()
        {
            _contentController.ClearNodeHighlighting();
            _templateController.ClearNodeHighlighting();
            _appController.ClearNodeHighlighting();
        }

        /// <summary>
        /// Reloads the content, template and app grids in that order; the values returned by the
        /// content and app loads are discarded here.
        /// </summary>
        public void RefreshGrids()
        {
            LoadContentGrid();
            _templateController.LoadTemplateGrid();
            LoadAppGrid();
        }

        /// <summary>
        /// Returns whatever the content controller's load returns.
        /// </summary>
        public int LoadContentGrid()
        {
            return _contentController.LoadContentGrid();
        }

        public int LoadAppGrid()
        {
            return _appController.LoadAppGrid();
        }

        /// <summary>
        /// Each grid reads its column order from the same settings object.
        /// </summary>
        public void RestoreColumnOrder(Properties.Settings settings)
        {
            _contentController.RestoreColumnOrder(settings);
            _templateController.RestoreColumnOrder(settings);
            _appController.RestoreColumnOrder(settings);
        }

        public void RestoreColumnVisibility(Properties.Settings settings)
        {
            _contentController.RestoreColumnVisibility(settings);
            _templateController.RestoreColumnVisibility(settings);
            _appController.RestoreColumnVisibility(settings);
        }

        public void ResetColumnOrder(Properties.Settings settings)
        {
            _contentController.ResetColumnOrder(settings);
            _templateController.ResetColumnOrder(settings);
            _appController.ResetColumnOrder(settings);
        }

        /// <summary>
        /// Each grid writes its tree grid state into the same userSettings instance.
        /// </summary>
        public void SaveTreeGridSettings(Properties.Settings userSettings)
        {
            _contentController.SaveTreeGridSettings(userSettings);
            _templateController.SaveTreeGridSettings(userSettings);
            _appController.SaveTreeGridSettings(userSettings);
        }

        public void FilterContentGridColumns()
        {
            _contentController.FilterContentGridColumns();
        }

        /// <summary>
        /// Content drops pass the drop coordinates on; the app and library imports below use only
        /// the file path.
        /// </summary>
        public void ImportContent(DroppedFileCoordinates df)
        {
            _contentController.ImportContent(df);
        }

        /// <summary>
        /// A dropped app package is imported at the root of the app library.
        /// </summary>
        public void ImportApp(DroppedFileCoordinates df, string path)
        {
            // The DynamicUrl is built from the raw dropped path, and the bool returned by
            // AddAppFromLocation is discarded.
            _appController.AddAppFromLocation(new DynamicUrl(path), null);
        }

        /// <summary>
        /// A dropped library file is imported at the root of its library; conflicts are put to the
        /// user as for the library import commands.
        /// </summary>
        public void ImportContentLibrary(DroppedFileCoordinates df, string path)
        {
            // Conflicts are answered through OnLibraryImportConflictsDetected, which shows the
            // conflict form.
            _contentController.ImportContentLibrary(path, OnLibraryImportConflictsDetected);
        }

        public void ImportTemplateLibrary(DroppedFileCoordinates df, string path)
        {
            // Uses the same conflict callback as the content library import.
            _templateController.ImportTemplateLibrary(path, OnLibraryImportConflictsDetected);
        }
        #region Shims to _mainForm members
        /// <summary>
        /// Handles selecting an option to save, discard, or cancel
        /// </summary>
        /// <param name="postDialogAction">if not null, method to be executed after the dialog is closed</param>
        /// <param name="doActionOnDiscardChanges">True to perform the postDiaglogAction on Discard changes,
        /// false otherwise.</param>
        public async Task HandlePendingChanges(Func<Task> postDialogAction, bool doActionOnDiscardChanges)
        {
            // This two-argument form always passes true as the main form's third argument.
            await _mainForm.HandlePendingChanges(postDialogAction, doActionOnDiscardChanges, true);
        }

        /// <summary>
        /// The approval handlers forward the item id and type to the main form and await it.
        /// </summary>
        public async Task HandleRequestApproval(Guid itemId, Type itemType) { await _mainForm.HandleRequestApproval(itemId, itemType); }

        public async Task HandleAutoApproval(Guid itemId, Type itemType) { await _mainForm.HandleAutoApproval(itemId, itemType); }

        public async Task HandleApprovalOrRejection(Guid itemId, Type itemType) { await _mainForm.HandleApprovalOrRejection(itemId, itemType); }

        public async Task HandleApprovalCancelation(Guid itemId, Type itemType) { await _mainForm.HandleApprovalCancelation(itemId, itemType); }

        /// <summary>
        /// Reverting goes to the main controller, not the main form.
        /// </summary>
        public void RevertToApproved(IWorkflowItem wfItem) { _controller.RevertToApproved(wfItem); }

        /// <summary>
        /// The returned level must be passed back to RestorePreview to resume the same preview.
        /// </summary>
        public ILevel SuspendPreview()
        {
            return _mainForm.SuspendPreview();
        }

        public void RestorePreview(ILevel lastPreviewedLevel)
        {
            _mainForm.RestorePreview(lastPreviewedLevel);
        }

        public void CheckForPreviewRestart()
        {
            _mainForm.CheckForPreviewRestart();
        }
        #endregion

        #region Interactions between MainFormController and this

        public void HandleFloatingPaneKeyUp(KeyEventArgs e)
        {
            _mainForm.HandleFloatingPaneKeyUp(e);
        }

        /// <summary>
        /// Wires the view model to the main controller and a new UserSettings, then shows the WPF
        /// dialog over the main form with the preview suspended. Returns true only when the dialog
        /// returns true.
        /// </summary>
        public bool ShowAppConfigurationDialog(
            AppConfigurationManagerViewModel viewModel, Wpf.Apps.SignAppConfigurationDialogWpf dialog)
        {
            viewModel.ContentCreator = _controller;
            viewModel.UserSettings = new ContentManager.UI.Settings.UserSettings();
            // The suspended level is kept so the same item can be previewed again after the
            // dialog.
            var level = SuspendPreview();

            dialog.SetViewModel(
                    viewModel, new TextFormatDialogFactory(), new ListBehaviorControlFactory());

            var dlgResult = dialog.ShowFromWinForms(_mainForm);

            // The preview is restored whatever the dialog result was.
            RestorePreview(level);

            return dlgResult.HasValue && dlgResult.Value;
        }

        /// <summary>
        /// Passes fixed false and true arguments to the controller's refresh.
        /// </summary>
        public void RefreshPreviewAndTimeline() { _controller.RefreshPreviewAndTimeline(false, true); }

        /// <summary>
        /// Returns the negation of the conflict form's result: OK gives false and any other close
        /// gives true. The library importers receive this value from the callback.
        /// </summary>
        public bool OnLibraryImportConflictsDetected(ICollection<Conflict> conflicts)
        {
            return !DialogDispatcher.ShowImportConflictForm(conflicts);
        }
        #endregion
        #region Interactions between ContentGridController and MainForm
        public void EditFormatTemplateRegion(FormatTemplateRegion region, ScheduledFormatTemplateRegion scheduledRegion)
        {
            _templateController.EditFormatTemplateRegion(region, scheduledRegion);

        }

        public void EditFormatTemplate(FormatTemplate ft, Channel channel)
        {
            _templateController.EditFormatTemplate(ft, channel);
        }
        public void EditFormatTemplateProperties(FormatTemplate ft, Channel channel)
        {
            _templateController.EditFormatTemplateProperties(ft, channel);
        }

        public async Task EditContentAsync(Content content, ScheduledContent sc, WormholePropertyType wormholePropertyType)
        {
            await _contentController.EditContentAsync(content, sc, wormholePropertyType);
        }

        /// <summary>
        /// Opens the feed viewer for one of two sources. A menu item whose Tag is a
        /// ScheduledContent takes priority, and selectedContent is then ignored. Otherwise
        /// selectedContent is used when it is a ContentFeedContent. For example, a sender that is
        /// not a ToolStripMenuItem leaves scContent null, so the selected content decides.
        /// </summary>
        public void ViewContentList(object sender, Content selectedContent)
        {
            ContentFeedContent cfc = null;
            ScheduledContent sc = null;
            ToolStripMenuItem mnuItem = sender as ToolStripMenuItem;
            var scContent = mnuItem?.Tag as ScheduledContent;
            if (null != scContent)
            {
                sc = scContent;
                // A scheduled item whose content is not a feed is dropped. Because the else branch
                // was skipped, cfc also stays null and no viewer opens.
                if (!(sc.Content is ContentFeedContent))
                {
                    sc = null;
                }
            }
            else
            {
                cfc = selectedContent as ContentFeedContent;
            }

            if (null != cfc || null != sc)
            {
                // open viewer in WPF window
                var viewer = new Wpf.Contents.ContentFeedView();
                // The viewer gets the mediator's data provider service as its DataHelper.
                viewer.DataHelper = this.DataProvider;
                if (null != sc)
                {
                    // A scheduled item is wrapped in a one-element list; otherwise the viewer is
                    // given the feed itself.
                    viewer.ScheduledContents = new List<ScheduledContent>(new ScheduledContent[] { sc });
                }
                else
                {
                    viewer.ContentFeed = cfc;
                }
                viewer.ShowFromWinForms(_mainForm);
                // Disposed right after ShowFromWinForms returns.
                viewer.Dispose();
            }

        }
        #endregion

        #region Interactions between MainFormController and MainForm
        /// <summary>
        /// Gets the Cloud Label Retrieval Settings from a UI perspective
        /// </summary>
        /// <returns></returns>
        public CloudLabelRetrievalSettings GetCloudLabelSettings()
        {
            return _controller.GetCloudLabelSettings();
        }

        /// <summary>
        /// Removes the <see cref="ScheduledItem"/> items from the schedule cascading any removals that
        /// may be necessary
        /// </summary>
        /// <param name="scheduledItems"></param>
        public void RemoveScheduledItems (IEnumerable<ScheduledContent> scheduledItems)
        {
            // The main controller performs the removal, including any cascading removals.
            _controller.RemoveScheduledItems(scheduledItems);
        }
        #endregion
        #region Interactions between AppsController and MainForm
        /// <summary>
        /// Returns the app controller's result, so callers can tell whether the app was added under
        /// the given parent.
        /// </summary>
        public bool AddAppFromLocation(DynamicUrl appLocation, SignAppCategory parent)
        {
            return _appController.AddAppFromLocation(appLocation, parent);
        }
        #endregion
        #region Interactions between ContentGridController and MainFormController

        /// <summary>
        /// The two overloads differ only in whether a player context is passed to the content
        /// controller.
        /// </summary>
        public async Task DownloadContentAsync(Content c) { await _contentController.DownloadContentAsync(c); }

        public async Task DownloadContentAsync(Content c, IPlayerContext context)
        {
            await _contentController.DownloadContentAsync(c, context);
        }

        public Content CreateNewContent(Type contentType, ContentCategory parentCategory)
        {
            return _contentController.CreateNewContent(contentType, parentCategory);
        }

        public ContentCategory CreateAndAddCategory(ContentCategory parentCategory = null)
        {
            return _contentController.CreateAndAddCategory(parentCategory);
        }

        public Content ContentForScheduledItem(ScheduledContent sc)
        {
            // Returns the content controller's working copy of the scheduled item's content, not
            // sc.Content itself. sc must not be null.
            return _contentController.GetContentWorkingCopy(sc.Content);
        }

        public ScheduledContent ScheduleContent(Content content, ScheduledContent parentSchContent, int index)
        {
            // Scheduling is done by the main controller at the given index under the given parent
            // scheduled item.
            return _controller.ScheduleContent(content, parentSchContent, index);
        }

        public void MarkScheduledContentEditedAndUpdateViews(ScheduledContent schItem, bool updateChildNodes)
        {
            _controller.MarkScheduledContentEditedAndUpdateViews(schItem, updateChildNodes);
        }

        public void DeleteScheduledContent(ScheduledContent schContent)
        {
            _controller.DeleteScheduledContent(schContent);
        }
        #endregion
        #region Interactions between ContentGridController and Main Form
        public void UpdateContentNode(Content content) { _contentController.UpdateContentNode(content); }
        #endregion

        /// <summary>
        /// A null node gives null. Otherwise the content, template and app grids are asked in that
        /// order, and the first grid that owns the node converts it. A node from none of them also
        /// gives null.
        /// </summary>
        public ILevel LevelFromNode(ITreeGridNode node)
        {
            ILevel lvl = null;
            if (null != node)
            {
                if (_contentController.IsMatchingGrid(node))
                {
                    lvl = _contentController.LevelFromNode(node);
                }
                else if (_templateController.IsMatchingGrid(node))
                {
                    lvl = _templateController.LevelFromNode(node);
                }
                else if (_appController.IsMatchingGrid(node))
                {
                    lvl = _appController.LevelFromNode(node);
                }
            }
            return lvl;
        }

        // The one-argument form the app grid calls: as the main form's own, the action also runs after changes are discarded.
        public async Task HandlePendingChanges(Func<Task> postDialogAction) { await _mainForm.HandlePendingChanges(postDialogAction); }
    }
}
