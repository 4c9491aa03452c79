/*
 * Handles the main window's startup, shutdown and cross-thread event plumbing. On load it sets up
 * the OIDC session, closes the splash screen after a fixed delay, and checks the license; only
 * then does it reveal the form and open the default connection. Keyboard input on the tree grid
 * routes Delete and Ctrl+X/C/V to delete and clipboard operations on the first selected level. The
 * timeline pulls its visible row count and row items from the tree grid and controller through
 * events. Controller and OIDC events raised off the UI thread are re-posted with BeginInvoke, and
 * an expired refresh token starts a loop that retries cloud sign-on or closes a hosted database.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Net.Http.Headers;
using System.Windows.Interop;
using Infragistics.Win.UltraWinMaskedEdit;
using Infragistics.Win;
using NineRays.Windows.Forms;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.Saving;
using ContentManager.Util;
using ZalvaTro.Download;
using ContentManager.UI.Subjects;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared;
using ContentManager.UI.Opening;
using ContentManager.UI.Settings;
using Microsoft.Win32;
using Environment = System.Environment;
using ContentManager.UI.Plugins;
using ContentManager.UI.Timelines;
using ContentManager.UI.Wpf;
using static Logging;
using ContentManager.UI.Controls;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Wpf.Opening;
using Enum = System.Enum;
using System.Web;
using System.ComponentModel.Design;
using ZALVATRO.CmCpWebShared;
using Timeline = ContentManager.UI.Timelines.Timeline;

namespace ContentManager.UI
{
	public partial class MainForm : Form, UI.Wpf.IDialogParent
	{
		/// <summary>
		/// Scans Application.OpenForms on every read instead of caching a reference, so it returns
		/// the first open MainForm and throws when none is open, for example before the form is
		/// shown or after it has closed.
		/// </summary>
		internal static MainForm Instance
		{
			get
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is MainForm mainForm)
						return mainForm;
				}
				throw new InvalidOperationException("MainForm cannot be found.");
			}
		}

		private void TreeGrid_KeyUp(object sender, KeyEventArgs e)
		{
			// Delete without Alt acts only on the first selected level, and only when LevelManager
			// allows that item to be deleted.
			if (e.KeyValue == (int)Keys.Delete && !e.Alt)
			{
				var level = Controller.FirstSelectedTreeGridNodeAsLevel();
				if (level != null && LevelManager.CanDeleteTreeItem(level))
				{
					DeleteTreeItems(level, false);
				}
			}
			else if (e.Control)
			{
				if (e.KeyCode == Keys.X || e.KeyCode == Keys.C || e.KeyCode == Keys.V)
				{
					HandleKeyBasedCutCopyPaste(e);
				}
			}
		}

		private void HandleKeyBasedCutCopyPaste(KeyEventArgs e)
		{
			var level = Controller.FirstSelectedTreeGridNodeAsLevel();
			if (level == null)
			{
				return;
			}

			// Cut needs both the copy permission and the delete permission, since the item leaves
			// its place; copy needs only the first. For paste, the controller decides whether the
			// target accepts the clipboard and whether paste-below is allowed.
			if (e.KeyCode == Keys.X && TreeGridCutCopyPasteController.CanCutOrCopy(level)
				&& LevelManager.CanDeleteTreeItem(level))
			{
				HandleCut(level);
			}
			else if (e.KeyCode == Keys.C && TreeGridCutCopyPasteController.CanCutOrCopy(level))
			{
				HandleCopy(level);
			}
			else if (e.KeyCode == Keys.V && _treeGridCutCopyPasteController.CanPaste(level, DataProvider, out var isPasteBelowSupported))
			{
				// With Alt held, paste-below runs only when it is supported; if it is not
				// supported, nothing happens rather than falling back to a normal paste.
				if (e.Alt & isPasteBelowSupported)
				{
					HandlePasteBelowClick(level);
				}
				else if (!e.Alt)
				{
					HandlePasteClick(level);
				}
			}
		}

		// ReSharper disable LocalizableElement

		private void ViewMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			// Re-reads each dock pane's closed state every time the View menu opens, so the check
			// marks follow panes that were closed or opened elsewhere.
			viewAppsMenuItem.Checked = ultraDockManager1.ControlPanes[AppsPaneKey].Closed == false;
			viewTemplatesMenuItem.Checked = ultraDockManager1.ControlPanes[TemplatesPaneKey].Closed == false;
			viewUsersMenuItem.Checked = ultraDockManager1.ControlPanes[UsersPaneKey].Closed == false;
			viewGroupsMenuItem.Checked = ultraDockManager1.ControlPanes[GroupsPaneKey].Closed == false;
			viewContentMenuItem.Checked = ultraDockManager1.ControlPanes[ContentPaneKey].Closed == false;
		}

		private async void MainForm_Load(object sender, EventArgs e)
		{
			_loggedInUser = Authentication.InitializeLoggedInUser();
			var cmSettingsFactory = new CmSettingsFactory();
			_oidcSession = new OidcSession(this, cmSettingsFactory, new SettingsWriter());
			_oidcSession.RefreshTokenExpired += OidcSession_RefreshTokenExpired;

			// The two-second wait comes before the license check, so every launch pays it whatever
			// the outcome.
			await Task.Delay(2000);
			// We close the splash screen after this delay to give MainForm a chance to initialize.
			SplashScreen?.Close();

			// When the license check fails, nothing below runs: opacity is not raised, no
			// connection opens and the launch info dialog is not shown.
			var licenseOk = await CheckLicense();
			if (licenseOk)
			{
				// Show the MainForm.
				// We originally made the MainForm completely transparent (Opacity = 0) so that
				// it wouldn't be visible and danced around while it's initializing, especially
				// if there are machine-size-dependent things it's doing, such as docking the
				// timeline at the bottom of the form (on laptops, the timeline would be off-screen
				// when the form first loaded and then jump back onto the screen).
				Opacity = 100;

				// The connection controller is built with the user and OIDC session created at the
				// top of this handler, so those must be initialized first.
				var openConnectionController = new OpenDefaultConnectionController(
					_loggedInUser, _oidcSession, DataProvider, Controller.CloudSubjectContainer, this);
				var result = await openConnectionController.ExecuteAsync();
				await HandleOpenConnectionResult(openConnectionController, result);
				LaunchInfoDialog.ShowInfoDialog(this);
			}
		}

		#region Timeline

		private void RefreshTimeline()
		{
			_timeline?.InvalidateRows();
		}

		public void LoadTimeline(Timeline timeline)
		{
			// The timeline asks for data on demand: its visible row count comes from the tree
			// grid's active port and its items from the controller, which keeps timeline rows
			// aligned with tree grid rows.
			_timeline = timeline;
			_timeline.NeedItems += Timeline_NeedItems;
			_timeline.NeedVisibleRowCount += Timeline_NeedVisibleRowCount;
		}

		private void Timeline_NeedVisibleRowCount(object sender, NeedRowCountEventArgs e)
		{
			e.RowCount = _treeGrid.ActivePort.VisibleRowsCount;
		}

		private void Timeline_NeedItems(object sender, NeedItemsEventArgs e)
		{
			// The same index selects the timeline row and is passed to the controller, so row 3
			// loads the items for timeline row 3.
			var timelineRow = _timeline.Rows[e.RowIndex];
			Controller.LoadTimelineItems(timelineRow, e.RowIndex);
		}

		#endregion

		#region Shutdown

		/// <summary>
		/// Any exception from the closing work is logged and shown; then, after a one-second pause,
		/// the close is cancelled.
		/// </summary>
		private async void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				await OnFormClosingCore(e);
			}
			catch (Exception x)
			{
				Logger.Error("Unexpected exception in FormClosing", x);
				MessageBox.Show("Unexpected exception in FormClosing " + x.Message);
				System.Threading.Thread.Sleep(1000);
				e.Cancel = true;
			}
		}

		#endregion 
		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Removes this form's subscription to the static system time-changed event once the
			// form has closed.
			SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
		}

		private static void SystemEvents_TimeChanged(object sender, EventArgs e)
		{
			var now = DateTime.Now;
			var timeZoneInfo = TimeZoneInfo.Local;
			// Chooses the daylight or standard zone name according to whether daylight saving is
			// in effect at the new local time.
			var timeZoneName = timeZoneInfo.IsDaylightSavingTime(now)
				? timeZoneInfo.DaylightName
				: timeZoneInfo.StandardName;
			Logger.Info($"Time changed; local time is now {now:G}. Time zone: {timeZoneName}.");
		}

		/// <summary>
		/// Recomputed from the form's current size on every read, so it follows resizing.
		/// </summary>
		private Size ContentPreviewSize => PreviewUtil.ContentPreviewSize(Size);

		#region InfragisticsLongOperations event handlers for delegating to methods on controller.

		private void Controller_ShowStatusRequested(object sender, ShowStatusEventArgs e)
		{
			// These handlers may be raised from worker threads. In that case each re-posts itself
			// to the UI thread with the same sender and arguments and returns, so the
			// control-touching call below runs only on the UI thread.
			if (InvokeRequired)
			{
				BeginInvoke(new Action<object, ShowStatusEventArgs>(Controller_ShowStatusRequested), new[] { sender, e });
				return;
			}
			SetStatusText(e.StatusMessage, e.IsWarning, e.DetailedText);
		}

		private void Controller_CheckPreviewRestartRequested(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<object, EventArgs>(Controller_CheckPreviewRestartRequested), new[] { sender, e });
				return;
			}
			CheckForPreviewRestart();
		}

		private void Controller_RefreshTimelineRequested(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<object, EventArgs>(Controller_RefreshTimelineRequested), new[] { sender, e });
				return;
			}
			RefreshTimeline();
		}

		#endregion

		#region Plugins

		private void InitializePluginManager()
		{
			// Calling this more than once keeps the existing manager; DisposePluginManager clears
			// the field so a later call can create a new one. Catalogs and DLLs both come from the
			// same plugins directory.
			if (_pluginManager != null)
				return;
			_pluginManager = new NetworkTreePluginManager(this)
			{
				CatalogDirectories = new[] { Paths.ContentManagerPluginsPath },
				DllDirectory = Paths.ContentManagerPluginsPath,
			};
			_pluginManager.Initialize();
		}

		private void DisposePluginManager()
		{
			if (_pluginManager != null)
			{
				_pluginManager.Dispose();
				_pluginManager = null;
			}
		}

		#endregion

		private void GroupGridControl_NeedUserGridReloaded(object sender, EventArgs e)
		{
			// This gets raised when group membership is edited from the User panel.
			_userGridControl.LoadData(Controller.AdminCenterDataContainer);
		}

		#region external api access token (currently only relevant for ZALVATRO cloud)

		private async void OidcSession_RefreshTokenExpired(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				// Off the UI thread, the handler is posted as a Func<Task> and the resulting task
				// is not awaited here.
				BeginInvoke(new Func<Task>(HandleRefreshTokenExpired));
				return;
			}
			await HandleRefreshTokenExpired();
		}

		private async Task HandleRefreshTokenExpired()
		{
			var msg = "Access token has expired. You need to log in again to continue.";
			// Hosted storage is the only case below where the database is closed, so the warning
			// mentions closing only then.
			if (DataProvider.ConnectionInfo is { StorageType: StorageType.Hosted })
			{
				msg += " The database will close if not logged in.";
			}
			MessageBox.Show(this, msg, "Access Token Expired",
				MessageBoxButtons.OK, MessageBoxIcon.Stop);
			var repeat = true;
			// Each pass logs out and, for a cloud database, tries a fresh sign-on. A failed hosted
			// sign-on with unsaved changes asks before closing, and answering No runs another pass
			// so the user can sign in again instead of losing work.
			while (repeat)
			{
				DataModel.User user = null;
				try
				{
					await _oidcSession.LogoutOidcAsync(_loggedInUser);
					fileLogoffZalvatroCloudMenuItem.Enabled = false;
					// A fresh sign-on is attempted only for a ZALVATRO cloud database; for any
					// other connection user stays null and the not-signed-in branch below always
					// runs.
					if (DataProvider.Settings?.IsZalvatroCloudDatabase == true)
					{
						user = await Authentication.SignOnUserZalvatroCloudAsync(_loggedInUser,
							DataProvider.Settings.ZalvatroCloudCompanyId, this, DataProvider.ConnectionInfo?.ToString(),
							_oidcSession, false);
					}
				}
				catch (Exception exc)
				{
					Logger.Error("Unexpected exception when re-logging into OIDC.", exc);
				}
				// Cleared before the outcome is judged; only the No answer below sets it again.
				repeat = false;
				if (user == null)
				{
					if (DataProvider.ConnectionInfo != null &&
						DataProvider.ConnectionInfo.StorageType == StorageType.Hosted)
					{
						var doClose = true;
						if (DataProvider.IsDirty)
						{
							msg = "The database will close and unsaved changes will be lost." +
							      " Are you sure you want to continue?";
							var response = MessageBox.Show(this, msg, "Close database?",
								MessageBoxButtons.YesNo, MessageBoxIcon.Question);
							if (response == DialogResult.No)
							{
								doClose = false;
								repeat = true;
							}
						}
						if (doClose)
						{
							await CloseAndRefreshViews();
						}
					}
					else
					{
						// Non-hosted connections are not closed. The session is logged out again
						// and the user is told that cloud operations stay unavailable until a
						// restart.
						try
						{
							await _oidcSession.LogoutOidcAsync(_loggedInUser);
							fileLogoffZalvatroCloudMenuItem.Enabled = false;
						}
						catch (Exception exc)
						{
							Logger.Error("Unexpected exception when logging out of OIDC.", exc);
						}
						msg = "You currently are not logged in to ZALVATRO Cloud." +
						       Environment.NewLine +
						       "Consequently, you will not be able to perform operations that require ZALVATRO Cloud access." +
						       Environment.NewLine +
						       "Try restarting " + Paths.ProductName + " to regain access.";
						MessageBox.Show(this, msg, "Content Experience Builder", MessageBoxButtons.OK,
							MessageBoxIcon.Stop);
					}
				}
				user = null;
			}
		}

		#endregion
	}
}
