/*
 * Builds and handles the tree grid's right-click menu on the main form: copy and paste of levels,
 * app configuration and workflow dialogs, variables, editing of source templates and content,
 * downloads, history, and the "New ..." creation items. Each menu item carries its target object
 * in Tag, and each click handler casts it back before calling the Controller, the repository
 * mediator or a dialog. Many handlers wrap their dialog between SuspendPreview and RestorePreview,
 * and several call CheckForPreviewRestart after a confirmed change. The app configuration list
 * dialogs share _appConfigurationViewModel, which is set when a dialog opens, used by the
 * WorkflowItemChanged refresh and cleared by the Closing handler.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.Wpf;
using ZalvaTro.Download.Context;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ContentManager.UI
{

    partial class MainForm
    {
        /// <summary>
        /// Collects the tree grid levels selected relative to sourceItem and hands them, together
        /// with sourceItem, to the cut/copy/paste controller, which holds them until a paste
        /// handler below runs.
        /// </summary>
        private void HandleCopy(ILevel sourceItem)
        {
            IEnumerable<ILevel>
                levels = Controller.GetSelectedTreeGridItems<ILevel>(sourceItem, true);

            // If anything was checked for copy, pass to cut/copy/paste controller, else set it to copy selected level
            _treeGridCutCopyPasteController.SetLevelsToPaste(levels, sourceItem, false);
        }

        /// <summary>
        /// The context menu's Tag is expected to hold the level the menu was opened on; a Tag of
        /// any other type makes the cast throw.
        /// </summary>
        private void PasteMenuItem_Click(object sender, EventArgs e)
        {
            var targetLevel = (ILevel)treeGridContextMenu.Tag;
            HandlePasteClick(targetLevel);
        }

        private void PasteBelowMenuItem_Click(object sender, EventArgs e)
        {
            var targetLevel = (ILevel)treeGridContextMenu.Tag;
            HandlePasteBelowClick(targetLevel);
        }

        /// <summary>
        /// Pastes the held items into targetLevel, then expands that level's node so the pasted
        /// children show in the tree.
        /// </summary>
        private void HandlePasteClick(ILevel targetLevel)
        {
            _treeGridCutCopyPasteController.PasteCompanyItems(targetLevel);

            // NodeInfo wraps the level as the lookup key into the tree map; if no node is found,
            // or the node is null, the tree is left as it is.
            if (Controller.TreeMap.TryGetValue(new NodeInfo(targetLevel), out TreeGrid.ITreeGridNode node) && node != null)
                node.Expanded = true;
        }

        /// <summary>
        /// Acts only when the target has a parent and is a Location; a root level or any other
        /// level type leaves the click with no effect.
        /// </summary>
        private void HandlePasteBelowClick(ILevel targetLevel)
        {
            // Get the target's parent so we can paste just below it
            if (targetLevel.Parent != null)
            {
                // Currently can't paste copies, else we are pasting source location below itself with same UniqueID
                var updatedLocation = targetLevel as Location;
                // The as-cast yields null for non-Location levels, which skips the paste rather
                // than throwing.
                if (updatedLocation != null)
                    _treeGridCutCopyPasteController.PasteLocationToLocation(updatedLocation, false);

            }
        }

        /// <summary>
        /// Finds the sign apps in the channel's schedule that can be configured and opens the
        /// configuration editor, or tells the user there are none; the preview captured at the
        /// start is restored on every path through the method.
        /// </summary>
        private void ChannelScheduledAppConfigurationsMenuItem_Click(object sender, EventArgs e)
        {
            var lastPreviewed = SuspendPreview();

            var channel = ((ToolStripMenuItem)sender).Tag as Channel;
            // A Tag that isn't a Channel, or a channel with no playlist, skips the lookup and the
            // message entirely.
            if ((channel?.Playlist) != null)
            {
                //Look up any associated signapp configurations in the channel
                var mediator = new ChannelEntityMediator(channel.Playlist);
                // The assembled playlist is walked by IterateScheduledContent, which feeds the
                // scheduled content to the mediator's extractor; this fills
                // mediator.ConfigurableApps, which is tested below.
                var assembledPlaylist = Playlist.Assemble(channel);
                assembledPlaylist.IterateScheduledContent(mediator.ExtractConfigurableSignApps);
                if (mediator.ConfigurableApps.Count > 0)
                {
                    EditChannelScheduledAppConfigurations(channel, mediator.ConfigurableApps);
                }
                else
                {
                    MessageBox.Show($"No app configurations to configure for '{channel.Name}'.",
                        "App Configurations",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            RestorePreview(lastPreviewed);
        }

        /// <summary>
        /// Uses the same extraction as the configurations handler but opens the workflow list
        /// dialog; unlike that handler it does not suspend or restore the preview.
        /// </summary>
        private void ChannelScheduledAppWorkflowMenuItem_Click(object sender, EventArgs e)
        {
            var channel = ((ToolStripMenuItem)sender).Tag as Channel;
            if ((channel?.Playlist) != null)
            {
                //Look up any associated signapp configurations in the channel
                var mediator = new ChannelEntityMediator(channel.Playlist);
                var assembledPlaylist = Playlist.Assemble(channel);
                assembledPlaylist.IterateScheduledContent(mediator.ExtractConfigurableSignApps);
                // The "nothing to configure" message depends only on the count; when apps exist
                // but CheckViewScheduledApps refuses them, the click ends without a message.
                var canConfigureScheduledAppWorkflow = mediator.ConfigurableApps.Count > 0;
                if (canConfigureScheduledAppWorkflow && Controller.CheckViewScheduledApps(mediator.ConfigurableApps))
                {
                    var viewModel =
                        new ViewModels.Apps.AppWorkflowListViewModel(DataProvider, channel, ContentPreviewSize)
                        {
                            ContentCreator = Controller,
                            UserSettings = new Settings.UserSettings()
                        };
                    viewModel.WorkflowItemChanged += AppConfigurationsListViewModel_WorkflowItemChanged;
                    viewModel.Closing += AppConfigurationsListViewModel_Closing;
                    var dialog = new Wpf.Apps.AppWorkflowListDialog(viewModel, new TextFormatDialogFactory(), new LiveData.ListBehaviorControlFactory());
                    // The view model is kept so that the WorkflowItemChanged handler can refresh
                    // it; the Closing handler clears it again.
                    _appConfigurationViewModel = viewModel;
                    dialog.ShowFromWinForms(this);
                }
                if (!canConfigureScheduledAppWorkflow)
                {
                    MessageBox.Show($"No app configurations to configure for '{channel.Name}'.",
                        "App Configurations",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Lets the user edit the variables of the clicked level, provided it supplies variables
        /// and the controller allows editing its properties.
        /// </summary>
        private void VariablesMenuItem_Click(object sender, EventArgs e)
        {
            var lastPreviewed = SuspendPreview();

            var variablesProvider = ((ToolStripMenuItem)sender).Tag as IVariablesProvider;
            if (variablesProvider != null && Controller.CheckEditLevelProperties(variablesProvider))
            {
                var playerContext = PlayerContext.FromEntity(variablesProvider, DataProvider);
                var updatedVariables = DialogHelper.ShowVariablesDialog(
                    variablesProvider,
                    variablesProvider.Name,
                    playerContext,
                    DataProvider.Settings,
                    variablesProvider.Variables,
                    this);
                // A null result from the dialog leaves the existing variables untouched; otherwise
                // the returned set replaces them.
                if (updatedVariables != null)
                    variablesProvider.Variables = updatedVariables;
            }

            RestorePreview(lastPreviewed);
        }

        /// <summary>
        /// With workflow enabled, opens the configurations list dialog, which needs only view
        /// permission; otherwise it falls back to the direct editor, which checks edit permission.
        /// </summary>
        private void EditChannelScheduledAppConfigurations(Channel channel, IEnumerable<ScheduledSignApp> scheduledApps)
        {
            if (DataProvider.Settings.WorkflowEnabled)
            {
                if (Controller.CheckViewScheduledApps(scheduledApps))
                {
                    var viewModel = new ViewModels.Apps.AppConfigurationsListViewModel(DataProvider, channel, ContentPreviewSize)
                    {
                        ContentCreator = Controller,
                        UserSettings = new Settings.UserSettings()
                    };
                    viewModel.WorkflowItemChanged += AppConfigurationsListViewModel_WorkflowItemChanged;
                    viewModel.Closing += AppConfigurationsListViewModel_Closing;
                    var dialog = new Wpf.Apps.AppConfigurationsListDialog(viewModel, new TextFormatDialogFactory(), new LiveData.ListBehaviorControlFactory());
                    _appConfigurationViewModel = viewModel;
                    dialog.ShowFromWinForms(this);
                }
            }
            else
            {
                EditChannelAppConfigurations(channel, scheduledApps);
            }
        }
        /// <summary>
        /// The WPF dialog is created first because the preview init data is built from it and then
        /// handed to the view model.
        /// </summary>
        private void EditChannelAppConfigurations(Channel channel, IEnumerable<ScheduledSignApp> scheduledApps)
        {
            if (Controller.CheckEditScheduledApps(scheduledApps))
            {
                var dialog = new Wpf.Apps.SignAppConfigurationDialogWpf();
                var preview = Wpf.Preview.PreviewUtil.CreatePreviewInitDataWpf(dialog, false);
                var viewModel = new ViewModels.Apps.AppConfigurationManagerViewModel(channel, scheduledApps, DataProvider, preview);
                if (_repositoryMediator.ShowAppConfigurationDialog(
                    viewModel,
                    dialog))
                {
                    // The preview is checked for a restart only when ShowAppConfigurationDialog
                    // returns true.
                    CheckForPreviewRestart();
                }
            }
        }

        /// <summary>
        /// Raised by either list view model when a workflow item changes: the UI is updated first,
        /// then the view model is refreshed from the data provider through SerializeDataAsync.
        /// </summary>
        private async void AppConfigurationsListViewModel_WorkflowItemChanged(object sender, ViewModels.Workflow.WorkflowItemEventArgs e)
        {
            UpdateUiForWorkflowEvent(e.WorkflowItem);
            await SerializeDataAsync(RefreshAppFromDataProvider);
        }
        /// <summary>
        /// Wraps the synchronous refresh in a completed Task so that it fits the delegate
        /// SerializeDataAsync awaits; it reads the view model stored when the dialog opened.
        /// </summary>
        private Task RefreshAppFromDataProvider()
        {
            _appConfigurationViewModel.RefreshFromDataProvider();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Serves both list dialogs, since the sender is cast to their common base type; both
        /// handlers are removed so the view model no longer calls back into the form, and the
        /// shared field is cleared.
        /// </summary>
        private void AppConfigurationsListViewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (ViewModels.Apps.AppConfigurationsListViewModelBase)sender;
            viewModel.Closing -= AppConfigurationsListViewModel_Closing;
            viewModel.WorkflowItemChanged -= AppConfigurationsListViewModel_WorkflowItemChanged;
            _appConfigurationViewModel = null;
        }

        /// <summary>
        /// The report opens only for a Channel whose properties the user may edit; any other level
        /// does nothing.
        /// </summary>
        private void VariablesReportMenuItem_Click(object sender, EventArgs e)
        {
            var level = (ILevel)((ToolStripMenuItem)sender).Tag;
            var channel = level as Channel;
            if (channel != null && Controller.CheckEditLevelProperties(level))
            {
                new Wpf.Variables.VariablesReportDialog(new ViewModels.Variables.VariablesReportViewModel(DataProvider, channel))
                    .ShowFromWinForms(this);
            }
        }

        /// <summary>
        /// Edits the scheduled content's variables in a modal WinForms dialog seeded with the
        /// current set; changes are copied back and the preview rechecked only when the user
        /// presses OK.
        /// </summary>
        private void SchedContentVariablesMenuItem_Click(object sender, EventArgs e)
        {
            var content = (ScheduledContent)((ToolStripMenuItem)sender).Tag;

            if (Controller.CheckEditScheduledContent(content))
            {
                var dialog = new Forms.Variables.VariablesDialog(
                    new ViewModels.UISettings(
                        PlayerContext.FromEntity(content, DataProvider),
                        new Settings.UserSettings(),
                        Controller,
                        new LiveData.ListBehaviorControlFactory()),
                    new Wpf.DialogFactory());
                dialog.Text = $"Variables for {content.Name}";
                dialog.Variables = content.Variables;
                // The using block disposes the dialog once ShowDialog returns, whatever the
                // result.
                using (dialog)
                {
                    if (DialogResult.OK == dialog.ShowDialog())
                    {
                        content.Variables = dialog.Variables;
                        CheckForPreviewRestart();
                    }
                }
            }
        }

        /// <summary>
        /// The scheduled app comes from the menu item's Tag, and the configuration flow is awaited
        /// so that it finishes on the UI context.
        /// </summary>
        private async void SchedAppConfigureMenuItem_Click(object sender, EventArgs e)
        {
            var schApp = (ScheduledSignApp)((ToolStripMenuItem)sender).Tag;
            await ConfigureScheduledApp(schApp);
        }

        private void SchedAppViewConfigurationMenuItem_Click(object sender, EventArgs e)
        {
            var schApp = (ScheduledSignApp)((ToolStripMenuItem)sender).Tag;
            ViewScheduledAppConfiguration(schApp);
        }

        /// <summary>
        /// Passes true where ConfigureScheduledApp passes false, and ignores the dialog's result,
        /// so nothing is written back from this path.
        /// </summary>
        private void ViewScheduledAppConfiguration(ScheduledSignApp schApp)
        {
            var dialog = new Wpf.Apps.SignAppConfigurationDialogWpf();
            var preview = Wpf.Preview.PreviewUtil.CreatePreviewInitDataWpf(dialog, false);
            var viewModel = new ViewModels.Apps.AppConfigurationManagerViewModel(schApp, DataProvider, preview, true);
            _repositoryMediator.ShowAppConfigurationDialog(
                viewModel,
                dialog);
        }

        /// <summary>
        /// Works on a clone so the dialog never touches the live item; only after a confirmed
        /// dialog is the clone assigned into the stored item, which is then marked edited, the
        /// preview rechecked and, if the user asked for it, an approval request sent through
        /// HandlePendingChanges.
        /// </summary>
        private async Task ConfigureScheduledApp(ScheduledSignApp schApp)
        {
            var schAppClone = (ScheduledSignApp)schApp.Clone();
            if (Controller.CheckConfigureScheduledAppAndEnsureWorkingCopy(schAppClone, false))
            {
                var dialog = new Wpf.Apps.SignAppConfigurationDialogWpf();
                var preview = Wpf.Preview.PreviewUtil.CreatePreviewInitDataWpf(dialog, false);
                var viewModel = new ViewModels.Apps.AppConfigurationManagerViewModel(schAppClone, DataProvider, preview, false);
                if (_repositoryMediator.ShowAppConfigurationDialog(
                    viewModel,
                    dialog))
                {
                    // The item is fetched again by UniqueId instead of reusing schApp, so the data
                    // provider's current instance is the one that receives the edited values.
                    var updatedScheduledApp = DataProvider.FindScheduledItem(schApp.UniqueId);
                    updatedScheduledApp.Assign(schAppClone);
                    Controller.MarkScheduledContentEditedAndUpdateViews(updatedScheduledApp, true);
                    CheckForPreviewRestart();
                    if (viewModel.ApprovalRequested)
                    {
                        // The approval request is keyed by the UniqueId and the ScheduledSignApp
                        // type, not by the object itself.
                        await HandlePendingChanges(() => HandleRequestApproval(schApp.UniqueId, typeof(ScheduledSignApp)), false);
                    }
                }

            }
        }

        /// <summary>
        /// Adds "edit source" items by level type: a template region gets one item, a template gets
        /// two, a sign app gets none, and other scheduled content gets an item for the content
        /// (unless it is SystemContent) plus layout and wayfinding items when those editors exist.
        /// </summary>
        private void AddEditSourceMenuItem(ILevel level)
        {
            if (level is ScheduledFormatTemplateRegion)
            {
                var menuItem = new ToolStripMenuItem("Edit &Source Region") { Tag = level };
                menuItem.Click += EditSourceTemplateRegionMenuItem_Click;
                treeGridContextMenu.Items.Add(menuItem);
            }
            else if (level is ScheduledFormatTemplate)
            {
                var menuItem = new ToolStripMenuItem("Edit &Source Template") { Tag = level };
                menuItem.Click += EditSourceTemplateMenuItem_Click;
                treeGridContextMenu.Items.Add(menuItem);
                var propertiesMenuItem = new ToolStripMenuItem("E&dit Source Template Properties") { Tag = level };
                propertiesMenuItem.Click += EditSourceTemplatePropertiesMenuItem_Click;
                treeGridContextMenu.Items.Add(propertiesMenuItem);
            }
            else if (!(level is ScheduledSignApp))
            {
                var schContent = level as ScheduledContent;
                if (schContent != null)
                {
                    // this can be a Content or ContentCategory
                    var content = schContent.Content;
                    // SystemContent gets no source edit item, but it can still receive the layout
                    // and wayfinding items below.
                    if (!(content is SystemContent))
                    {
                        // The label says Category when the scheduled content wraps a
                        // ContentCategory and Content otherwise; both use the same handler.
                        var contentMenuItem = new ToolStripMenuItem(content is ContentCategory
                                ? "Edit &Source Category"
                                : "Edit &Source Content")
                        { Tag = level };
                        contentMenuItem.Click += EditSourceContentMenuItem_Click;
                        treeGridContextMenu.Items.Add(contentMenuItem);
                    }

                    // A non-null wormhole from the factory means the content supports that
                    // property editor, so the menu item is worth adding.
                    if (ContentPropertiesFormFactory.ContentPropertyWormhole(content, WormholePropertyType.Layout) != null)
                    {
                        // Inside this branch the level is always ScheduledContent, so the Tag gets
                        // the level; the handler also accepts a plain Content Tag.
                        var layoutContentMenuItem = new ToolStripMenuItem("Edit Source Content &Layout...") {
                            Tag = level is ScheduledContent ? level : content
                        };
                        layoutContentMenuItem.Click += EditLayoutMenuItem_Click;
                        treeGridContextMenu.Items.Add(layoutContentMenuItem);
                    }

                    if (ContentPropertiesFormFactory.ContentPropertyWormhole(content, WormholePropertyType.Wayfinding) != null)
                    {
                        var wayfindingMenuItem = new ToolStripMenuItem("Edit Source Wa&yfinding...")
                        {
                            Tag = level is ScheduledContent ? level : content
                        };
                        wayfindingMenuItem.Click += EditWayfindingMenuItem_Click;
                        treeGridContextMenu.Items.Add(wayfindingMenuItem);
                    }
                }
            }
        }

        /// <summary>
        /// Offers a download only for scheduled content that has a Content, is not a format
        /// template and passes CanDownloadContent; sign apps get the "Download App" label.
        /// </summary>
        private void AddDownloadMenuItem(ILevel level)
        {
            var schContent = level as ScheduledContent;
            if (schContent != null
                && !(level is ScheduledFormatTemplate)
                && (schContent.Content != null)
                && Controller.CanDownloadContent(schContent))
            {
                var menuItem = new ToolStripMenuItem(level is ScheduledSignApp ? "&Download App" : "&Download Content") { Tag = level };
                menuItem.Click += DownloadContentMenuItem_Click;
                treeGridContextMenu.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// Opens the source format template in the repository editor, with the scheduled template's
        /// parent channel as context and the preview suspended while the editor runs.
        /// </summary>
        private void EditSourceTemplateMenuItem_Click(object sender, EventArgs e)
        {
            var schTemplate = (ScheduledFormatTemplate)((ToolStripMenuItem)sender).Tag;
            var lastPreviewed = SuspendPreview();
            _repositoryMediator.EditFormatTemplate(schTemplate.Template, schTemplate.FindParentChannel());
            RestorePreview(lastPreviewed);
        }

        /// <summary>
        /// Same flow as the template editor, but it edits the template's properties instead.
        /// </summary>
        private void EditSourceTemplatePropertiesMenuItem_Click(object sender, EventArgs e)
        {
            var schTemplate = (ScheduledFormatTemplate)((ToolStripMenuItem)sender).Tag;
            var lastPreviewed = SuspendPreview();
            _repositoryMediator.EditFormatTemplateProperties(schTemplate.Template, schTemplate.FindParentChannel());
            RestorePreview(lastPreviewed);
        }

        /// <summary>
        /// Edits the source region and passes the scheduled region itself as context, rather than a
        /// parent channel.
        /// </summary>
        private void EditSourceTemplateRegionMenuItem_Click(object sender, EventArgs e)
        {
            var schTemplateRegion = (ScheduledFormatTemplateRegion)((ToolStripMenuItem)sender).Tag;
            var lastPreviewed = SuspendPreview();
            _repositoryMediator.EditFormatTemplateRegion(schTemplateRegion.Region, schTemplateRegion);
            RestorePreview(lastPreviewed);
        }

        /// <summary>
        /// Async void so the download is awaited on the UI thread; the scheduled content comes from
        /// the Tag set in AddDownloadMenuItem.
        /// </summary>
        private async void DownloadContentMenuItem_Click(object sender, EventArgs e)
        {
            var schContent = (ScheduledContent)((ToolStripMenuItem)sender).Tag;
            await Controller.DownloadContentAsync(schContent);
        }

        /// <summary>
        /// The Tag must be an ExternallyReferencedLevel; the history dialog is given the tree
        /// images and the data provider along with it.
        /// </summary>
        private void HistoryMenuItem_Click(object sender, EventArgs e)
        {
            var level = (ExternallyReferencedLevel)((ToolStripMenuItem)sender).Tag;
            Saving.HistoryDialog.ShowHistory(TreeImages, DataProvider, level);
        }

        /// <summary>
        /// Exceptions are caught and logged because an async void handler has no caller to observe
        /// them; if editing throws, RestorePreview is skipped and the error is only logged.
        /// </summary>
        private async void EditSourceContentMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var menuItem = (ToolStripMenuItem)sender;

                var lastPreviewedItem = SuspendPreview();

                var schContent = menuItem.Tag as ScheduledContent;
                if (schContent != null)
                {
                    await EditContentAsync(schContent);
                }

                RestorePreview(lastPreviewedItem);
            }
            catch (Exception ex)
            {
                global::Logging.Logger.Error("Unexpected exception editing content.", ex);
            }
        }

        /// <summary>
        /// The Tag may be a ScheduledContent or a bare Content; each is edited with the Layout
        /// property type, and a Tag of any other type does nothing.
        /// </summary>
        private async void EditLayoutMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var menuItem = (ToolStripMenuItem)sender;

                var schContent = menuItem.Tag as ScheduledContent;
                if (schContent != null)
                {
                    await EditContentAsync(schContent, WormholePropertyType.Layout);
                }
                else
                {
                    var content = menuItem.Tag as Content;
                    if (content != null)
                    {
                        await EditContentAsync(content, WormholePropertyType.Layout);
                    }
                }
            }
            catch (Exception ex)
            {
                global::Logging.Logger.Error("Unexpected exception editing content layout.", ex);
            }
        }

        /// <summary>
        /// Mirrors the layout handler, using the Wayfinding property type and its own log message.
        /// </summary>
        private async void EditWayfindingMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var menuItem = (ToolStripMenuItem)sender;

                var schContent = menuItem.Tag as ScheduledContent;
                if (schContent != null)
                {
                    await EditContentAsync(schContent, WormholePropertyType.Wayfinding);
                }
                else
                {
                    var content = menuItem.Tag as Content;
                    if (content != null)
                    {
                        await EditContentAsync(content, WormholePropertyType.Wayfinding);
                    }
                }
            }
            catch (Exception ex)
            {
                global::Logging.Logger.Error("Unexpected exception editing wayfinding.", ex);
            }
        }
        /// <summary>
        /// Adds "New ..." items for the clicked level: a Company gets only New Location; a Location
        /// gets location, channel, machine, optional cloud items and playlist items, then a
        /// separator; any other level adds nothing.
        /// </summary>
        private void AddTreeItemCreationMenuItem(ILevel level)
        {
            switch (level)
            {
                case Company _:
                    AddAddLocationMenuItem(level);
                    break;

                case Location location:
                    AddAddLocationMenuItem(location);
                    AddAddChannelMenuItem(location);

                    var dbSettings = DataProvider.Settings;
                    // Missing settings count as a non-cloud database.
                    var isCloudDb = dbSettings?.IsZalvatroCloudDatabase ?? false;

                    // The new machine is parented to the location before its menu item is built,
                    // and on a cloud database its deployment type is set to Cloud.
                    var machine = new Machine { Parent = location };
                    if (isCloudDb)
                    {
                        // For ZalvatroCloud dbs, by default add cloud channel
                        machine.DeploymentType = MachineDeploymentType.Cloud;
                    }
                    AddTreeItemCreationMenuItem(
                        new ContentManager.UI.TreeGrid.TreeItemCreationData(level, machine));

                    // Cloud databases also offer two preset app entries, both with the CloudApp
                    // deployment type: one as a CloudApp object and one as a plain Machine.
                    if (isCloudDb)
                    {
                        AddTreeItemCreationMenuItem(
                            new ContentManager.UI.TreeGrid.TreeItemCreationData(level, new CloudApp { Parent = location, Name = "Cloud Appmaker", DeploymentType = MachineDeploymentType.CloudApp }));

                        AddTreeItemCreationMenuItem(
                            new ContentManager.UI.TreeGrid.TreeItemCreationData(level, new Machine { Parent = location, Name = "Cloud App", DeploymentType = MachineDeploymentType.CloudApp }));
                    }

                    AddTreeItemCreationMenuItem(
                        new ContentManager.UI.TreeGrid.TreeItemCreationData(level, new Playlist { Parent = location }));

                    treeGridContextMenu.Items.Add(new ToolStripSeparator());
                    break;
            }
        }

        /// <summary>
        /// The new location's Parent is the clicked level, so a location can be created under a
        /// Company or nested under another Location.
        /// </summary>
        private void AddAddLocationMenuItem(ILevel level)
        {
            AddTreeItemCreationMenuItem(
                new ContentManager.UI.TreeGrid.TreeItemCreationData(level, new Location { Parent = level }));
        }

        private void AddAddChannelMenuItem(ILevel level)
        {
            AddTreeItemCreationMenuItem(
                        new ContentManager.UI.TreeGrid.TreeItemCreationData(level, new Channel { Parent = level }));
        }

        /// <summary>
        /// Builds one creation menu item from the child's display name and stores the creation data
        /// in Tag for TreeGridItemAddClick.
        /// </summary>
        private void AddTreeItemCreationMenuItem(ContentManager.UI.TreeGrid.TreeItemCreationData data)
        {
            var menu = new ToolStripMenuItem();
            var fn = DataModelUtil.DisplayNameForLevel(data.Child);
            // Channels put the mnemonic after their first character and every other type puts it
            // before the name; a display name such as "Channel" becomes "New C&hannel...", while
            // "Location" becomes "New &Location...".
            fn = data.Child.GetType() == typeof(Channel) ?
                fn.Insert(1, "&") : "&" + fn;
            menu.Text = "New " + fn + "..."; // amp for mnemonic, + "..." means requires user input
            menu.Tag = data;
            menu.Click += TreeGridItemAddClick;

            treeGridContextMenu.Items.Add(menu);
        }
    }
}
