/*
 * Coordinates the shared content area of the main window between the preview, the template
 * designer, the network monitor and the timeline. It also builds the tree-grid right-click menu
 * entries for whichever level is selected. Preview start and stop events swap the toolbar button's
 * icon and text and refresh command enablement. CheckTimelineVisibility and ShowTimeline fall back
 * to the timeline when no other view occupies the area. Template designer mouse and drag events
 * map a point to a level, then through Controller.TreeMap to a tree node, so they reuse the tree
 * grid's drag, drop and right-click handling. Each Add...MenuItem method appends items to
 * treeGridContextMenu, tagged with whatever their click handler reads back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using static Logging;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared;
using ContentManager.UI.TreeGrid;
using ZalvaTro.Contracts;
using ZalvaTro.Deploy;
using Infragistics.Win;
using System.Windows.Forms;
using ContentManager.UI.Properties;
using System.ComponentModel.Design;
using ZalvaTro.UtilWpf.Dialogs;
using Deploy = ZalvaTro.Deploy;
using Infragistics.Win.UltraWinMaskedEdit;
using ContentManager.UI.Deployment;
using ContentManager.UI.Saving;
using ContentManager.UI.Preview;
using ContentManager.UI.Timelines;
using System.Drawing;
using ContentManager.UI.Wpf.Wayfinding;
using ContentManager.UI.PlayerStatus;
using System.Windows.Forms.Design;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.Wpf.Apps;
using IContainer = System.ComponentModel.IContainer;
using ContentManager.UI.Wpf;
using ContentManager.UI.ViewModels.WebSigns;
using ContentManager.UI.Wpf.WebSigns;
using ContentManager.UI.Templates;
using ContentManager.UI.Schedules;
using System.Reflection;
using System.Linq;

namespace ContentManager.UI
{
  public partial class MainForm : Form, IDialogParent
	{
		/// <summary>
		/// Sets the text and enabled state of the Preview menu item. Null arguments are resolved
		/// from the current tree selection and LevelManager, so callers that already know them can
		/// pass them and skip the lookup. While previewing, the item always reads Stop Preview and
		/// stays enabled, whatever is selected. Example: a previewable Playlist gives "&amp;Preview
		/// Playlist", and a previewable Machine gives "&amp;Preview Channel".
		/// </summary>
		private void SetPreviewMenuItemState(ILevel level = null, bool? canPreview = null)
		{
			string previewMenuItemText = "&Preview";
			if (IsPreviewing)
			{
				previewMenuItemText = "&Stop Preview";
				this.previewMenuItem.Enabled = true;
				this.previewCacheMenuItem.Enabled = true;
			}
			else
			{
				if (level == null)
				{
          level = Controller.SelectedTreeGridNodeAsLevel();
				}
				if (!canPreview.HasValue)
				{
          canPreview = LevelManager.CanPreviewForLevel(level);
				}
				if (canPreview.Value)
				{
					// ScheduledSignApp is tested before ScheduledContent because later in this
					// file a sign app is also treated as scheduled content. Reversing the order
					// would label apps as Template.
					if (level is ScheduledSignApp)
					{
						previewMenuItemText = previewMenuItemText + " App";
					}
					else if (level is ScheduledContent)
					{
						previewMenuItemText = previewMenuItemText + " Template";
					}
					else if (level is Machine)
					{
						previewMenuItemText = previewMenuItemText + " Channel";
					}
					else if (level is Playlist)
					{
						previewMenuItemText = previewMenuItemText + " Playlist";
					}
					else if (level is Channel)
					{
						previewMenuItemText = previewMenuItemText + " Takeover";
					}
				}
				// When the level cannot be previewed, the text stays a plain "&Preview" and both
				// preview items are disabled.
				this.previewMenuItem.Enabled = canPreview.Value;
				this.previewCacheMenuItem.Enabled = canPreview.Value;
			}
			this.previewMenuItem.Text = previewMenuItemText;
		}

		private void PreviewControl_PreviewStopped(object sender, EventArgs e)
		{
      // Restores the play state of the toolbar button, then re-evaluates the designer and menus
      // for whatever is selected now.
      _previewButton.Image = Resources.PlayIcon;
			_previewButton.Text = "Preview";

			ILevel selected = Controller.SelectedTreeGridNodeAsLevel();
			CheckDesignerStatusForLevel(selected);

			// Nulls make SetPreviewMenuItemState re-read the selection, because the level that was
			// previewed may no longer be the selected one.
			SetPreviewMenuItemState(null, null);

      CheckPreviewCommands();
    }

		private void PreviewControl_PreviewStarted(object sender, EventArgs e)
		{
      // If we're not displaying a preview frm, then we need to take over the main window.
      if (!_previewControl.WantPreviewForm)
      {
        _timeline.Visible = false;
        StopTemplateDesigner();
        StopNetworkMonitor();
      }
   
      // The button becomes a stop control in both the docked and the separate-form case; only the
      // takeover of the main area above depends on WantPreviewForm.
      _previewButton.Image = Resources.StopIcon;
			_previewButton.Text = "Stop";

      CheckPreviewCommands();
		}

    private void PreviewControl_PreviewDetached(object sender, EventArgs e)
    {
			// Only re-checks the timeline; the preview no longer holds the main area, so the
			// timeline may need to fill it again.
			CheckTimelineVisibility();
		}

    private void PreviewControl_PreviewAttached(object sender, EventArgs e)
    {
      // The designer and the monitor are stopped before the visibility check so they no longer
      // count as occupying the area.
      StopTemplateDesigner();
      StopNetworkMonitor();
      CheckTimelineVisibility();
     
    }

		private void PreviewControl_EffectiveLocalTimeChanged(object sender, EventArgs e)
		{
			// Both the timeline and its scale are repainted so their marks follow the new
			// effective time. CheckForPreviewRestart then decides whether the running preview must
			// start again.
			_timeline.Invalidate();
			_timeline.TimelineScaleControl.Invalidate();
			CheckForPreviewRestart();
		}

		private void StartPreview(ILevel level)
		{
			Logger.Debug("Starting preview.");
			// The preview control receives the form's DataProvider along with the level. The
			// checks that follow read IsPreviewing and view visibility, so they must run after
			// this call.
			_previewControl.StartPreview(level, this.DataProvider);
			ExecutePostPreviewChecks();
		}

		/// <summary>
		/// Refreshes everything that depends on preview or designer state: the design button, the
		/// tools menu, the timeline, and the preview menu text.
		/// </summary>
		private void ExecutePostPreviewChecks()
		{
			CheckDesignCommands();
			CheckPreviewCommands();
			CheckTimelineVisibility();
			SetPreviewMenuItemState(null, null);
		}

		private void CheckPreviewCommands()
		{
			// Send Reader Id is only usable while a preview is running.
			this.toolsSendReaderIdMenuItem.Enabled = IsPreviewing;			
		}

		private void CheckDesignCommands()
		{
			// The design button is disabled while the template designer is already viewing.
			_designButton.Enabled = _templateDesignerControl.IsViewing == false;
		}

		/// <summary>
		/// Pairs with RestorePreview: the returned level is what a caller hands back later. A null
		/// return means nothing was previewed, and the timeline is left untouched.
		/// </summary>
		public ILevel SuspendPreview()
		{
			ILevel lastPreviewedLevel = LastPreviewedLevel;
			if (lastPreviewedLevel != null)
			{
				StopPreview();
				ShowTimeline();
			}
			return lastPreviewedLevel;
		}

		public void RestorePreview(ILevel lastPreviewedLevel)
		{
			// Null is accepted so the result of SuspendPreview can be passed through unchecked.
			if (lastPreviewedLevel != null)
			{
				StartPreview(lastPreviewedLevel); 
			}
		}

		private void StopPreview(bool onlyIfDocked = false)
		{
			Logger.Debug("Stopping preview.");
			// onlyIfDocked is forwarded unchanged; StopPreview's own default is false, so a plain
			// call passes false.
			_previewControl.StopPreview(onlyIfDocked);
		}

		private void StopTemplateDesigner()
		{
			_templateDesignerControl.StopViewer();
		}

		private void TemplateDesigner_DesignerUserStopped(object sender, EventArgs e)
		{
			// After the user stops the designer, the timeline may reclaim the area and the design
			// button becomes enabled again.
			CheckTimelineVisibility();
			CheckDesignCommands();
		}

    private void TemplateDesigner_MouseDown(object sender, MouseEventArgs e)
    {
      // Only templates and template regions can start a drag. A level that is not
      // ScheduledContent, or that has no node in TreeMap, is ignored.
      ScheduledContent templateOrTemplateRegion = _templateDesignerControl.LevelFromLocation(e) as ScheduledContent;
      if (templateOrTemplateRegion != null && Controller.TreeMap.TryGetValue(new NodeInfo(templateOrTemplateRegion), out ITreeGridNode node)
        && node != null)
      {
        // The drag is registered as a copy with the matching tree node, so the drop target sees
        // the same data as a drag that starts in the tree grid.
        _nodeDragDropHandler.RegisterMouseDown(e, node, DragDropEffects.Copy, _templateDesignerControl);
      }
    }

    private void TemplateDesigner_MouseClick(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        // Any level under the pointer, not only ScheduledContent, gets the same context menu as in
        // the tree, with the designer as the owning control.
        ILevel templateOrTemplateRegion = _templateDesignerControl.LevelFromLocation(e);
        if (templateOrTemplateRegion != null)
        {
          OnNetworkItemRightClick(templateOrTemplateRegion, e, _templateDesignerControl);
        }
      }
    }

    private void TemplateDesigner_DragOver(object sender, DragEventArgs e)
    {
      // The level under the cursor is turned into its tree node, so the shared handler applies the
      // tree's drop rules. Points with no level or node leave the drag effect unchanged.
      ILevel level = _templateDesignerControl.LevelFromLocation(e);
			if (level != null && Controller.TreeMap.TryGetValue(new NodeInfo(level), out ITreeGridNode node)
				&& node != null)
			{
				TreeGridOrRegionViewerDragOver(e, node);
			}
    }

		private void TemplateDesigner_DragDrop(object sender, DragEventArgs e)
		{
      ILevel level = _templateDesignerControl.LevelFromLocation(e);
      if (level != null && Controller.TreeMap.TryGetValue(new NodeInfo(level), out ITreeGridNode node)
				&& node != null)
			{
        // The drop goes ahead only when the dragged data carries a tree node. Source and target
        // are both converted back to levels for the shared drop handler.
        ITreeGridNode draggedNode = GetNodeFromData(e.Data);
        if (draggedNode != null)
        {
          ILevel sourceLevel = Controller.LevelFromNode(draggedNode);
          ILevel destLevel = Controller.LevelFromNode(node);
          TreeGridOrRegionViewerDragDrop(sourceLevel, destLevel, node);
        }
      }
		}

		private void NetMonitorHost_CloseRequested(object sender, EventArgs e)
		{
			// When the monitor closes itself, the timeline takes the area if nothing else is
			// showing.
			StopNetworkMonitor();
			CheckTimelineVisibility();
		}

		private void StopNetworkMonitor()
		{
      _netMonitorHost.Stop(_monitorContainer);
      // Hiding the container matters because CheckTimelineVisibility treats a visible container as
      // occupying the area.
      _monitorContainer.Visible = false;
    }

		private void CheckTimelineVisibility()
		{
      // The timeline is shown only when the designer and the monitor are hidden and the preview is
      // either hidden or shown in its own form. Example: preview in a separate form, designer and
      // monitor hidden, so the timeline is shown.
      if (!_templateDesignerControl.Visible && !_monitorContainer.Visible &&
        (_previewControl.PreviewFormVisible || !_previewControl.Visible))
			{
				ShowTimeline();
			}
		}

		private void ShowTimeline()
		{
			// Hides every other view first, so the timeline is the only control filling the area.
			_previewControl.Visible = false;
			_templateDesignerControl.Visible = false;
      _monitorContainer.Visible = false;
      _timeline.Visible = true;
			_timeline.Dock = DockStyle.Fill;
		}

		private void AddPropertiesMenuItem(ILevel level)
		{
			// Properties is offered only for Company, Location, Channel and Playlist. The Tag
			// carries the level to the click handler.
			if (level is Company || level is Location || level is Channel || level is Playlist)
			{
        ToolStripMenuItem item = new ToolStripMenuItem("P&roperties")
        {
          Tag = level
        };
        item.Click += PropertiesMenuItem_Click;
        treeGridContextMenu.Items.Add(item);
      }
		}

		private void AddInspectMenuItem(ILevel level)
		{
			// Inspect appears only for administrators.
			if (DataProvider.IsAdministrator)
			{
        ToolStripMenuItem item = new ToolStripMenuItem("I&nspect")
        {
          Tag = level
        };
        item.Click += InspectMenuItem_Click;
        treeGridContextMenu.Items.Add(item);
      }
		}

		private void AddPublishWebUrlMenuItem(ExternallyReferencedLevel level)
		{
			// The level is expected to be a Location or a Channel; for a channel, the
			// create-player permission is checked against its location.
			Location loc = level as Location;
			if (loc == null)
			{
				loc = ((Channel)level).Location;
			}

			// Administrators always get the item; other users need both permission to create a
			// player at the location and permission to deploy the level.
			if (this.DataProvider.IsAdministrator ||
					(PermissionsManager.CanCreatePlayer(this.DataProvider.User, loc, this.DataProvider)
					&& PermissionsManager.CanDeploy(this.DataProvider.User, level, this.DataProvider)))
			{
			  // While impersonating, the item is still shown but disabled.
			  ToolStripMenuItem item = new ToolStripMenuItem("Edit Published Si&gns") 
				{
					Enabled = this.DataProvider.IsImpersonating == false,
                    Tag = level
				};
				item.Click += PublishWebUrlMenuItem_Click;
				treeGridContextMenu.Items.Add(item);
			}
		}

		/// <summary>
		/// The handler runs a deployment check and requires a web player URL. It then edits signs
		/// in a WPF dialog backed by a fresh pending change manager. On OK it stores the signs and
		/// processes pending changes, and it always unhooks the manager at the end. It is async
		/// void because it is an event handler.
		/// </summary>
		private async void PublishWebUrlMenuItem_Click(object sender, EventArgs e)
		{
        ToolStripMenuItem item = (ToolStripMenuItem)sender;
        ILevel level = (ILevel)item.Tag;
        IDeploymentController deploymentController =
        Controller.CreateDeploymentController(new DeploymentDialogDispatcher(this, DeploymentMode.SignPublish), true);
        if (deploymentController.CheckDeploy(level))
        {
			if(string.IsNullOrWhiteSpace(this.DataProvider?.Settings?.WebPlayerUrl))
			{
				MessageBox.Show(this, "Please ensure that the settings contain a URL for the Content Player for Web application.", "Missing URL for Content Player for Web", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{


				PendingChangeManager pcm = CreatePendingChangeManager();


				PublishedWebUrlsViewModel model = new PublishedWebUrlsViewModel(level, this.DataProvider, pcm, Controller, new Settings.CmSettingsFactory().CreateCloudAuthSettings(), new WpfImageDimensionsProvider());
				model.NameLinkClicked += Dialog_NameLinkClicked;
				PublishedWebUrls dialog = new PublishedWebUrls(model, new Settings.UserSettings(), Controller, new LiveData.ListBehaviorControlFactory());
				bool? okPressed = dialog.ShowFromWinForms(this);
				// The dialog result is nullable; only an explicit true counts as confirmation,
				// while false or null discards the edits.
				if (okPressed.HasValue && okPressed.Value)
				{
					ObservableCollection<WebSignListItem> newWebSigns = model.WebSigns;
					// The observable collection is copied into a plain list before being handed to
					// StoreWebSigns.
					List<WebSignListItem> editedWebSigns = new List<WebSignListItem>(newWebSigns.Count);
					editedWebSigns.AddRange(newWebSigns);
					StoreWebSigns(editedWebSigns, model.UnlistedWebSigns);
					await HandlePendingChanges(null);
				}
				// Runs after the awaited pending changes finish, and also when the dialog was
				// cancelled, so the manager's handlers are always removed.
				UnhookPendingChangeManager(pcm);
			}
        }
    }

		private PendingChangeManager CreatePendingChangeManager()
		{
			// Every handler attached here has a matching removal in UnhookPendingChangeManager;
			// adding one here without removing it there leaves the form subscribed.
			PendingChangeManager pcm = new PendingChangeManager(DataProvider, TreeImages, this, RefreshDataAndViews, RefreshViews);
			pcm.ShowStatusRequested += Controller_ShowStatusRequested;
			pcm.ClearNewHighlightingRequested += Controller.ClearNewHighlighting;
			pcm.RefreshFindDialogRequested += RefreshFindDialog;
      pcm.ShowErrorMessageRequested += PendingChangeManager_ShowErrorMessage;
			return pcm;
		}

		private void UnhookPendingChangeManager(PendingChangeManager pcm)
		{
      pcm.ShowStatusRequested -= Controller_ShowStatusRequested;
      pcm.ClearNewHighlightingRequested -= Controller.ClearNewHighlighting;
      pcm.RefreshFindDialogRequested -= RefreshFindDialog;
      pcm.ShowErrorMessageRequested -= PendingChangeManager_ShowErrorMessage;
    }

		/// <summary>
		/// Reconciles the company's web signs with the dialog result. Every current sign starts as
		/// a removal candidate, and unlisted signs are dropped from that set. For example, company
		/// {A,B,C}, unlisted [C], and edited items A (unchanged) and B' (original B). Candidates go
		/// from {A,B,C} to {A,B}. A is found, so it stays. B' is not found, so B is removed and B'
		/// is queued. The result is {A,C,B'}.
		/// </summary>
		private void StoreWebSigns(List<WebSignListItem> editedWebSigns, List<WebSign> unchangedWebSigns)
		{
			List<WebSign> removedWebSigns = this.DataProvider.Company.WebSigns.ToList();
			List<WebSign> newWebSigns = new List<WebSign>();
			foreach(WebSign unchangedWebSign in unchangedWebSigns)
			{
				removedWebSigns.Remove(unchangedWebSign);
			}
			foreach (WebSignListItem editedWebSign in editedWebSigns)
			{
				// A sign not among the candidates is new or an edited copy; a sign among them is
				// an existing company sign the user kept.
				if (!removedWebSigns.Contains(editedWebSign.WebSign))
				{
					// The original is removed at once, and dropped from the candidates, so it is
					// not removed a second time in the final loop.
					if (!editedWebSign.WebSign.Equals(editedWebSign.OriginalWebSign) && removedWebSigns.Contains(editedWebSign.OriginalWebSign))
					{
						this.DataProvider.Company.RemoveWebSign(editedWebSign.OriginalWebSign);
                        removedWebSigns.Remove(editedWebSign.OriginalWebSign);
                    }
					newWebSigns.Add(editedWebSign.WebSign);
				}
				else
				{
					removedWebSigns.Remove(editedWebSign.WebSign);
				}
			}
			// Whatever is still a candidate was deleted in the dialog. Removals run before
			// additions.
			foreach (WebSign removedWebSign in removedWebSigns)
			{
				this.DataProvider.Company.RemoveWebSign(removedWebSign);
			}
			foreach (WebSign newWebSign in newWebSigns)
			{
				this.DataProvider.Company.AddWebSign(newWebSign);
			}
		}

		private void AddAppConfigurationMenuItem(ILevel level)
		{
			// App configurations need a channel with a playlist. The workflow entry is added only
			// when the workflow setting is on.
			if (level is Channel c && c.Playlist != null)
			{
				ToolStripMenuItem item = new ToolStripMenuItem("&App Configurations")
				{
					Tag = level
				};

				item.Click += ChannelScheduledAppConfigurationsMenuItem_Click;
				treeGridContextMenu.Items.Add(item);

				if (this.DataProvider.Settings.WorkflowEnabled)
				{
					ToolStripMenuItem item2 = new ToolStripMenuItem("App &Workflow")
					{
						Tag = level
					};

					item2.Click += ChannelScheduledAppWorkflowMenuItem_Click;
					treeGridContextMenu.Items.Add(item2);
				}
			}
		}

		private void AddVariablesAndResourcesMenuItems(ILevel level)
		{
			// Variables apply to Company, Location and Channel, Resources to Company, Location and
			// Machine. A check mark means the level already has some entries. The casts rely on
			// these level types implementing the provider interfaces.
			if (level is Company || level is Location || level is Channel)
			{
        ToolStripMenuItem item1 = new ToolStripMenuItem("&Variables")
        {
          Tag = level
        };
        IVariablesProvider varProvider = (IVariablesProvider)level;
				item1.Checked = varProvider.Variables != null && varProvider.Variables.Any();
				item1.Click += VariablesMenuItem_Click;
				treeGridContextMenu.Items.Add(item1);
			}

			if (level is Company || level is Location || level is Machine)
			{
        ToolStripMenuItem item2 = new ToolStripMenuItem("Resour&ces")
        {
          Tag = level
        };
        IResourcesProvider resProvider = (IResourcesProvider)level;
				item2.Click += ResourcesMenuItem_Click;
				item2.Checked = resProvider.Resources != null && resProvider.Resources.Any();
				treeGridContextMenu.Items.Add(item2);
			}

			// Machines also get triggers and a read-only Variables Viewer entry.
			if (level is Machine)
			{
				AddTriggersMenuItem(level);
     
        ToolStripMenuItem item3 = new ToolStripMenuItem("Varia&bles Viewer")
        {
          Tag = level
        };
        item3.Click += VariablesReportMenuItem_Click;
        treeGridContextMenu.Items.Add(item3);
			}
		}

		private void AddGoToStartDateMenuItem(IScheduled schedule)
		{
			// Finds the earliest start over all recurrences, using the start date alone for
			// all-day recurrences and adding StartTime otherwise. Example: one recurrence on day 3
			// at 09:00 and one all-day on day 1 gives day 1 at midnight. With no recurrences,
			// fireOption stays false and no item is added.
			DateTime startTime = DateTime.MaxValue; 
			bool fireOption = false;
			foreach (Recurrence recurrence in schedule.Recurrences)
			{
				DateTime recurrenceStart = recurrence.Range.StartDate;
				if (!recurrence.IsAllDay)
				{
					recurrenceStart += recurrence.StartTime;
				}
				if (recurrenceStart < startTime)
				{
					startTime = recurrenceStart;
					fireOption = true;
				}
			}

			if (fireOption)
			{
        ToolStripMenuItem item = new ToolStripMenuItem("&Go To Start Date")
        {
          Tag = startTime
        };
        item.Click += TreeItemGoToStartDateClick;
        treeGridContextMenu.Items.Add(item);
      }
		}

		/// <summary>
		/// Walks every occurrence from the range start and keeps the latest end. An eternal range
		/// has no end and returns MinValue, which AddGoToEndDateMenuItem never treats as later than
		/// its starting value.
		/// </summary>
		private static DateTime EndDateOfRecurrence(Recurrence r)
		{
			DateTime latest = DateTime.MinValue;
			if (!(r.Range is EternalRange))
			{
				r.IterateDates(r.Range.StartDate, DateTime.MaxValue, (startDate, endDate) =>
				{
					if (endDate > latest)
					{
						latest = endDate;
					}
				});
			}
			return latest;
		}

    private void AddGoToEndDateMenuItem(IScheduled schedule)
    {
      if (schedule.Recurrences.Any())
      {
        bool fireOption = false;
        DateTime latestEnd = DateTime.MinValue;
        foreach (Recurrence recurrence in schedule.Recurrences)
        {
          // A recurrence contributes only if its end is later than every one seen so far. If every
          // recurrence is eternal, fireOption stays false and no item is added.
          DateTime endofRecurrence = EndDateOfRecurrence(recurrence);

          if (endofRecurrence > latestEnd)
          {
            latestEnd = endofRecurrence;
            fireOption = true;
          }
        }
        if (fireOption)
        {
          // The date is shown in the label, and the same value is carried in the Tag for the click
          // handler.
          ToolStripMenuItem item = new ToolStripMenuItem("G&o To End Date (" + latestEnd.ToShortDateString() + ")")
          {
            Tag = latestEnd
          };
          item.Click += TreeItemGoToEndDateClick;
          treeGridContextMenu.Items.Add(item);
        }
      }
    }

    private void AddScheduledContentMenuItems(ILevel level)
    {
      ScheduledContent scheduledContent = level as ScheduledContent;
      // Levels that are not scheduled content get none of these items.
      if (scheduledContent == null)
      {
        return;
      }

      IEnumerable<Recurrence> recurrences;
      if (scheduledContent is ScheduledFormatTemplateRegion scheduledRegion)
      {
				// A region that inherits its recurrences passes null instead of its own list to
				// the recurrence menu builder.
				if (scheduledRegion.InheritRecurrences)
				{
					recurrences = null;
				}
				else
				{
					recurrences = scheduledContent.Recurrences;
				}
      }
      else
      {
        recurrences = scheduledContent.Recurrences;
      }
      RecurrenceControl.AddRecurrenceMenuItems<ToolStripMenuItem>(treeGridContextMenu, TreeGridContextMenu_NewRecurrenceClick, recurrences, TreeGridContextMenu_EditRecurrenceClick);

      AddTriggersMenuItem(level);

      // Conditions are offered for every kind of scheduled content except template regions.
      if (!(scheduledContent is ScheduledFormatTemplateRegion))
      {
        ToolStripMenuItem conditionsItem = new ToolStripMenuItem("&Conditions")
        {
          Checked = scheduledContent.Condition != null,
          Tag = scheduledContent
        };
        conditionsItem.Click += ConditionsMenuItem_Click;
        treeGridContextMenu.Items.Add(conditionsItem);
      }
      // Unschedule appears only when there is something to clear, that is, at least one recurrence
      // or interruption.
      if (scheduledContent.Recurrences.Any() || scheduledContent.Interruptions.Any())
      {
        ToolStripMenuItem unscheduleItem = new ToolStripMenuItem("&Unschedule")
        {
          Tag = scheduledContent
        };
        unscheduleItem.Click += UnscheduleMenuItem_Click;
        treeGridContextMenu.Items.Add(unscheduleItem);
      }
      ToolStripMenuItem transitionsItem = new ToolStripMenuItem("&Transitions")
      {
        Tag = scheduledContent,
        Checked = scheduledContent.InTransition != null || scheduledContent.OutTransition != null
      };
      transitionsItem.Click += TransitionsMenuItem_Click;
      treeGridContextMenu.Items.Add(transitionsItem);
      ToolStripMenuItem variablesItem = new ToolStripMenuItem("&Variables")
      {
        Tag = scheduledContent,
        Checked = scheduledContent.Variables != null && scheduledContent.Variables.Any()
      };
      variablesItem.Click += SchedContentVariablesMenuItem_Click;
      treeGridContextMenu.Items.Add(variablesItem);

      // Interruptions are offered for every kind of scheduled content except template regions.
      // Existing interruptions each get a submenu entry labelled by ToString, with the
      // interruption in the Tag.
      if (!(level is ScheduledFormatTemplateRegion))
      {
        ToolStripMenuItem newInterruptionItem = new ToolStripMenuItem("Ne&w Interruption...");
        newInterruptionItem.Click += TreeGridContextMenu_NewInterruptionClick;
        treeGridContextMenu.Items.Add(newInterruptionItem);

        if (scheduledContent.Interruptions.Any())
        {
          ToolStripMenuItem existingItem = new ToolStripMenuItem("E&xisting Interruptions");
          treeGridContextMenu.Items.Add(existingItem);
          foreach (Interruption interruption in scheduledContent.Interruptions)
          {
            ToolStripMenuItem interruptItem = new ToolStripMenuItem(interruption.ToString())
            {
              Tag = interruption
            };
            interruptItem.Click += TreeGridContextMenu_EditInterruptionClick;
            existingItem.DropDownItems.Add(interruptItem);
          }
        }
      }

      if (scheduledContent is ScheduledSignApp schSignApp)
      {
        // Configure is always listed for apps but disabled when the app is not configurable.
        // Workflow entries follow.
        ToolStripMenuItem configureItem = new ToolStripMenuItem("Con&figure")
        {
          Tag = scheduledContent,
          Enabled = schSignApp.App.IsConfigurable
        };
        configureItem.Click += SchedAppConfigureMenuItem_Click;
        treeGridContextMenu.Items.Add(configureItem);

				AddScheduledAppWorkflowMenuItems((ScheduledSignApp)scheduledContent);
			}
    }

		private void AddScheduledAppWorkflowMenuItems(ScheduledSignApp schSignApp)
		{
			// Nothing is added unless workflow is enabled and the app is configurable.
			bool workflowEnabled = this.DataProvider.Settings.WorkflowEnabled;

			IWorkflowItem workflowItem = schSignApp.Configuration;

			if (workflowEnabled && schSignApp.App.IsConfigurable)
			{
				if (Controller.CanViewProperties(schSignApp.Configuration))
				{
					ToolStripMenuItem viewConfigurationItem = new ToolStripMenuItem()
					{
						Text = "&View Configuration",
						Tag = schSignApp
					};
					viewConfigurationItem.Click += SchedAppViewConfigurationMenuItem_Click;
					treeGridContextMenu.Items.Add(viewConfigurationItem);
				}

				// The Workflow parent is added whenever the check above passes, even if none of
				// the actions below does. Each child action is added only if Controller permits it
				// for this configuration.
				ToolStripMenuItem workflowMenuItem = new ToolStripMenuItem()
				{
					Text = "&Workflow"
				};
				treeGridContextMenu.Items.Add(workflowMenuItem);

				if (Controller.CanRequestApproval(workflowItem))
				{
					AddScheduledAppWorkflowMenuItem(workflowItem, workflowMenuItem, SchedAppRequestApproval_Click, "&Request Approval...");
				}
				if (Controller.CanApproveOrReject(workflowItem))
				{
					AddScheduledAppWorkflowMenuItem(workflowItem, workflowMenuItem, SchedAppApproveReject_Click, "&Approve/Reject...");
				}
				if (Controller.CanCancelApprovalRequest(workflowItem))
				{
					AddScheduledAppWorkflowMenuItem(workflowItem, workflowMenuItem, SchedAppCancelApprovalRequest_Click, "&Cancel Approval Request...");
				}
				if (Controller.CanSelfApprove(workflowItem))
				{
					AddScheduledAppWorkflowMenuItem(workflowItem, workflowMenuItem, SchedAppSelfApprove_Click, "&Self Approve");
				}
				if(Controller.CanRevertToApproved(workflowItem))
				{
					AddScheduledAppWorkflowMenuItem(workflowItem, workflowMenuItem, SchedAppRevertToApproved_Click, "Re&vert to Approved");
				}
				if (Controller.CanViewWorkflowHistory(workflowItem))
				{
					AddScheduledAppWorkflowMenuItem(workflowItem, workflowMenuItem, SchedAppWorkflowHistory_Click, "Workflow &History");
				}
			}
		}
	}
}
