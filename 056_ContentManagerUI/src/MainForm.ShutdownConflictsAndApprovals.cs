/*
 * Keeps the main window in step with the connection, the user's rights and the selected tree node,
 * and runs the shutdown sequence. Menu items, grid controls and docked panes are enabled or shown
 * from the connection and permission flags. Drag feedback and drops arrive through DragEnter and a
 * custom window message. Closing is cancelled first and then restarted, so that the
 * pending-changes prompt can be awaited. The flags _didQueryPendingChangesOnShutdown,
 * _didShutDownPlugins and _cleanedUp make sure each shutdown stage runs once. Workflow dialogs,
 * conflict tooltips and preview or designer restarts all refresh views through Controller and
 * persist changes through a short-lived pending change manager.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;

using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Opening;
using ContentManager.UI.Plugins;
using ContentManager.UI.PlayerStatus;
using ContentManager.UI.Properties;
using ContentManager.UI.Saving;
using ContentManager.UI.Shared;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Workflow;
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Workflow;
using ContentManager.Util;
using Infragistics.Win.UltraWinDock;
using static Logging;
using NineRays.Windows.Forms;
using Signage.Progressive;
using UiUtil = ContentManager.UI.Utilities.UiUtil;
using PInvoke = ContentManager.Util.PInvoke;

namespace ContentManager.UI
{
	/// <summary>
	/// The main form application that is the application form for ZalvaTro Content Experience Builder.
	/// </summary>
	public partial class MainForm : Form, IDialogParent
	{
		/// <summary>
		/// Updates Check Status menu items based on security context of logged in user.
		/// </summary>
		private void CheckUserPermissions()
		{
			IDataProviderService dataProvider = DataProvider;
			var users = dataProvider.Users;

			// The reconciliation reads ApplicationClosedControlPanes, so it has to run before that
			// set is cleared; otherwise every pane the application had closed would be counted as
			// closed by the user.
			var userClosedPanes = GetUserClosedPanes();
			ApplicationClosedControlPanes.Clear();

			bool connected = Controller.HasConnection;

			previewTopMenuItem.Enabled = _networkToolStrip.Enabled = connected;

			fileRefreshMenuItem.Enabled = connected;
			fileSaveAsMenuItem.Enabled = connected;
			saveToolStripMenuItem.Enabled = connected;
			fileCloseMenuItem.Enabled = connected;
			viewMenuItem.Enabled = connected;

			foreach (ToolStripItem menuItem in toolsMenuItem.DropDownItems)
			{
				// When disconnected, the settings item is the only Tools entry left enabled, so
				// connections can still be configured.
				menuItem.Enabled = connected || menuItem == toolsSettingsMenuItem;
			}

			bool isAdministrator = dataProvider.IsAdministrator;
			fileExportDatabaseMenuItem.Enabled = connected && isAdministrator;
			fileSaveAsMenuItem.Enabled = connected && isAdministrator;
			databaseSettingsToolStripMenuItem.Enabled = connected && isAdministrator;

			// The history item and the separator above it are shown or hidden together, so the
			// separator never stands alone.
			viewHistoryMenuItem.Visible
				= viewMenuSeparator1.Visible
				= connected && isAdministrator;

			// Both flags are true when a pane should be unavailable; they are negated when passed
			// to RefreshControlPaneVisibleStatus below. So the Groups and Users panes show only
			// for a connected administrator, or in the connected case where no users exist.
			bool enableThingsForAdmin = !connected || !isAdministrator;
			bool enableUsersAndGroups = !connected || !isAdministrator;

			bool templatesNotAvailable = false;
			bool contentNotAvailable = false;
			bool appsNotAvailable = false;

			// A null user list counts the same as an empty one: the connection then has no user
			// security, which selects the permissive branch below.
			bool hasUsers = users != null && users.Any();
			_contentGridControl.SetControlEnablement(hasUsers, connected);
			_templateGridControl.SetControlEnablement(hasUsers, connected);
			_appsControl.SetControlEnablement(hasUsers, connected);

			if (hasUsers)
			{
				var einfo = Controller.OpChecker;

				toolsTestPermissionsMenuItem.Visible = isAdministrator || dataProvider.IsImpersonating;
				viewGroupsMenuItem.Enabled = isAdministrator;
				viewUsersMenuItem.Enabled = isAdministrator;
				// Each assignment enables the menu item from the op checker's answer and also
				// records the inverse for that pane's visibility. For example, CanUseApps
				// returning false disables viewAppsMenuItem and sets appsNotAvailable to true.
				appsNotAvailable = !(viewAppsMenuItem.Enabled = einfo.CanUseApps(dataProvider));
				templatesNotAvailable = !(viewTemplatesMenuItem.Enabled = einfo.CanUseTemplates(dataProvider));
				contentNotAvailable = !(viewContentMenuItem.Enabled = einfo.CanUseContent(dataProvider));

				// While impersonating, export and both save commands are disabled, even for an
				// administrator.
				if (dataProvider.IsImpersonating)
				{
					fileExportDatabaseMenuItem.Enabled = fileSaveAsMenuItem.Enabled = saveToolStripMenuItem.Enabled = false;
				}
			}
			else if (connected)
			{
				// When connected with no users defined, every pane and command is made available,
				// because there is no permission model to apply.
				enableThingsForAdmin = false;
				enableUsersAndGroups = false;
				toolsTestPermissionsMenuItem.Visible = false;
				fileExportDatabaseMenuItem.Enabled = true;
				fileSaveAsMenuItem.Enabled = true;
				saveToolStripMenuItem.Enabled = true;
				viewAppsMenuItem.Enabled = true;
				viewContentMenuItem.Enabled = true;
				viewGroupsMenuItem.Enabled = true;
				viewTemplatesMenuItem.Enabled = true;
				viewUsersMenuItem.Enabled = true;
			}
			else
			{
				templatesNotAvailable = true;
				contentNotAvailable = true;
				appsNotAvailable = true;
			}

			// Log-off applies only to a signed-in cloud user with a non-empty id and no identity
			// provider. It is enabled when disconnected, or when that id differs from the data
			// provider's current user id.
			if (_loggedInUser?.OidcUserInfo is OidcUser ou && ou.UserId != Guid.Empty && !ou.HasIdp)
			{
				var ouid = ou.UserId;
				fileLogoffZalvatroCloudMenuItem.Enabled = connected == false || !ouid.Equals(((BaseLevel)(dataProvider.User))?.UniqueId);
			}
			else
			{
				fileLogoffZalvatroCloudMenuItem.Enabled = false;
			}

			RefreshControlPaneVisibleStatus(ContentPaneKey, !contentNotAvailable, viewContentMenuItem, userClosedPanes);
			RefreshControlPaneVisibleStatus(TemplatesPaneKey, !templatesNotAvailable, viewTemplatesMenuItem, userClosedPanes);
			RefreshControlPaneVisibleStatus(AppsPaneKey, !appsNotAvailable, viewAppsMenuItem, userClosedPanes);
			RefreshControlPaneVisibleStatus(GroupsPaneKey, !enableThingsForAdmin, viewGroupsMenuItem, userClosedPanes);
			RefreshControlPaneVisibleStatus(UsersPaneKey, !enableUsersAndGroups, viewUsersMenuItem, userClosedPanes);
		}

		/// <summary>
		/// Updates list of user closed panes, and returns list of current panes closed by user
		/// </summary>
		[SuppressMessage("Major Code Smell", "S1643:Strings should not be concatenated using \'+\' in a loop", Justification = "<Pending>")]
		private HashSet<string> GetUserClosedPanes()
		{
			// Brings UserClosedControlPanes up to date with each dock pane's real Closed state.
			// The set is returned as is rather than copied, so callers share and can change the
			// same instance.
			foreach (DockableControlPane dockPane in ultraDockManager1.ControlPanes)
			{
				var key = dockPane.Key;
				if (dockPane.Closed && !ApplicationClosedControlPanes.Contains(key) && !UserClosedControlPanes.Contains(key))
				{
					// bug workaround: if pane closed and isn't in the appClosed list, and not in our userClosed list, add it to our userClosed list
					// this workaround for an issue where some panes can manually be closed bypassing our workflow, mostly due to a bug in Infragistics
					UserClosedControlPanes.Add(key);
				}
				else if (!dockPane.Closed && UserClosedControlPanes.Contains(key))
				{
					// Closed state changed, pane no longer closed, remove from user closed list
					UserClosedControlPanes.Remove(key);
				}
			}


			return UserClosedControlPanes;
		}

		private void RefreshContentGrid()
		{
			Controller.LoadContentGrid();
		}

		private void RefreshUserAndGroupGrids()
		{
			// Both grids read admin center data, which is only loaded for a connected
			// administrator.
			if (Controller.HasConnection && DataProvider.IsAdministrator)
			{
				_userGridControl.LoadData(Controller.AdminCenterDataContainer);
				_groupGridControl.LoadData(Controller.AdminCenterDataContainer);
			}
		}

		private void TimelineScaleControl_DoubleClick(object sender, EventArgs e)
		{
			// center the current time
			_timeline.TimelineScaleControl.CenterOn(TimeSource.Current.Now);
		}

		protected virtual void DragDropHandler_DragEnter(object sender, DragEventArgs e)
		{
			string validatableFileName = null;
			string[] files = null;

			// Files dropped from the file system give a path array. An Outlook attachment gives
			// only a name, so files stays null and the extension checks below are skipped.
			if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
			{
				// Media file dropped.
				files = e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop) as string[];
				if ((files != null) && (files.Length >= 1))
				{
					// support dragging only one file.
					validatableFileName = files[0];
				}
			}
			else if (UiUtil.IsOutlookAttachment(e))
			{
				// Get the file name from the attachment.
				validatableFileName = UiUtil.FileNameFromOutlookAttachment(e);
			}

			// Cancel the drag & drop if not a valid file name.
			if (string.IsNullOrEmpty(validatableFileName))
			{
				// An empty or missing name rejects the drag straight away, before any extension
				// checks.
				e.Effect = DragDropEffects.None;
				return;
			}

			// For an Outlook attachment the method leaves e.Effect as it found it, because files
			// is null.
			if (files != null)
			{
				e.Effect = DragDropEffects.Copy;
				// The loop stops at the first file rated None, so one unsupported file rejects the
				// whole drop. For example, with a library file followed by an unrecognised
				// extension, the second file sets None and the loop ends.
				for (int i = 0; ((e.Effect == DragDropEffects.Copy) && (i < files.Length)); ++i)
				{
					string fileName = files[i];
					string extension = Path.GetExtension(fileName);

					if (string.IsNullOrEmpty(extension) && !(string.IsNullOrEmpty(fileName)))
					{
						// To support source files with no extension, this method reports an effect of Copy...
						// ...regardless of the filename extension, as long as there is an actual filename.
						e.Effect = DragDropEffects.Copy;
					}
					else if (Controller.FormatTemplateLibraryExtension.Equals(extension, StringComparison.OrdinalIgnoreCase)
						|| Controller.ContentLibraryExtension.Equals(extension, StringComparison.OrdinalIgnoreCase)
						|| ".dsapp".Equals(extension, StringComparison.OrdinalIgnoreCase))
					{
						e.Effect = DragDropEffects.Copy;
					}
					else
					{
						// Any other extension is accepted only if ContentDescriptor maps it to a
						// content type.
						e.Effect = (ContentDescriptor.TypeFromFileExtension(Path.GetExtension(fileName)) != null)
							? DragDropEffects.Copy
							: DragDropEffects.None;
					}
				}
			}
		}


		protected virtual void AsynchronousDragDrop(DroppedFileCoordinates df)
		{
			// FindWindow with a null class name matches by window title alone, so this brings
			// forward the top-level window whose title equals the product name, before the drop is
			// processed.
			FocusApplication(null, Application.ProductName);
			Focus();
			Controller.HandleAsynchronousDragDrop(df);
		}

		private static void FocusApplication(string className, string windowName)
		{
			FocusApplication(PInvoke.FindWindow(className, windowName));
		}

		/// <summary>
		/// A zero handle means no window was found, and nothing is done. A minimized window is
		/// restored before SetForegroundWindow, so it comes up restored rather than as a flashing
		/// taskbar entry.
		/// </summary>
		private static void FocusApplication(IntPtr hWnd)
		{
			// Focus the given application.
			if (IntPtr.Zero != hWnd)
			{
				if (PInvoke.IsIconic(hWnd))
				{
					PInvoke.ShowWindowAsync(hWnd, PInvoke.SW_RESTORE);
				}
				PInvoke.SetForegroundWindow(hWnd);
			}
		}

		[SupportedOSPlatform("windows")]
		[SuppressMessage("Major Bug", "S1854:Unused assignments should be removed", Justification = "<Pending>")]
		protected override void WndProc(ref Message m)
		{
			bool handled;
			// On session end, cleanup runs here because the normal closing path may never run. The
			// message still goes to the base WndProc, so the default reply to the query is sent.
			if (ContentManager.UI.Controls.PInvoke.WM_QUERYENDSESSION == m.Msg)
			{
				if (!_cleanedUp)
				{
					CleanUpForExit();
				}
				handled = false;
			}
			else if (FormDragDropHandler.WM_FORMDRAGDROPHANDLER == m.Msg)
			{
				// This message is sent by the drag & drop handler.
				int wParam = m.WParam.ToInt32();
				// wParam is the key for the dropped file held by the drag-drop handler. The
				// finally block removes that entry even when processing throws, so no entries are
				// left behind.
				DroppedFileCoordinates df = _dragDropHandler.DroppedFile(wParam);
				try
				{
					AsynchronousDragDrop(df);
				}
				finally
				{
					_dragDropHandler.RemoveDroppedFile(wParam);
				}
				handled = true;
			}
			else
			{
				handled = false;
			}

			if (!handled)
			{
				base.WndProc(ref m);
			}
		}

		private void CleanUpForExit()
		{
			// The flag is set first, so a second call from WM_QUERYENDSESSION and then from form
			// closing (or the other way round) skips the whole sequence.
			_cleanedUp = true;

			// User state is saved while the connection and controls are still alive. It is not
			// saved during impersonation, so the impersonated view does not overwrite the user's
			// own layout.
			if (Controller.HasConnection && !DataProvider.IsImpersonating)
			{
				SaveUserState();
			}

			ConnectionManager.UpdateConnectionsInSettings();
			Properties.Settings.Default.Save();

			// Preview, data provider, progressive data, controller and browser services are shut
			// down only after the settings have been written.
			StopNetworkMonitor();
			StopPreview(false);
			DataProvider.Close();
			ProgressiveDataManager.ShutDown();
			Controller.CleanUp();
			ChromiumServices.Shutdown();
			Wpf.ResourceDictionary.Dispose();

			try
			{
				// A failed delete of the default docking layout file is ignored, so shutdown
				// always completes.
				File.Delete(_dockingStateDefaultFilePath);
			}
			catch
			{
				// best effort only
			}
		}

		private void SaveUserState()
		{
			Properties.Settings settings = Properties.Settings.Default;
			// The normal-state bounds are stored along with the window state, so a maximized
			// window still restores to a sensible size.
			settings.MainFormBounds = DialogHelper.NormalWindowStateBounds(this);
			settings.MainFormWindowState = WindowState;

			Controller.SaveTreeGridSettings(settings);
			_userGridControl.SaveUserSettings();
			_groupGridControl.SaveUserSettings();

			try
			{
				// Each grid's state is captured in its own try block, so one failure is logged and
				// the remaining states are still saved.
				settings.NetworkGridState = new FlyGridState(_treeGrid);
			}
			catch (Exception ex)
			{
				Logger.Error("Error saving network grid state.", ex);
			}

			try
			{
				settings.ContentGridState = new FlyGridState(_contentGridControl.ContentGrid);
			}
			catch (Exception ex)
			{
				Logger.Error("Error saving content grid state.", ex);
			}

			try
			{
				settings.TemplateGridState = new FlyGridState(_templateGridControl.TemplateGrid);
			}
			catch (Exception ex)
			{
				Logger.Error("Error saving template grid state.", ex);
			}

			try
			{
				settings.AppGridState = new FlyGridState(_appsControl.AppGrid);
			}
			catch (Exception ex)
			{
				Logger.Error("Error saving app grid state.", ex);
			}

			try
			{
				using (var stream = new MemoryStream())
				{
					// The dock layout is serialized to binary and stored as Base64 text, so it
					// fits in a string setting. The version number is stored with it.
					ultraDockManager1.SaveAsBinary(stream);
					stream.Seek(0, SeekOrigin.Begin);
					settings.NetworkGridWidth = splitContainer1.SplitterDistance;
					settings.DockingState = Convert.ToBase64String(stream.ToArray());
					settings.DockingStateVersion = 6;
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error saving docking state.", ex);
			}

			try
			{
				// The final save runs even if some of the captures above failed, so the states
				// that were captured are still kept.
				settings.Save();
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected exception while saving properties.", ex);
			}
		}

		private async Task OnFormClosingCore(FormClosingEventArgs e)
		{
			// Plugins are asked once the pending-changes prompt has been answered, so a cancelled
			// prompt leaves them running.
			if (!e.Cancel)
			{
				await QueryPendingChangesOnShutdown(e);
			}
		}

		[SuppressMessage("Control Flow", "S1066:Mergeable \u0022if\u0022 statements should be combined", Justification = "Better code clarity")]
		private async Task QueryPendingChangesOnShutdown(FormClosingEventArgs e)
		{
			// The second pass, started by Close() below, returns at once and leaves e.Cancel as it
			// was, so the form really closes.
			if (_didQueryPendingChangesOnShutdown)
			{
				return;
			}

			// Cancel must be set before the first await, because the closing event reads e.Cancel
			// as soon as the handler returns. Task.Yield then makes the prompt run after the event
			// has finished.
			e.Cancel = true;
			await Task.Yield();

			var result = await HandlePendingChanges(null, false, false);

			// Cancel keeps the form open. None, No and Yes all go on to the plugin check. Any
			// other result also leaves the form open, because e.Cancel is still true.
			switch (result)
			{
				case DialogResult.Cancel:
					e.Cancel = true;
					break;
				case DialogResult.None:
				case DialogResult.No:
				case DialogResult.Yes:
					// Plugins get their own args, so a plugin refusal only skips the re-close
					// here; the original close stays cancelled.
					var pluginArgs = new FormClosingEventArgs(e.CloseReason, false);
					QueryPluginsCanShutDown(pluginArgs);
					if (pluginArgs.Cancel)
					{
						break;
					}
					// The flag is set before Close(), so the re-entered closing event takes the
					// early return above.
					_didQueryPendingChangesOnShutdown = true;
					HandleFormClosing();

					Close();
					break;
				default:
					// ignore
					break;
			}
		}

		[SuppressMessage("Major Code Smell", "S3267:Loops should be simplified with \u0022LINQ\u0022 expressions", Justification = "Better code clarity")]
		private void QueryPluginsCanShutDown(FormClosingEventArgs e)
		{
			// Plugins are checked only once. When there is no plugin manager, the method returns
			// with Cancel still false, so shutdown goes ahead.
			if (_didShutDownPlugins || _pluginManager == null)
			{
				return;
			}

			var helper = new PluginUiHelper(_pluginManager);
			foreach (var p in helper.ActivePlugins)
			{
				// A single plugin that cannot shut down cancels the close, and no plugin is shut
				// down in that case. Plugins are shut down only after all of them agree.
				if (!p.CanShutDown)
				{
					e.Cancel = true;
					break;
				}
			}

			if (!e.Cancel)
			{
				_didShutDownPlugins = true;
				foreach (var p in helper.ActivePlugins)
				{
					p.ShutDown();
				}
			}
		}

		private void HandleFormClosing()
		{
			// Cleanup may already have run from WM_QUERYENDSESSION.
			if (!_cleanedUp)
			{
				CleanUpForExit();
			}

			Logger.Info($"Closing application \"Content Experience Builder\", version: {Shared.Util.ContentExperienceBuilderVersion}.");
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// The plugin manager is disposed only after the base class has raised FormClosed.
			base.OnFormClosed(e);

			DisposePluginManager();
		}

		private void ShowContentRegionConflict(ValidationState state, Content sourceContent, ScheduledFormatTemplateRegion targetScheduledRegion, Point location)
		{
			string assetTypeName;
			// Only the two type-conflict states are expected here; any other state throws. For a
			// SignApp source, the Apps pane key text stands for the asset type.
			if (state == ValidationState.UnsupportedTypeConflict)
			{
				assetTypeName = sourceContent is SignApp ? AppsPaneKey : "this type";
			}
			else if (state == ValidationState.MediaTypeConflict)
			{
				assetTypeName = "content media type";
			}
			else
			{
				throw new InvalidOperationException("Unexpected ValidationState: " + state);
			}

			string targetName = LevelManager.NameForLevel(targetScheduledRegion, DataProvider);
			// The verb follows the state. For example, UnsupportedTypeConflict gives "... does not
			// support this type", and MediaTypeConflict gives "... does not accept content media
			// type".
			string message = $"{DataModelUtil.DisplayNameForLevel(targetScheduledRegion)} '{targetName}' does not {(state == ValidationState.UnsupportedTypeConflict ? "support" : "accept")} {assetTypeName}";
			UpdateConflictToolTip("Conflict", message, location);
		}

		private void ClearContentRegionConflict()
		{
			DisposeConflictToolTip();
		}

		private void DisposeConflictToolTip()
		{
			// The tooltip is hidden but the instance is kept, and UpdateConflictToolTip reuses it.
			_conflictToolTip?.Hide(this);
		}

		private void UpdateConflictToolTip(string title, string message, Point location)
		{
			// The tooltip is created on first use and reused after that. It is drawn 8 pixels
			// right and below the given point, in form coordinates, so it does not sit under the
			// cursor.
			if (_conflictToolTip == null)
			{
				_conflictToolTip = new ToolTip { IsBalloon = false, Active = true, ToolTipIcon = ToolTipIcon.Warning };
			}
			_conflictToolTip.ToolTipTitle = title;
			_conflictToolTip.Show(message, this, location.X + 8, location.Y + 8);
		}

		private void UpdateInfoToolTip(string title, string message, Control relativeControl, Point location)
		{
			UpdateInfoToolTip(title, message, relativeControl, location, ToolTipIcon.Info, 3000);
		}

		private void UpdateInfoToolTip(string title, string message, Control relativeControl, Point location, ToolTipIcon icon, int durationMillis)
		{
			// Requests that come within 3 seconds of the last shown tip are dropped. For example,
			// a tip shown at 0 s blocks a call at 2 s but allows one at 3.5 s. The icon is applied
			// only when the tooltip is created, so later calls with another icon keep the first
			// one.
			if (DateTime.Now - _infoToolTipLastShownTime > TimeSpan.FromSeconds(3))
			{
				if (_infoToolTip == null)
				{
					_infoToolTip = new ToolTip { IsBalloon = false, Active = true, ToolTipIcon = icon };
				}
				_infoToolTip.ToolTipTitle = title;
				_infoToolTip.Show(message, relativeControl, location, durationMillis);
				_infoToolTipLastShownTime = DateTime.Now;
			}
		}

		private void ShowPermissionConflict(ValidationState state, ILevel source, ILevel target, Point location)
		{
			string targetName = LevelManager.NameForLevel(target, DataProvider);
			string sourceName = LevelManager.NameForLevel(source, DataProvider);
			string message;
			// Any state other than the subscription and add-item conflicts gets the scheduling
			// message.
			if (state == ValidationState.SubscriptionPermissionConflict)
			{
				message = $"Insufficient permission to add subscription for {DataModelUtil.DisplayNameForLevel(source)} '{sourceName}' to {DataModelUtil.DisplayNameForLevel(target)} '{targetName}'";
			}
			else if (state == ValidationState.AddItemPermissionConflict)
			{
				message = $"Insufficient permission to add {DataModelUtil.DisplayNameForLevel(source)} '{sourceName}' to {DataModelUtil.DisplayNameForLevel(target)} '{targetName}'";
			}
			else
			{
				message = $"Insufficient permission to schedule {DataModelUtil.DisplayNameForLevel(source)} '{sourceName}' on {DataModelUtil.DisplayNameForLevel(target)} '{targetName}'";
			}
			UpdateConflictToolTip("Access Denied", message, location);
		}

		/// <summary>
		/// Show a conflict tool tip for a subscription conflict
		/// </summary>
		/// <param name="target">the subscription location, which more than likely already has a subscription</param>
		/// <param name="location">the location of the tip</param>
		private void ShowSubscriptionConflict(ILevel target, Point location)
		{
			string targetName = target.Name;
			var description = target;

			// A Subscription target is reported by its parent's name and type, because the parent
			// is the place where the subscription already exists.
			if (target is Subscription && target.Parent != null)
			{
				targetName = target.Parent.Name;
				description = target.Parent;
			}

			string message = $"Subscription already exists in {DataModelUtil.DisplayNameForLevel(description)} '{targetName}'";
			UpdateConflictToolTip("Subscription Exists", message, location);
		}

		private void ShowWorkflowConflict(ILevel source, Point location)
		{
			// The raw level name is used here, not LevelManager.NameForLevel as in the other
			// conflict messages.
			string sourceName = source.Name;

			string message = $"Cannot schedule unapproved item {DataModelUtil.DisplayNameForLevel(source)} '{sourceName}'";
			UpdateConflictToolTip("Approval Required", message, location);
		}

		private void NodeDragDropHandler_Cleared(object sender, EventArgs e)
		{
			ClearContentRegionConflict();
		}

		public async Task HandleRequestApproval(Guid itemId, Type itemType)
		{
			// A null lookup result, meaning an unknown id or type, does nothing. UI refresh and
			// saving happen only when the dialog returns true.
			var wfItem = RetrieveWorkflowItemFromDataProvider(itemId, itemType);
			if (wfItem != null)
			{
				var result = new WorkflowRequestDialog(new WorkflowRequestViewModel(DataProvider, wfItem, ContentPreviewSize), _playlistPlayerService).ShowFromWinForms(this);
				if (result.HasValue && result.Value == true)
				{
					UpdateUiForWorkflowEvent(wfItem);
					await SerializeDataAsync();
				}
			}
		}

		public async Task HandleAutoApproval(Guid itemId, Type itemType)
		{
			var wfItem = RetrieveWorkflowItemFromDataProvider(itemId, itemType);
			if (wfItem != null)
			{
				// No dialog is shown: the item is approved directly, and then the UI is refreshed
				// and the data saved.
				DataProvider.AutoApproveItem(wfItem);
				UpdateUiForWorkflowEvent(wfItem);
				await SerializeDataAsync();
			}
		}

		public async Task HandleApprovalOrRejection(Guid itemId, Type itemType)
		{
			var wfItem = RetrieveWorkflowItemFromDataProvider(itemId, itemType);
			if (wfItem != null)
			{
				// The true flag here, compared with false in HandleApprovalCancelation, selects
				// the approve-or-reject form of the workflow view model. Only this form is given
				// the preview size.
				var result = new WorkflowEventDialog(new WorkflowViewModel(DataProvider, wfItem, true, ContentPreviewSize), _playlistPlayerService).ShowFromWinForms(this);
				if (result.HasValue && result.Value == true)
				{
					UpdateUiForWorkflowEvent(wfItem);
					await SerializeDataAsync();
				}
			}
		}

		public async Task HandleApprovalCancelation(Guid itemId, Type itemType)
		{
			var wfItem = RetrieveWorkflowItemFromDataProvider(itemId, itemType);
			if (wfItem != null)
			{
				var result = new WorkflowEventDialog(new WorkflowViewModel(DataProvider, wfItem, false), _playlistPlayerService).ShowFromWinForms(this);
				if (result.HasValue && result.Value == true)
				{
					UpdateUiForWorkflowEvent(wfItem);
					await SerializeDataAsync();
				}
			}
		}

		private IWorkflowItem RetrieveWorkflowItemFromDataProvider(Guid itemId, Type itemType)
		{
			IWorkflowItem result = null;
			// Types are compared exactly, so a subclass of one of these types returns null. For
			// both app kinds, the workflow item is the app's Configuration, not the app itself.
			if (itemType == typeof(SignApp))
			{
				var app = DataProvider.FindApp(itemId);
				if (app != null)
				{
					result = app.Configuration;
				}
			}
			else if (itemType == typeof(ScheduledSignApp))
			{
				if (DataProvider.FindScheduledItem(itemId) is ScheduledSignApp scheduledApp)
				{
					result = scheduledApp.Configuration;
				}
			}
			else if (itemType == typeof(Content))
			{
				result = DataProvider.FindContent(itemId);
			}
			return result;
		}

		private void UpdateUiForWorkflowEvent(IWorkflowItem wfItem)
		{
			// Content needs only a content grid reload. An app configuration refreshes the app
			// grid or the scheduled item's views, depending on its parent's type.
			if (wfItem is Content)
			{
				// Essentially, only content needs to be refreshed.
				RefreshContentGrid();
			}
			else if (wfItem is SignAppConfiguration)
			{
				if (wfItem.Parent is SignApp)
				{
					Controller.LoadAppGrid();
				}
				if (wfItem.Parent is ScheduledSignApp scheduledApp)
				{
					Controller.MarkScheduledContentEditedAndUpdateViews(scheduledApp, true);
				}
			}
		}

		private void ShowAllHistory()
		{
			Saving.HistoryDialog.ShowAllHistory(TreeImages, DataProvider);
		}

		private async Task EditContentAsync(ScheduledContent sc)
		{
			await EditContentAsync(sc, WormholePropertyType.None);
		}

		private async Task EditContentAsync(ScheduledContent sc, WormholePropertyType wormholePropertyType)
		{
			// The scheduled item is resolved to its content, and the scheduled item is passed
			// along too. The overload taking Content passes null for it.
			Content c = Controller.ContentForScheduledItem(sc);
			await Controller.EditContentAsync(c, sc, wormholePropertyType);
		}

		private async Task EditContentAsync(Content c, WormholePropertyType wormholePropertyType)
		{
			await Controller.EditContentAsync(c, null, wormholePropertyType);
		}

		/// <summary>
		/// Sometimes an operation must happen before the preview can be restarted (e.g.) changing the selected directory because the
		/// layout of the data has (supposedly) changed underneath the preview. Restarting it is easier than checking all this work here.
		/// </summary>
		[SuppressMessage("Style", "IDE0045:Convert to conditional expression", Justification = "<Pending>")]
		public void CheckForPreviewRestart()
		{
			ILevel previouslyPreviewedLevel = LastPreviewedLevel;
			// When nothing has been previewed, nothing happens. The layout check runs before
			// StopPreview, so the level that was previewed is the one looked up.
			if (previouslyPreviewedLevel != null)
			{
				// Check that previously shown level is still present in the tree nodes
				bool levelStillInLayout = Controller.TreeMap.ContainsKey(new NodeInfo(previouslyPreviewedLevel));

				StopPreview(false);

				// Preview restarts only if the level is still in the tree. Otherwise only the
				// timeline visibility is refreshed.
				if (levelStillInLayout)
				{
					StartPreview(previouslyPreviewedLevel);
				}
				else
				{
					CheckTimelineVisibility();
				}
			}
		}

		private void CheckForTemplateViewerRestart(Guid changedTemplateId)
		{
			// The designer is restarted only when it is showing the template that changed.
			if (_templateDesignerControl.IsViewingItem(changedTemplateId))
			{
				StopTemplateDesigner();
				ShowTemplateDesigner();
			}
		}

		private async Task SerializeDataAsync()
		{
			await SerializeDataAsync(null);
		}

		private async Task SerializeDataAsync(Func<Task> postSaveAction)
		{
			// A new pending change manager is created for each save and unhooked once the save
			// completes. Nothing is saved in design mode.
			if (!DesignMode)
			{
				var pcm = CreatePendingChangeManager();
				await pcm.SerializeDataAsync(postSaveAction);
				UnhookPendingChangeManager(pcm);
			}
		}

		private void CheckSelectedTreeGridNodes()
		{
			ILevel level = Controller.SelectedTreeGridNodeAsLevel();

			// A level that can be previewed restarts the preview in place; any other level stops
			// it. The preview button follows the same result.
			bool canPreview = LevelManager.CanPreviewForLevel(level);
			if (canPreview)
			{
				_previewControl.RestartPreview(level, DataProvider);
				ExecutePostPreviewChecks();
			}
			else
			{
				StopPreview(false);
			}
			_previewButton.Enabled = canPreview;

			CheckDesignerStatusForLevel(level);

			// With the setting off, the monitor controls are hidden and left as they are. With it
			// on, a level that cannot be monitored stops the monitor, unless the host has asked to
			// ignore selection changes.
			bool monitorAdded = Properties.Settings.Default.ShowNetworkMonitor;
			networkMonitorMenuItem.Visible = monitorAdded;
			_networkMonitorButton.Visible = monitorAdded;
			if (monitorAdded)
			{
				bool canMonitor = NetworkMonitorHost.CanMonitor(level);
				if (canMonitor)
				{
					_netMonitorHost.SetSelectedLevel(level);
				}
				else if (!_netMonitorHost.IgnoreSelectionChange)
				{
					StopNetworkMonitor();
				}
				networkMonitorMenuItem.Enabled = canMonitor;
				_networkMonitorButton.Enabled = canMonitor;
			}

			CheckTimelineVisibility();

			SetPreviewMenuItemState(level, canPreview);
		}

		private void CheckDesignerStatusForLevel(ILevel level)
		{
			// Only scheduled content, regions and templates can be shown in the designer. A
			// suitable selection refreshes the designer only if it is already visible; any other
			// selection stops it.
			bool templateDesignerFunctional = level is ScheduledContent || level is ScheduledFormatTemplateRegion || level is ScheduledFormatTemplate;
			if (templateDesignerFunctional)
			{
				if (_templateDesignerControl.Visible)
				{
					ShowTemplateDesigner();
				}
			}
			else
			{
				StopTemplateDesigner();
			}

			templateLayoutMenuItem.Enabled = templateDesignerFunctional;
			_designButton.Enabled = templateDesignerFunctional;
		}
	}
}
