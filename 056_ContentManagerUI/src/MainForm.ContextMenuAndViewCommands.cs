/*
 * Builds and handles the tree-grid context menu and the main window's preview, designer, monitor,
 * pane and Tools commands. A right click on the tree grid hit-tests the node, maps it to a level,
 * clears the shared context menu and stores the level in the menu's Tag. It then fills the menu
 * with a full set of items for a single selection, or only cut/copy/paste/delete for several. Each
 * menu item carries its own target in its Tag (a level, recurrence, interruption, date, service or
 * plugin tuple), and its click handler casts it back, so the stored type must match the handler.
 * Schedule edits pass a controller permission check first, and successful dialogs are followed by
 * a timeline refresh and a preview restart check.
 */
using ContentManager.DataModel;
using ContentManager.UI.Commands;
using ContentManager.UI.Plugins;
using ContentManager.UI.Properties;
using ContentManager.UI.Saving;
using ContentManager.UI.Schedules;
using ContentManager.UI.Shared;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Wpf.Opening;
using ZalvaTro.ManagerContracts.Contents;
using ZalvaTro.ManagerContracts.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI
{
	public partial class MainForm : Form, Wpf.IDialogParent
	{
		/// <summary>
		/// Appends one item per company command the plugin helper returns, and adds nothing when it
		/// returns none. The separator is added only when the menu already has items, so the plugin
		/// group never begins with a separator.
		/// </summary>
		private void AddPluginMenuItemsForCompany(Company company)
		{
			PluginCompany pc = new PluginCompany(company);
			PluginUiHelper puih = new PluginUiHelper(_pluginManager);
			List<Tuple<INetworkTreePlugin, PluginCompany, CommandInfo>> tt = puih.CompanyCommandInfos(pc);
			if (tt.Count > 0)
			{
				if (treeGridContextMenu.Items.Count > 0)
				{
					treeGridContextMenu.Items.Add(new ToolStripSeparator());
				}

				foreach (Tuple<INetworkTreePlugin, PluginCompany, CommandInfo> t in tt)
				{
					// The whole tuple of plugin, company wrapper and command goes into the Tag, so
					// the static click handler can run the command without reading any form state.
					ToolStripMenuItem tsmi = new ToolStripMenuItem(t.Item3.Caption) { Tag = t };
					tsmi.Click += TreeItemPluginCompanyCommandClick;
					treeGridContextMenu.Items.Add(tsmi);
				}
			}
		}

		/// <summary>
		/// Unpacks the tuple from the clicked item's Tag and hands the wrapped company and the
		/// command back to the plugin that supplied them.
		/// </summary>
		private static void TreeItemPluginCompanyCommandClick(object sender, EventArgs e)
		{
			ToolStripMenuItem b = (ToolStripMenuItem)sender;
			var t = (Tuple<INetworkTreePlugin, PluginCompany, CommandInfo>)b.Tag;
			INetworkTreePlugin plugin = t.Item1;
			ICompany company = t.Item2;
			CommandInfo command = t.Item3;
			plugin.ExecuteCompanyCommand(company, command);
		}

		private void AddViewMenuItem(ILevel level)
		{
			// Only scheduled content whose content is a feed gets a View item; every other level
			// adds nothing here.
			if (level is ScheduledContent sc && sc.Content is ContentFeedContent)
			{
				ToolStripMenuItem menu = new ToolStripMenuItem("&View") { Tag = level };
				menu.Click += View_Click;
				treeGridContextMenu.Items.Add(menu);
			}
		}

		/// <summary>
		/// Views whatever the content grid currently has selected, passing the clicked menu item as
		/// the sender.
		/// </summary>
		private void View_Click(object sender, System.EventArgs e) => _repositoryMediator.ViewContentList(sender, _contentGridControl.SelectedContent);

		private void TreeItemDeleteClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem b = (ToolStripMenuItem)sender;
			ILevel level = (ILevel)b.Tag;

			DeleteTreeItems(level);
		}

		/// <summary>
		/// Autosave stays paused for the whole delete, including the confirmation dialog, and the
		/// finally block resumes it even if a step throws. The items to delete are resolved from
		/// the clicked level, and the controller can veto them before any prompt is shown.
		/// </summary>
		private void DeleteTreeItems(ILevel level, bool forContextMenu = true)
		{
			MainFormController controller = Controller;
			try
			{
				Autosave.Pause();
				IList<ILevel> levelList = Controller.GetSelectedTreeGridItems(level, forContextMenu);
				if (levelList != null && levelList.Any() && controller.CheckDeleteTreeItems(levelList))
				{
					int itemCount = levelList.Count;
					string firstLevelName = LevelManager.NameForLevel(levelList.First(), DataProvider);
					// For example, one item named Lobby gives "delete the item 'Lobby'", while
					// three selected items give "delete these 3 items".
					string warning = itemCount == 1 ? $"Are you sure you want to delete the item '{firstLevelName}'?" : $"Are you sure you want to delete these {itemCount} items?";
					// If any selected channel has subscriptions, the subscription warning replaces
					// the count message entirely.
					if (levelList.Any(x => x is Channel ch && DataProvider.FindSubscriptions(ch).Count > 0))
					{
						warning = "One or more channels contains subscriptions." + Environment.NewLine +
							"Deleting theses channels will cancel the subscriptions." + Environment.NewLine + Environment.NewLine +
							"Are you sure you want to continue?";
					}

					// A prompt is shown for several items, for a channel, or for a company item
					// that has child nodes; a single plain item is deleted with no prompt. The
					// channel and company-item tests look at the clicked level rather than the
					// list. The default button is No, so pressing Enter does not delete.
					if (itemCount > 1 || level is Channel || (level is ICompanyItem && level.Nodes.Any()))
					{
						if (DialogResult.Yes.Equals(MessageBox.Show(warning, "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)))
						{
							controller.DeleteTreeItems(levelList);
						}
					}
					else
					{
						controller.DeleteTreeItems(levelList);
					}
				}
			}
			finally
			{
				Autosave.Resume();
			}
		}

		/// <summary>
		/// Populates and shows the context menu for a network or preview grid item.
		/// </summary>
		/// <param name="level">The item to provide the context menu.</param>
		/// <param name="e">The network or preview grid mouse event.</param>
		/// <param name="source">The control that was clicked.</param>
		private void OnNetworkItemRightClick(ILevel level, MouseEventArgs e, Control source)
		{
			// The menu is shared and rebuilt on every right click. Its Tag is read later by the
			// recurrence and interruption handlers, so it must be set before those items can be
			// clicked.
			treeGridContextMenu.Items.Clear();
			treeGridContextMenu.Tag = level;
			if (Controller.GetSelectedTreeGridItems(level).Count == 1)
			{
				PopulateNetworkGridContextMenuSingle(level);
			}
			else
			{
				PopulateNetworkGridContextMenuMultiple(level);
			}

			// The menu appears only if something was added, at the click point converted from the
			// source control's coordinates to screen coordinates.
			if (treeGridContextMenu.Items.Count > 0)
			{
				treeGridContextMenu.Show(source.PointToScreen(e.Location));
			}
		}

		/// <summary>
		/// Populate context menu for a single item.
		/// </summary>
		/// <param name="level"></param>
		private void PopulateNetworkGridContextMenuSingle(ILevel level)
		{
			// The menu shows items in the order of these calls, so reordering the calls reorders
			// the menu.
			AddTreeItemCreationMenuItem(level);
			AddPropertiesMenuItem(level);
			AddDeployMenuItem(level);

			// The cast assumes both locations and non-cloud-app channels are externally referenced
			// levels.
			if (level is Location _ || (level is Channel channel && !channel.IsCloudApp))
			{
				AddPublishWebUrlMenuItem((ExternallyReferencedLevel)level);
			}

			if (level is Machine m)
			{
				AddDeployToDiskMenuItem(m);
				AddInspectMenuItem(level);
			}

			AddSendCommandMenuItem(level);

			// The go-to-date items are added only while the timeline is visible, because their
			// handlers move the timeline scale.
			if (level is IScheduled scheduled && _timeline.Visible)
			{
				AddGoToStartDateMenuItem(scheduled);
				AddGoToEndDateMenuItem(scheduled);
			}

			AddScheduledContentMenuItems(level);
			AddEditSourceMenuItem(level);
			AddDownloadMenuItem(level);
			AddRulesMenuItem(level);
			AddImportMenuItem(level);
			AddExportSignMenuItem(level);
			AddPublishAppMenuItem(level);
			AddVariablesAndResourcesMenuItems(level);
			AddAppConfigurationMenuItem(level);
			AddHistoryMenuItem(level);
			AddViewMenuItem(level);

			// Deletability is computed once and shared by the cut/copy/paste items and the Delete
			// item.
			bool deletable = LevelManager.CanDeleteTreeItem(level);
			AddCutCopyPasteMenuItems(level, deletable);
			if (deletable)
			{
				AddDeleteMenuItem(level);
			}

			if (_pluginManager != null)
			{
				AddPluginMenuItems(level);
			}
		}

		/// <summary>
		/// Populate context menu for a multiple selected items.
		/// </summary>
		/// <param name="level"></param>
		private void PopulateNetworkGridContextMenuMultiple(ILevel level)
		{
			// With several items selected, only clipboard and delete commands are offered, and
			// deletability is judged from the clicked level alone.
			bool deletable = LevelManager.CanDeleteTreeItem(level);
			AddCutCopyPasteMenuItems(level, deletable);
			if (deletable)
			{
				AddDeleteMenuItem(level);
			}
		}

		/// <summary>
		/// Clicks on empty space, or on nodes that map to no level, are ignored; only the right
		/// button opens the menu.
		/// </summary>
		private void TreeGrid_MouseClick(object sender, MouseEventArgs e)
		{
			ITreeGridNode node = Controller.TreeGridHitTest(e.Location);
			if (node == null)
			{
				return;
			}

			ILevel level = Controller.LevelFromNode(node);
			if (level is null)
			{
				return;
			}

			if (e.Button == MouseButtons.Right)
			{
				OnNetworkItemRightClick(level, e, _treeGrid);
			}
		}

		private void TreeGridContextMenu_NewRecurrenceClick(object sender, EventArgs e)
		{
			// The schedule comes from the menu's Tag, set when the menu was opened, not from the
			// clicked item.
			IScheduled sched = (IScheduled)treeGridContextMenu.Tag;
			if (Controller.CheckEditScheduledContent(sched))
			{
				using (RecurrenceForm rf = new RecurrenceForm() { ShowDeleteButton = false })
				{
					if (DialogResult.OK.Equals(rf.ShowDialog()))
					{
						// The region case is tested first. A schedule that matches none of these
						// types adds no recurrence, but the timeline and preview are still
						// refreshed.
						if (sched is ScheduledFormatTemplateRegion scheduledFormatTemplateRegion)
						{
							Controller.AddScheduledFormatTemplateRegionRecurrence(scheduledFormatTemplateRegion, rf.Recurrence);
						}
						else if (sched is ScheduledFormatTemplate scheduledFormatTemplate)
						{
							Controller.AddScheduledFormatTemplateRecurrence(scheduledFormatTemplate, rf.Recurrence);
						}
						else if (sched is ScheduledContent sc)
						{
							Controller.AddScheduledContentRecurrence(sc, rf.Recurrence);
						}

						_timeline?.InvalidateRows();
						CheckForPreviewRestart();
					}
				}
			}
		}

		private void TreeGridContextMenu_NewInterruptionClick(object sender, EventArgs e)
		{
			IScheduled sched = (IScheduled)treeGridContextMenu.Tag;
			if (Controller.CheckEditScheduledContent(sched))
			{
				using (InterruptionForm f = new InterruptionForm() { ShowDeleteButton = false })
				{
					f.ShowDialog();
					if (f.DialogResult == DialogResult.OK)
					{
						// Any schedule that is not a format template is cast to scheduled content,
						// so another schedule type would throw here.
						if (sched is ScheduledFormatTemplate template)
						{
							Controller.AddScheduledFormatTemplateInterruption(template, f.Interruption);
						}
						else
						{
							Controller.AddScheduledContentInterruption((ScheduledContent)sched, f.Interruption);
						}

						_timeline?.InvalidateRows();
						CheckForPreviewRestart();
					}
				}
			}
		}

		private void TreeGridContextMenu_EditRecurrenceClick(object sender, EventArgs e)
		{
			ToolStripMenuItem b = (ToolStripMenuItem)sender;
			// The item's Tag holds the recurrence being edited, and the menu's Tag holds its
			// schedule.
			Recurrence originalRecurrence = (Recurrence)b.Tag;
			IScheduled sched = (IScheduled)treeGridContextMenu.Tag;
			if (Controller.CheckEditScheduledContent(sched))
			{
				using (RecurrenceForm rf = new RecurrenceForm() { ShowDeleteButton = true, Recurrence = originalRecurrence })
				{
					if (DialogResult.OK.Equals(rf.ShowDialog()))
					{
						// When the user chose delete, the original recurrence is removed;
						// otherwise the original is replaced by the edited one from the dialog.
						switch (sched)
						{
							case ScheduledFormatTemplateRegion ftr:
								if (rf.WantsDelete)
								{
									Controller.RemoveScheduledFormatTemplateRegionRecurrence(ftr, originalRecurrence);
								}
								else
								{
									Controller.EditScheduledFormatTemplateRegionRecurrence(ftr, originalRecurrence, rf.Recurrence);
								}
								break;
							case ScheduledFormatTemplate ft:
								if (rf.WantsDelete)
								{
									Controller.RemoveScheduledFormatTemplateRecurrence(ft, originalRecurrence);
								}
								else
								{
									Controller.EditScheduledFormatTemplateRecurrence(ft, originalRecurrence, rf.Recurrence);
								}
								break;
							case ScheduledContent sc:
								if (rf.WantsDelete)
								{
									Controller.RemoveScheduledContentRecurrence(sc, originalRecurrence);
								}
								else
								{
									Controller.EditScheduledContentRecurrence(sc, originalRecurrence, rf.Recurrence);
								}
								break;
							default:
								// Do nothing.
								break;
						}

						_timeline.InvalidateRows();
						CheckForPreviewRestart();
					}
				}
			}
		}

		private void TreeGridContextMenu_EditInterruptionClick(object sender, EventArgs e)
		{
			ToolStripMenuItem b = (ToolStripMenuItem)sender;
			// Same pattern as recurrence editing: the item's Tag holds the interruption, the
			// menu's Tag holds the schedule, and WantsDelete selects remove or replace.
			Interruption i = (Interruption)b.Tag;
			IScheduled sched = (IScheduled)treeGridContextMenu.Tag;
			if (Controller.CheckEditScheduledContent(sched))
			{
				using (InterruptionForm f = new InterruptionForm() { ShowDeleteButton = true, Interruption = i })
				{
					f.ShowDialog();
					if (f.DialogResult == DialogResult.OK)
					{
						if (sched is ScheduledFormatTemplate st)
						{
							if (f.WantsDelete)
							{
								Controller.RemoveScheduledFormatTemplateInterruption(st, i);
							}
							else
							{
								Controller.EditScheduledFormatTemplateInterruption(st, i, f.Interruption);
							}
						}
						else
						{
							ScheduledContent sc = (ScheduledContent)sched;
							if (f.WantsDelete)
							{
								Controller.RemoveScheduledContentInterruption(sc, i);
							}
							else
							{
								Controller.EditScheduledContentInterruption(sc, i, f.Interruption);
							}
						}

						_timeline?.InvalidateRows();
						CheckForPreviewRestart();
					}
				}
			}
		}

		private void TreeItemGoToStartDateClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem b = (ToolStripMenuItem)sender;
			// The item's Tag must hold a DateTime; the timeline scale is centred on that date.
			DateTime dt = (DateTime)b.Tag;
			_timeline.TimelineScaleControl.CenterOn(dt);
		}

		private void TreeItemGoToEndDateClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem b = (ToolStripMenuItem)sender;
			DateTime dt = (DateTime)b.Tag;
			_timeline.TimelineScaleControl.CenterOn(dt);
		}

		private void PropertiesMenuItem_Click(object sender, System.EventArgs e)
		{
			// The preview is suspended while the properties dialog is open, and the returned level
			// is passed back so the same preview can be restored afterward.
			ILevel old = SuspendPreview();
			ToolStripMenuItem b = (ToolStripMenuItem)sender;
			ILevel level = (ILevel)b.Tag;
			Controller.EditProperties(level);
			RestorePreview(old);
		}

		private void InspectMenuItem_Click(object sender, System.EventArgs e)
		{
			ToolStripMenuItem b = (ToolStripMenuItem)sender;
			ILevel level = (ILevel)b.Tag;
			Controller.InspectPlayer(level);
		}

		private void SendCommandMenuItem_Click(object sender, System.EventArgs e)
		{
			ToolStripMenuItem b = (ToolStripMenuItem)sender;
			ILevel level = (ILevel)b.Tag;
			SendCommand(level);
		}

		/// <summary>
		/// Send Command to the specified ILevel
		/// </summary>
		/// <param name="level">The instance of ILevel with which to send a command</param>
		private void SendCommand(ILevel level)
		{
			// Only companies, locations and machines can receive commands; any other level makes
			// this a no-op.
			if (level is Company || level is Location _ || level is Machine)
			{
				if (level is Location loc)
				{
					// All returns true for an empty sequence, so a location with no descendant
					// machines also gets this message.
					if (loc.DescendantMachines.All(x => x.DeploymentType == MachineDeploymentType.Web || x.IsCloudApp || x is CloudApp))
					{
						MessageBox.Show("No descendant channels with valid deployment type.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
						return;
					}
				}

				if (Controller.CheckEditLevelProperties(level))
				{
					// A company adds no platforms, and neither does a web or cloud-app machine, so
					// those selections end in the "no supported commands" message.
					List<PlayerPlatform> plat = new List<PlayerPlatform>();
					if (level is Location _)
					{
						Location location = level as Location;
						plat.AddRange(location.CollectAllPlayerPlatforms());
					}
					else if (level is Machine m)
					{
						if (!(m is CloudApp) && !m.IsCloudApp && m.DeploymentType != MachineDeploymentType.Web)
						{
							PlayerPlatform pp = m.GetEffectivePlayerPlatform().Item1;
							plat.Add(pp);
						}
					}

					// The supported command names of all platforms are merged and de-duplicated by
					// the set. For example, two platforms that both support a restart command list
					// it once.
					HashSet<string> ss = new HashSet<string>();
					foreach (var pp in plat)
					{
						ss.UnionWith(PlayerCommand.GetSupportedCommands(pp));
					}

					if (ss.Count > 0)
					{
						using (SelectCommandDialog scr = new SelectCommandDialog(ss))
						{
							if (scr.ShowDialog() == DialogResult.OK)
							{
								// The chosen commands are sent asynchronously to the level through
								// the deploy dialog, using the controller's layer factory.
								DeployCommandDialog.SendAsync(scr.Commands, level, this, Controller.LayerFactory);
							}
						}
					}
					else
					{
						MessageBox.Show(this, "No supported player commands for selected platform.");
					}
				}
			}
		}

		private void NetworkPreviewMenuItem_Click(object sender, System.EventArgs e)
		{
			PreviewCommandClick();
		}

		private void NetworkPreviewCacheMenuItem_Click(object sender, EventArgs e)
		{
			ILevel level = Controller.SelectedTreeGridNodeAsLevel();
			// Post-preview checks run only when the preview control reports that the cache was
			// cleared and the preview restarted.
			if (_previewControl.ClearCacheAndRestartPreview(level, DataProvider))
			{
				ExecutePostPreviewChecks();
			}
		}

		private void PreviewButton_ButtonClick(object sender, System.EventArgs e)
		{
			PreviewCommandClick();
		}

		private void PreviewButton_DropDownOpening(object sender, System.EventArgs e)
		{
			// Menu items are enabled only while no preview is running. An item whose service
			// cannot create a preview is left untouched. Every other item is checked only when its
			// Tag is the current preview service.
			bool enabled = !IsPreviewing;
			foreach (ToolStripMenuItem c in _previewButton.DropDownItems)
			{
				if (!(c.Tag is IPreviewControllerService ipcs) || ipcs.CanCreate)
				{
					c.Enabled = enabled;
					c.Checked = c.Tag == PreviewControllerServiceHost.Current;
				}
			}
		}

		private void PreviewButtonDropDownMenuItem_Click(object sender, System.EventArgs e)
		{
			IPreviewControllerService controllerService = (IPreviewControllerService)((ToolStripMenuItem)sender).Tag;
			// The chosen service name is saved to the settings and the service becomes current for
			// the next preview.
			Properties.Settings.Default.PreviewController = controllerService.ServiceName;
			PreviewControllerServiceHost.Current = controllerService;
		}

		private bool IsPreviewing => _previewControl.IsPreviewing;

		private ILevel LastPreviewedLevel => _previewControl.LastPreviewedLevel;

		/// <summary>
		/// Acts as a toggle. When not previewing, it starts a preview only if the selected level
		/// differs from the last one previewed, so a repeat click on the same level does nothing.
		/// When previewing, it stops the preview and rechecks the timeline.
		/// </summary>
		private void PreviewCommandClick()
		{
			if (!IsPreviewing)
			{
				ILevel level = Controller.SelectedTreeGridNodeAsLevel();
				if (level != LastPreviewedLevel)
				{
					StartPreview(level);
				}
			}
			else
			{
				StopPreview(false);
				CheckTimelineVisibility();
			}
		}

		private void NetworkTemplateLayoutMenuItem_Click(object sender, EventArgs e)
		{
			// The preview is stopped before the designer opens, as in the design button handler
			// below.
			StopPreview(true);
			ShowTemplateDesigner();
		}

		private void DesignButton_Click(object sender, System.EventArgs e)
		{
			StopPreview(true);
			ShowTemplateDesigner();
		}

		private void ShowTemplateDesigner()
		{
			// Only scheduled content opens the designer, with its parent template and a fresh
			// preview machine as the download context. The network monitor is stopped and the
			// timeline hidden first. Timeline visibility is rechecked even when nothing opens.
			if (Controller.SelectedTreeGridNodeAsLevel() is ScheduledContent sc)
			{
				ScheduledFormatTemplate template = sc.FindParentTemplate();
				StopNetworkMonitor();
				_timeline.Visible = false;
				var channel = Machine.CreatePreviewMachine(DataProvider);
				var context = new ZalvaTro.Download.Context.BasicContext(channel, DataProvider);
				if (_templateDesignerControl.ShowViewer(template, context))
				{
					CheckDesignCommands();
				}
			}

			CheckTimelineVisibility();
		}

		private void NetworkMonitorMenuItem_Click(object sender, System.EventArgs e)
		{
			ShowNetworkMonitor();
		}

		private void NetworkMonitorButton_Click(object sender, System.EventArgs e)
		{
			ShowNetworkMonitor();
		}

		private void ShowNetworkMonitor()
		{
			// Nothing happens unless the selected level can be monitored. Otherwise the preview
			// and designer are stopped and the timeline hidden before the monitor fills the
			// container.
			if (!PlayerStatus.NetworkMonitorHost.CanMonitor(Controller.SelectedTreeGridNodeAsLevel()))
			{
				return;
			}

			StopPreview(true);
			StopTemplateDesigner();
			_timeline.Visible = false;
			_monitorContainer.Visible = true;
			_monitorContainer.Dock = DockStyle.Fill;
			_netMonitorHost.Start(_monitorContainer, DataProvider, Controller.LayerFactory);
			CheckTimelineVisibility();
		}

		private void HelpAboutMenuItem_Click(object sender, System.EventArgs e)
		{
			ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(new AboutWindow(), this, true);
		}

		private async void SaveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The handler is async void because it is an event handler; it awaits the save of the
			// data.
			await SerializeDataAsync();
		}

		private void FileExitMenuItem_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void ViewContentToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The menu item's current Checked state decides whether the pane is shown or closed.
			ShowControlPane(ContentPaneKey, viewContentMenuItem.Checked);
		}

		private void ViewTemplatesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShowControlPane(TemplatesPaneKey, viewTemplatesMenuItem.Checked);
		}

		private void ViewAppsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShowControlPane(AppsPaneKey, viewAppsMenuItem.Checked);
		}

		private void ViewUsersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShowControlPane(UsersPaneKey, viewUsersMenuItem.Checked);
		}

		private void ViewGroupsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ShowControlPane(GroupsPaneKey, viewGroupsMenuItem.Checked);
		}

		private void ViewResetWorkspaceMenuItem_Click(object sender, EventArgs e)
		{
			// Resets column orders, reloads the default docking layout from file, restores the
			// splitter width and rebuilds the closed-pane sets before refreshing. Any failure is
			// logged, and steps already done are not undone.
			try
			{
				Controller.ResetColumnOrder();
				_userGridControl.ResetColumnOrder();
				_groupGridControl.ResetColumnOrder();
				ultraDockManager1.LoadFromBinary(_dockingStateDefaultFilePath);
				splitContainer1.SplitterDistance = _networkGridWidthDefault;
				ApplicationClosedControlPanes.Clear();
				GetUserClosedPanes();
				RefreshViews(false);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error loading default docking state.", ex);
			}
		}

		private void ShowControlPane(string key, bool show)
		{
			if (show)
			{
				// The key must exist in the dock manager's ControlPanes collection.
				this.ultraDockManager1.ControlPanes[key].Show();
			}
			else
			{
				this.ultraDockManager1.ControlPanes[key].Close();
			}
		}

		/// <summary>
		/// A pane is shown only when requested and not closed by the user; otherwise it is closed
		/// and unchecked. Only panes hidden because show was false are recorded as closed by the
		/// application. For example, show true with the key in the user-closed set closes the pane
		/// without recording it.
		/// </summary>
		private void RefreshControlPaneVisibleStatus(string key, bool show, ToolStripMenuItem menuItem, ISet<string> userClosedControlPanes)
		{
			if (show && !userClosedControlPanes.Contains(key))
			{
				this.ultraDockManager1.ControlPanes[key].Show();
				menuItem.Checked = true;
			}
			else
			{
				this.ultraDockManager1.ControlPanes[key].Close();
				menuItem.Checked = false;
				if (!show)
				{
					ApplicationClosedControlPanes.Add(key);
				}
			}
		}

		private void ViewHistoryMenuItem_Click(object sender, EventArgs e)
		{
			ShowAllHistory();
		}

		private void ToolsMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			CheckWorkflowMenuVisibility();

			// Plugins are loaded dynamically after the MainForm is shown. So doing this check here, on 'opening', 
			// rather than in FormLoading, solves the race condition of menu 'Tools', menu item 'Configure', enabled or not.
			if (!_hasCheckedPluginSettingsMenuVisibility)
			{
				// The flag is set before the check, so the plugin settings menu is built at most
				// once per form.
				_hasCheckedPluginSettingsMenuVisibility = true;
				CheckPluginSettingsMenuVisibility();
			}
		}

		private void CheckWorkflowMenuVisibility()
		{
			// Workflow tasks are visible only when settings exist and workflow is enabled; a null
			// data provider hides them.
			toolsWorkflowTasks.Visible = DataProvider?.Settings != null && DataProvider.Settings.WorkflowEnabled;
		}

		private void CheckPluginSettingsMenuVisibility()
		{
			// The submenu is cleared and rebuilt with one item per active plugin that has a
			// configuration UI, and it stays hidden when there are none or no plugin manager
			// exists.
			pluginSettingsToolStripMenuItem.DropDownItems.Clear();
			if (_pluginManager != null)
			{
				PluginUiHelper puih = new PluginUiHelper(_pluginManager);
				foreach (INetworkTreePlugin p in puih.ActivePlugins.Where(p => p.HasConfigurationUI))
				{
					ToolStripMenuItem tsmi = new ToolStripMenuItem(p.Caption) { Tag = p };
					tsmi.Click += PluginsToolStripMenuItemConfigure_Click;
					pluginSettingsToolStripMenuItem.DropDownItems.Add(tsmi);
				}
			}

			pluginSettingsToolStripMenuItem.Visible = pluginSettingsToolStripMenuItem.HasDropDownItems;
		}
	}
}
