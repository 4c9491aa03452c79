/*
 * Builds the tree grid's context-menu entries and handles their clicks. These cover scheduled-app
 * workflow actions, level history, sign import and export, app publishing, and slot topper rules.
 * They also cover triggers, conditions, transitions, resources and drag-drop paste. Each menu item
 * carries its target in Tag: a Guid for workflow entries and the level itself for the others. The
 * click handlers cast Tag back, usually ask Controller whether editing is allowed, and show a
 * dialog. They write results back only when the user confirms, then call CheckForPreviewRestart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Forms.Triggers;
using ContentManager.UI.LiveData;
using ContentManager.UI.Progressives;
using ContentManager.UI.Saving;
using ContentManager.UI.Shared;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Conditions;
using ContentManager.UI.Wpf.Workflow;
using ZALVATRO.ContentManagerShared.Conditions;
using ZALVATRO.ContentManagerShared.Export;
using ZalvaTro.Download.Context;
using static Logging;
using ContentManager.DataModel.Apps;
using ContentManager.UI.ViewModels.Workflow;
using ZalvaTro.Deploy;

namespace ContentManager.UI
{
  public partial class MainForm : Form, IDialogParent
  {
    #region Workflow and Approval Menu Items

    /// <summary>
    /// Adds one workflow action under a scheduled app's workflow submenu. Tag is set to
    /// wfItem.UniqueId, and the SchedApp*_Click handlers cast it back to Guid, so eventHandler must
    /// be one of the handlers that expect a Guid tag.
    /// </summary>
    private static void AddScheduledAppWorkflowMenuItem(IWorkflowItem wfItem, ToolStripMenuItem workflowMenuItem,
      EventHandler eventHandler, string caption)
    {
      var item = new ToolStripMenuItem(caption)
      {
        Tag = wfItem.UniqueId
      };
      item.Click += eventHandler;
      workflowMenuItem.DropDownItems.Add(item);
    }

    private void SchedAppWorkflowHistory_Click(object sender, EventArgs e)
    {
      // The Tag is the Guid stored by AddScheduledAppWorkflowMenuItem, not the scheduled app
      // itself; the view model is given only the id and the data provider.
      var scheduledAppId = (Guid)((ToolStripMenuItem)sender).Tag;

      var viewModel = new WorkflowHistoryViewModel(DataProvider, scheduledAppId);
      var dialog = new WorkflowEventHistoryDialog(viewModel);
      dialog.ShowFromWinForms(this);
    }

    /// <summary>
    /// The four async workflow handlers differ only in the shared Handle* method they call. Each
    /// passes typeof(ScheduledSignApp) so that method knows what kind of item the id refers to, and
    /// each runs inside the callback given to HandlePendingChanges.
    /// </summary>
    private async void SchedAppRequestApproval_Click(object sender, EventArgs e)
    {
      var item = (ToolStripMenuItem)sender;
      var itemId = (Guid)item.Tag;

      await HandlePendingChanges(async () =>
      {
        await HandleRequestApproval(itemId, typeof(ScheduledSignApp));
      });
    }

    private async void SchedAppApproveReject_Click(object sender, EventArgs e)
    {
      var item = (ToolStripMenuItem)sender;
      var itemId = (Guid)item.Tag;

      await HandlePendingChanges(async () =>
      {
        await HandleApprovalOrRejection(itemId, typeof(ScheduledSignApp));
      });
    }

    private async void SchedAppCancelApprovalRequest_Click(object sender, EventArgs e)
    {
      var item = (ToolStripMenuItem)sender;
      var itemId = (Guid)item.Tag;
      await HandlePendingChanges(async () =>
      {
        await HandleApprovalCancelation(itemId, typeof(ScheduledSignApp));
      });
    }

    private async void SchedAppSelfApprove_Click(object sender, EventArgs e)
    {
      var item = (ToolStripMenuItem)sender;
      var itemId = (Guid)item.Tag;
      await HandlePendingChanges(async () =>
      {
        await HandleAutoApproval(itemId, typeof(ScheduledSignApp));
      });
    }

    /// <summary>
    /// Unlike the other workflow handlers, reverting runs synchronously and is not wrapped in
    /// HandlePendingChanges.
    /// </summary>
    private void SchedAppRevertToApproved_Click(object sender, EventArgs e)
    {
      var item = (ToolStripMenuItem)sender;
      var scheduledAppId = (Guid)item.Tag;

      // The `as` cast means an id that is missing, or that belongs to another scheduled item type,
      // makes the click do nothing.
      var scheduledApp = DataProvider.FindScheduledItem(scheduledAppId) as ScheduledSignApp;

      if (scheduledApp != null)
      {
        Controller.RevertToApproved(scheduledApp.Configuration);
        // Called after the revert so the UI reflects the restored configuration rather than the
        // discarded one.
        UpdateUiForWorkflowEvent(scheduledApp.Configuration);
      }
    }
    #endregion

    private void AddHistoryMenuItem(ILevel level)
    {
      // History is offered only for externally referenced levels, and only when the current user
      // is an administrator.
      if (level is ExternallyReferencedLevel externallyReferencedLevel && DataProvider.IsAdministrator)
      {
        var menu = new ToolStripMenuItem("&History") { Tag = level };
        menu.Click += HistoryMenuItem_Click;
        treeGridContextMenu.Items.Add(menu);
      }
    }

    private void AddImportMenuItem(ILevel level)
    {
      // Import is offered on Location levels but never on a Company.
      if (level is Location _ && !(level is Company))
      {
        var menu = new ToolStripMenuItem("&Import Sign...") { Tag = level };
        menu.Click += ImportSignMenuItem_Click;
        treeGridContextMenu.Items.Add(menu);
      }
    }

    private void AddExportSignMenuItem(ILevel level)
    {
      if (level is Channel channel)
      {
        var menu = new ToolStripMenuItem("&Export Sign...") { Tag = level };
        menu.Click += ExportSignMenuItem_Click;
        treeGridContextMenu.Items.Add(menu);
      }
    }

    private void AddPublishAppMenuItem(ILevel level)
    {
      // Only channels get a publish entry; the kind of channel decides which caption and which
      // handler are used.
      if (level is Channel channel)
      {
        if (!channel.IsCloudApp)
        {
          var menu = new ToolStripMenuItem("&Publish App..") { Tag = level };
          menu.Click += PublishAppMenuItem_Click;
          treeGridContextMenu.Items.Add(menu);
        }
        else
        {
          // A CloudApp is captioned "Cloud Appmaker"; any other cloud channel is captioned "Cloud
          // App".
          string caption = level is CloudApp ? "Cloud Appmaker" : "Cloud App";
          var menu = new ToolStripMenuItem($"Pub&lish {caption}...") { Tag = level };
          menu.Click += PublishCloudAppMenuItem_Click;
          // The cloud entry is always added but stays disabled unless the settings report a
          // Zalvatro cloud database; a null Settings counts as false.
          menu.Enabled = DataProvider.Settings?.IsZalvatroCloudDatabase ?? false;
          treeGridContextMenu.Items.Add(menu);
        }
      }
    }

    void ExportSignMenuItem_Click(object sender, EventArgs e)
    {
      var channel = (Channel)((ToolStripMenuItem)sender).Tag;

      // Export uses DeploymentMode.Export and passes true when creating the controller, whereas
      // the publish handlers pass false.
      var dialogDispatcher = new Deployment.DeploymentDialogDispatcher(this, DeploymentMode.Export);
      var controller = Controller.CreateDeploymentController(dialogDispatcher, true);
      controller.ExportSign(channel, SignFileFilter);
    }

    void PublishAppMenuItem_Click(object sender, EventArgs e)
    {
      var channel = (Channel)((ToolStripMenuItem)sender).Tag;
      var dialogDispatcher = new Deployment.DeploymentDialogDispatcher(this, DeploymentMode.ExportApp);
      var controller = Controller.CreateDeploymentController(dialogDispatcher, false);
      controller.PublishApp(channel);
    }

    void PublishCloudAppMenuItem_Click(object sender, EventArgs e)
    {
      // The tagged level is cast to Machine. A CloudApp takes the asynchronous
      // configurable-publish path, and any other machine goes through the deployment controller's
      // PublishCloudApp.
      var machine = (Machine)((ToolStripMenuItem)sender).Tag;
      var cloudApp = machine as CloudApp;
      if (cloudApp != null)
      {
        // The publish is queued on the current thread's WPF dispatcher, so the click handler
        // returns at once. Nothing awaits the queued work, so its failures are caught inside the
        // lambda, logged, and shown as an error dialog.
        System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
        {
          try
          {
            await PublishConfigurableCloudApp(cloudApp);
          }
          catch (Exception ex)
          {
            Logger.Error("Error while publishing Cloud Appmaker.", ex);
            DialogDispatcher.ShowErrorMessage(
              $"The Cloud Appmaker \"{cloudApp.Name}\" could not be published.",
              "Error Publishing Cloud Appmaker");
          }
        });
      }
      else
      {
        var dialogDispatcher = new Deployment.DeploymentDialogDispatcher(this, DeploymentMode.ExportCloudApp);
        var controller = Controller.CreateDeploymentController(dialogDispatcher, false);
        controller.PublishCloudApp(machine);
      }
    }


    private async System.Threading.Tasks.Task PublishConfigurableCloudApp(CloudApp cloudApp)
    {
      // The name is kept before the fresh lookup so the "no longer exists" message can still name
      // the app after it has been removed.
      string name = cloudApp.Name;
      // ensure latest version
      cloudApp = DataProvider.FindMachine(cloudApp.UniqueId) as CloudApp;
      if (cloudApp == null)
      {
        DialogDispatcher.ShowErrorMessage(
          $"The Cloud Appmaker \"{name}\" no longer exists.",
          "Cloud Appmaker Not Found");
        return;
      }

      var dialogDispatcher = new Deployment.DeploymentDialogDispatcher(this, DeploymentMode.ExportConfigurableCloudApp);
      var controller = Controller.CreateDeploymentController(dialogDispatcher, false);

      // A pending change manager is created for the duration of the publish, handed to the
      // controller, and unhooked once the publish has completed.
      PendingChangeManager pcm = CreatePendingChangeManager();
      var published = await controller.PublishConfigurableCloudApp(cloudApp, pcm); 
      // The top-level tree node is refreshed only when the controller reports that the publish
      // succeeded.
      if (published)
      {
        Controller.UpdateTopLevelTreeNode(cloudApp);
      }

      UnhookPendingChangeManager(pcm);
    }

    void ImportSignMenuItem_Click(object sender, EventArgs e)
    {
      // The `as` cast makes a tag that is not a Location a silent no-op.
      var location = ((ToolStripMenuItem)sender).Tag as Location;
      if (location != null)
        HandleImportSign(location);
    }

    void HandleImportSign(Location location)
    {
      // If the controller refuses the import, no file dialog is shown.
      if (!Controller.CheckImportSign(location))
        return;
      string path;
      // The open dialog uses ".ds" as its default extension and the shared SignFileFilter;
      // cancelling it ends the import with no side effects.
      if (DialogDispatcher.ShowOpenFileDialog(".ds", SignFileFilter, "Select Sign to Import", out path))
      {
        // The worker runs under a SimpleProgressDialog, and both worker events are subscribed
        // before ShowDialog. The worker asks for a media folder and reports conflicts through
        // these events, and the handlers below answer it.
        var worker = new SignImportWorker(Signage.Settings.DownloadService);
        using (var progressDialog = new SimpleProgressDialog(worker, worker.CreateArgument(DataProvider, location, path)))
        {
          progressDialog.Text = "Sign Import";
          progressDialog.Message = "Importing sign.";
          worker.DirectoryNeeded += SignImport_DirectoryNeeded;
          worker.ConflictsDetected += SignImport_ConflictsDetected;
          try
          {
            // Autosave is paused for the whole import and resumed in finally, so it restarts even
            // when the import fails or the user cancels.
            Autosave.Pause();
            // OK refreshes the views. Abort rethrows the worker's stored error so the catch block
            // logs it and shows the generic message. Any other result leaves everything as it was.
            switch (progressDialog.ShowDialog(this))
            {
              case DialogResult.OK:
                RefreshViews();
                break;
              case DialogResult.Abort:
                throw progressDialog.Error;
            }
          }
          catch (Exception ex)
          {
            Logger.Error("Error while importing sign.", ex);
            MessageBox.Show(this,
                           "The sign could not be imported. Make sure the file is a valid sign.",
                           "Error Importing Sign",
                           MessageBoxButtons.OK,
                           MessageBoxIcon.Error);
          }
          finally
          {
            Autosave.Resume();
          }
        }
      }
    }

    void SignImport_ConflictsDetected(object sender, ConflictsDetectedEventArgs e)
    {
      // The import worker may raise this off the UI thread. The handler re-enters itself through
      // the synchronous Control.Invoke and returns, so the worker sees e.Cancel only after the
      // user has answered.
      if (InvokeRequired)
      {
        Invoke(new ConflictsDetectedCallback(SignImport_ConflictsDetected), new[] { sender, e });
        return;
      }

      // Errors take precedence over conflicts. Any error entry refuses the whole import with a
      // warning listing the offending levels, and the conflict form is never shown.
      if (e.Errors != null && e.Errors.Any())
      {
        var sb = new StringBuilder();
        sb.Append("The Import operation failed because the following items ");
        sb.Append("either have different parent categories or ");
        sb.Append("are incompatible with corresponding items in the target database:");
        sb.AppendLine();
        sb.AppendLine();
        sb.Append(DialogHelper.LevelListMessage(e.Errors));
        sb.AppendLine();
        sb.AppendLine();
        sb.Append("To resolve the problem, either make the parent categories match or ");
        sb.Append("remove scheduled occurrences of these items in the target database.");

        MessageBox.Show(
          sb.ToString(),
          "Import Sign Failed",
          MessageBoxButtons.OK,
          MessageBoxIcon.Warning);
        // Cancel is how the refusal is reported back to the worker.
        e.Cancel = true;
        return;
      }

      // Without errors, the user reviews the conflicts in ConflictForm, and any result other than
      // OK cancels the import.
      using (var dialog = new ConflictForm(e.Conflicts))
      {
        if (DialogResult.OK != dialog.ShowDialog(this))
          e.Cancel = true;
      }
    }

    void SignImport_DirectoryNeeded(object sender, DirectoryNeededEventArgs e)
    {
      // Marshals to the UI thread the same way as the conflicts handler, so the worker blocks
      // until a folder is chosen or the request is cancelled.
      if (InvokeRequired)
      {
        Invoke(new DirectoryNeededCallback(SignImport_DirectoryNeeded), new[] { sender, e });
        return;
      }

      using (var dialog = new BrowseFolderDialog())
      {
        var userSettings = Properties.Settings.Default;
        // The starting folder is the saved MediaPath user setting when it is non-empty, otherwise
        // the folder the worker suggested. For example, with MediaPath empty, the dialog opens at
        // the worker's own e.Directory.
        e.Directory = (string.IsNullOrEmpty(userSettings.MediaPath) ? e.Directory : userSettings.MediaPath);
        dialog.Directory = e.Directory;
        dialog.DescriptionLabel = "Select folder in which to place associated resource files.";
        if (DialogResult.OK == dialog.ShowDialog(this))
        {
          e.Directory = dialog.Directory;
          // A confirmed folder is both returned to the worker and remembered in MediaPath for the
          // next import. On cancel, e.Directory keeps the starting folder but Cancel is set.
          userSettings.MediaPath = dialog.Directory;
        }
        else
          e.Cancel = true;
      }
    }

    #region Rules, Fonts, Triggers, Transitions, Resources, and Conditions

    void AddRulesMenuItem(ILevel level)
    {
      // Rules apply only to scheduled content whose Content is SlotTopperContent.
      if (level is ScheduledContent sc && sc.Content is SlotTopperContent)
      {
        var menu = new ToolStripMenuItem("R&ules...") { Tag = level };
        menu.Click += RulesMenuItem_Click;
        treeGridContextMenu.Items.Add(menu);
      }
    }

    // Note: this should be kept in sync with ScheduledContentPropertiesDialog.CreateDynamicActions
    void AddTriggersMenuItem(ILevel level)
    {
      // Levels that do not provide triggered behaviors get no Triggers entry.
      ITriggeredBehaviorProvider item = level as ITriggeredBehaviorProvider;
      if (item == null)
        return;

      // The entry appears only when the controller allows at least one trigger event type. It is
      // shown checked when the item already has any triggered, play or click behaviors.
      if (CanHaveTriggers(item))
      {
        var menu = new ToolStripMenuItem("Tr&iggers")
        {
          Tag = item,
          Checked = item.TriggeredBehaviors.Any() ||
                    item.PlayBehaviors.Any() ||
                    item.ClickBehaviors.Any()
        };
        menu.Click += TriggersMenuItem_Click;
        treeGridContextMenu.Items.Add(menu);
      }
    }

    void TriggersMenuItem_Click(object sender, EventArgs e)
    {
      var item = ((ToolStripMenuItem)sender).Tag as ITriggeredBehaviorProvider;
      var sc = item as ScheduledContent;
      var channel = item as Channel;
      // this checks if we should be able to edit level properties, and reverts source control checkouts if one is so configured.
      if (sc != null && !Controller.CheckEditScheduledContent(sc))
        return;
      if (channel != null && !Controller.CheckEditLevelProperties(channel))
        return;

      // The preview is suspended before the dialog and restored after it whether or not the user
      // confirms; the value returned here is what RestorePreview needs.
      var temporarilyRenamedLevel = SuspendPreview();

      // The dialog works on the merged, cloned list from GetTriggers, so cancelling leaves the
      // item untouched. IsTemplateOrPlaylist is true for format templates and for channels.
      var dialog = new TriggerPropertiesDialog(ZalvaTro.Download.Context.PlayerContext.FromEntity(item, DataProvider),
        new ListBehaviorControlFactory())
      {
        AllowedEventTypes = Controller.AllowedTriggerEventTypes(item),
        ScheduledItem = sc?.FindParentTemplate(),
        IsTemplateOrPlaylist = sc is ScheduledFormatTemplate || channel != null,
        Triggers = GetTriggers(item)
      };

      using (var dlg = dialog)
      {
        // This code is also present in MainFormController.ShowScheduledContentPropsDialog. If you change
        // one, you should probably change it.
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          // Only a confirmed dialog writes back, and SetTriggers splits the merged list into the
          // item's separate behavior lists.
          SetTriggers(item, dlg.Triggers);

          CheckForPreviewRestart();
        }
      }

      RestorePreview(temporarilyRenamedLevel);
    }

    bool CanHaveTriggers(ITriggeredBehaviorProvider item)
    {
      // The item can have triggers as soon as the controller allows any event type for it.
      return Controller.AllowedTriggerEventTypes(item).Any();
    }

    bool CanHaveInteractiveTriggers(ITriggeredBehaviorProvider item)
    {
      // Interactive triggers require TriggerEventType.Interactivity to be among the allowed types.
      return Controller.AllowedTriggerEventTypes(item).Contains(TriggerEventType.Interactivity);
    }

    /// <summary>
    /// Builds one editable list. For items with legacy click behaviors, the order is legacy clicks,
    /// then play behaviors, then the cloned triggered behaviors. For example, 1 click, 2 plays and
    /// 3 triggered behaviors yield 6 entries in that order.
    /// </summary>
    IEnumerable<TriggeredBehavior> GetTriggers(ITriggeredBehaviorProvider item)
    {
      // clone!! otherwise changing them will actually change them.
      IEnumerable<TriggeredBehavior> result = item.TriggeredBehaviors.Select(b => (TriggeredBehavior)b.Clone());
      if (item.SupportsLegacyClickBehaviors)
      {
        IEnumerable<TriggeredBehavior> clicks =
          CanHaveInteractiveTriggers(item) ? item.ClickBehaviors.Select(TriggeredBehavior.CreateInteractive) : new TriggeredBehavior[0];
        // Each play behavior is wrapped with a new PlayTriggerEvent so the dialog can treat it
        // like any other trigger.
        IEnumerable<TriggeredBehavior> plays = item.PlayBehaviors.Select(beh => new TriggeredBehavior(new PlayTriggerEvent(), beh));
        return clicks.Concat(plays).Concat(result);
      }
      
        return result;
    }

    /// <summary>
    /// Reverses GetTriggers by event type. Interactive events go to ClickBehaviors, play events to
    /// PlayBehaviors, and the rest to TriggeredBehaviors. For example, an interactive A, a play B
    /// and another event C become [A's behavior], [B's behavior] and [C].
    /// </summary>
    void SetTriggers(ITriggeredBehaviorProvider item, IEnumerable<TriggeredBehavior> triggers)
    {
      if (item.SupportsLegacyClickBehaviors)
      {
        // When interactivity is not allowed, ClickBehaviors is not assigned, so the click
        // behaviors that GetTriggers hid stay as they were.
        if (CanHaveInteractiveTriggers(item))
        {
          item.ClickBehaviors = triggers
            .Where(trigger => trigger.Event is InteractiveTriggerEvent)
            .Select(trigger => trigger.Behavior);
        }

        item.PlayBehaviors = triggers
          .Where(trigger => trigger.Event is PlayTriggerEvent)
          .Select(trigger => trigger.Behavior);
        item.TriggeredBehaviors = triggers
          .Where(trigger => !(trigger.Event is InteractiveTriggerEvent
          || trigger.Event is PlayTriggerEvent));
      }
      else
      {
        // Items without legacy lists take the whole list unchanged.
        item.TriggeredBehaviors = triggers;
      }
    }

    void RulesMenuItem_Click(object sender, EventArgs e)
    {
      var scheduledContent = (ScheduledContent)((ToolStripMenuItem)sender).Tag;
      // The controller decides whether the content may be edited; if it refuses, no dialog is
      // shown.
      if (Controller.CheckEditScheduledContent(scheduledContent))
      {
        var slotTopper = scheduledContent.Content as SlotTopperContent;
        if (slotTopper != null)
        {
          var dialog = new SlotTopperRulesDialog(DataProvider);
          dialog.SlotTopperContent = slotTopper;
          dialog.ScheduledFormatTemplate = scheduledContent.FindParentTemplate();
          // The dialog starts from the current rules and the parent template; the rules are copied
          // back only when the user confirms.
          dialog.SlotTopperRules = scheduledContent.Rules;

          // Note: this code is similar to code in MainFormController.ShowScheduledContentPropsDialog; if you change one
          // you might need to change the other.
          using (var dlg = dialog)
          {
            if (DialogResult.OK.Equals(dlg.ShowDialog()))
            {
              scheduledContent.Rules = dlg.SlotTopperRules;
              CheckForPreviewRestart();
            }
          }
        }
      }
    }

    void ConditionsMenuItem_Click(object sender, EventArgs e)
    {
      var scheduledContent = (ScheduledContent)((ToolStripMenuItem)sender).Tag;
      if (Controller.CheckEditScheduledContent(scheduledContent))
      {
        // The WPF conditions view model edits the content's current condition, using the cloud
        // label settings from the controller.
        var viewModel = new ViewModels.Conditions.ConditionsViewModel(DataProvider, scheduledContent.Condition, scheduledContent,
          Controller.GetCloudLabelSettings(), null);
        var result = new ConditionsDialog(viewModel).ShowFromWinForms(this);

        // ShowFromWinForms returns a nullable bool, and only an explicit true applies the edited
        // condition.
        if (result.HasValue && result.Value)
        {
          scheduledContent.Condition = viewModel.Condition;
          CheckForPreviewRestart();
        }
      }
    }

    void UnscheduleMenuItem_Click(object sender, System.EventArgs e)
    {
      var scheduledContent = (ScheduledContent)((ToolStripMenuItem)sender).Tag;
      if (Controller.CheckEditScheduledContent(scheduledContent))
      {
        // Removing recurrences and interruptions changes what the timeline draws, so its rows are
        // invalidated before the preview check.
        Controller.RemoveRecurrencesAndInterruptions(scheduledContent);
        _timeline.InvalidateRows();
        CheckForPreviewRestart();
      }
    }

    void TransitionsMenuItem_Click(object sender, EventArgs e)
    {
      var scheduledContent = (ScheduledContent)((ToolStripMenuItem)sender).Tag;
      if (Controller.CheckEditScheduledContent(scheduledContent))
      {
        // Both transitions are loaded into the dialog, and both are replaced together on OK.
        var dialog = new TransitionsDialog
        {
          Text = "Transitions for " + scheduledContent.Name,
          InTransition = scheduledContent.InTransition,
          OutTransition = scheduledContent.OutTransition
        };

        // Note: this code is similar to code in MainFormController.ShowScheduledContentPropsDialog; if you change one
        // you might need to change the other.
        using (var dlg = dialog)
        {
          if (DialogResult.OK.Equals(dlg.ShowDialog()))
          {
            scheduledContent.InTransition = dlg.InTransition;
            scheduledContent.OutTransition = dlg.OutTransition;
            CheckForPreviewRestart();
          }
        }
      }
    }

    void ResourcesMenuItem_Click(object sender, EventArgs e)
    {
      // The preview is suspended first and restored last on every path, including levels that are
      // neither a Location nor a Machine, for which nothing else happens.
      var fontItem = SuspendPreview();
      var item = (ILevel)((ToolStripMenuItem)sender).Tag;

      // Important: do not use string comparisons to look for Location and Machine.

      if (item is Location _ || item is Machine)
      {
        // Resources are edited only when the controller allows editing this level's properties.
        if (Controller.CheckEditLevelProperties(item))
        {
          var ctx = ZalvaTro.Download.Context.PlayerContext.FromEntity(item, DataProvider);
          if (item is Location location)
          {
            var channelOrLocationResources = DialogHelper.ShowChannelResourcesListDialog(location, location.Name,
              DataProvider.Settings, ctx, location.Resources, this);
            // A null result from the dialog leaves the resources unchanged.
            if (channelOrLocationResources != null)
            {
              location.Resources = channelOrLocationResources;
            }
          }
          else
          {
            var machine = (Machine)item;
            // The machine's resources are read and written through a Channel-typed variable.
            Channel channel = machine;
            var channelOrLocationResources = DialogHelper.ShowChannelResourcesListDialog(machine, machine.Name,
              DataProvider.Settings, ctx, channel.Resources, this);
            if (channelOrLocationResources != null)
              channel.Resources = channelOrLocationResources;
          }
        }
      }
      RestorePreview(fontItem);
    }

    #endregion

    void TreeGridDragDropContextMenuPasteChild_Click(object sender, EventArgs e)
    {
      HandleDragDropContextMenuPasteClick(true);
    }

    void TreeGridDragDropContextMenuPasteSibling_Click(object sender, EventArgs e)
    {
      HandleDragDropContextMenuPasteClick(false);
    }

    void HandleDragDropContextMenuPasteClick(bool pasteAsChild)
    {
      // The drag-drop menu's Tag holds the source, destination and delete flag captured for the
      // drop. Only a Location dropped on a Location is handled; any other pair does nothing.
      var dragDropData = (TreeItemDragDropData)treeGridDragDropContextMenu.Tag;
      var source = dragDropData.Source;
      var dest = dragDropData.Dest;
      if (source is Location sourceLocation)
      {
        if (dest is Location destLocation)
        {
          // DeleteSource is passed through unchanged, and pasteAsChild chooses between pasting
          // under the destination and beside it.
          _treeGridCutCopyPasteController.PasteLocationToLocation(sourceLocation, destLocation,
                                                                  dragDropData.DeleteSource, pasteAsChild);

          if (pasteAsChild)
          {
            // Expand the parent node, as this seems like the most reasonable course of action.
            if (Controller.TreeMap.TryGetValue(new NodeInfo(destLocation), out var node) && node != null)
            {
              node.Expanded = true;
            }
          }
        }
      }

    }

    void TreeGridDragDropContextMenuCancel_Click(object sender, EventArgs e)
    {
      // Cancelling only hides the menu; no paste is made.
      treeGridDragDropContextMenu.Hide();
    }

    void HandleCut(ILevel sourceItem)
    {
      // Gathers the selected tree items of type ILevel for sourceItem. They are registered for
      // pasting, with the final true marking them as cut.
      var itemsToPasteToAdd = Controller.GetSelectedTreeGridItems<ILevel>(sourceItem, true);

      _treeGridCutCopyPasteController.SetLevelsToPaste(itemsToPasteToAdd, sourceItem, true);
    }
  }
}
