/*
 * Builds the deploy, broadcasting, send-command, disk-deploy, cut/copy/paste, delete and
 * plugin-command entries of the tree grid's context menu for the selected level. Each Add* method
 * appends items straight to treeGridContextMenu, so the order in which they are called sets the
 * menu layout; most insert a separator only when the menu already has entries. Each item carries
 * its target in Tag, and the click handlers cast Tag back to the exact type that was stored.
 * Broadcasting commands use a modal dialog, and the start and stop paths first go through
 * HandlePendingChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Channels;
using ContentManager.UI.Contents;
using ContentManager.UI.Deployment;
using ContentManager.UI.Forms;
using ContentManager.UI.Plugins;
using ContentManager.UI.Properties;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.Wpf;
using ZalvaTro.Deploy;
using ZalvaTro.ManagerContracts;
using ZalvaTro.ManagerContracts.Contents;
using ZalvaTro.ManagerContracts.Plugins;

namespace ContentManager.UI
{
	public partial class MainForm : Form, IDialogParent
	{
		/// <summary>
		/// Returns a completed Task so it can be passed as the Task-returning callback that
		/// HandlePendingChanges takes. The dialog itself runs modally and synchronously before that
		/// Task is returned.
		/// </summary>
		private Task SendStartStopBroadcasting(Channel channel, bool isPlaying)
		{
			// Stops early, with only an error box, when the remote connection properties found for
			// the channel are not valid. The broadcast dialog is then never opened.
			if (!SftpConnectionProperties.IsValid(SftpConnectionProperties.FindRemoteConnectionProperties(channel)))
			{
				MessageBox.Show($"Cannot complete action: Incomplete connection properties. Check the " +
				                $"properties using the {"Takeover".ToLower()}'s properties dialog.",
					"Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				return Task.CompletedTask;
			}
			// The dialog gets parallel one-element lists, pairing this single attributes object
			// with the channel's DeploymentId. IsPlaying carries the choice between start and
			// stop.
			var deploymentAttributes = new DeploymentAttributes { IsPlaying = isPlaying };
			using (var dialog = new ChannelBroadcastDialog())
			{
				dialog.SetData(channel, DataProvider, new List<DeploymentAttributes> { deploymentAttributes }, new List<string> { channel.DeploymentId }, Controller.LayerFactory);
				dialog.ShowDialog();
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// async void because it is an event handler, so exceptions from the awaited work are not
		/// returned to any caller.
		/// </summary>
		private async void LevelRefreshBroadcastingMenuItem_Click(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem)sender;
			var channel = (Channel)item.Tag;

			if (!Controller.CanStartStopBroadcasting(channel)) return;

			// Only a channel with unsaved changes is routed through HandlePendingChanges. A clean
			// channel refreshes directly.
			if (channel.IsDirty)
			{
				await HandlePendingChanges(() => RefreshBroadcasting(channel));
			}
			else
			{
				await RefreshBroadcasting(channel);
			}
		}

		private async void LevelStartBroadcastingMenuItem_Click(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem)sender;
			var channel = (Channel)item.Tag;

			// Start and stop use CheckStartStopBroadcasting, while refresh uses
			// CanStartStopBroadcasting. Either way, a false result ends the click with nothing
			// sent.
			if (!Controller.CheckStartStopBroadcasting(channel)) return;

			// Unlike refresh, start and stop always pass through HandlePendingChanges, whether or
			// not the channel is dirty.
			await HandlePendingChanges(() => SendStartStopBroadcasting(channel, true));
		}

		private async void LevelStopBroadcastingMenuItem_Click(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem)sender;
			var channel = (Channel)item.Tag;

			if (!Controller.CheckStartStopBroadcasting(channel)) return;

			await HandlePendingChanges(() => SendStartStopBroadcasting(channel, false));
		}

		private void DeployToDiskMenuItem_Click(object sender, EventArgs e)
		{
			// Compares the exact modifier state. Shift alone gives true; Ctrl+Shift or no modifier
			// gives false.
			var deploySourceLocationOnly = (ModifierKeys == Keys.Shift);

			var item = (ToolStripMenuItem)sender;
			var machine = (Machine)item.Tag;

			var dispatcher = new DeploymentDialogDispatcher(this, DeploymentMode.Default);
			// A new dispatcher and deployment controller are created for each click and are not
			// kept after DeployToDisk returns.
			var deploymentController = Controller.CreateDeploymentController(dispatcher, false);
			deploymentController.DeployToDisk(machine, deploySourceLocationOnly);
		}

		private void AddDeployMenuItem(ILevel level)
		{
			// Only a Location, or a Channel whose IsCloudApp is false, passes. Any other level
			// returns without adding anything.
			switch (level)
			{
				case Location _:
					break;
				case Channel { IsCloudApp: false }:
					break;
				default:
					return;
			}

			// Enabled is false while impersonating. Otherwise it is true for a Location, and true
			// for a Channel only when that channel is Enabled.
			var item = new ToolStripMenuItem
			{
				Text = "&Deploy...",
				Tag = level,
				Enabled = !DataProvider.IsImpersonating && (!(level is Channel) || ((Channel)level).Enabled)
			};
			item.Click += LevelDeployMenuItem_Click;
			treeGridContextMenu.Items.Add(item);

			// Matches only when the runtime type is exactly Channel, not a subtype. The three
			// broadcasting items follow Channel.Enabled alone and ignore impersonation.
			if (level.GetType().Equals(typeof(Channel)))
			{
				var refreshBroadcastingMenuItem = new ToolStripMenuItem
				{
					Text = @"Refresh &Broadcasting Status",
					Tag = level,
					Enabled = ((Channel)level).Enabled
				};
				refreshBroadcastingMenuItem.Click += LevelRefreshBroadcastingMenuItem_Click;
				treeGridContextMenu.Items.Add(refreshBroadcastingMenuItem);

				var startBroadcastingMenuItem = new ToolStripMenuItem
				{
					Text = @"&Start Broadcasting",
					Tag = level,
					Enabled = ((Channel)level).Enabled
				};
				startBroadcastingMenuItem.Click +=LevelStartBroadcastingMenuItem_Click;
				treeGridContextMenu.Items.Add(startBroadcastingMenuItem);

				var stopBroadcastingMenuItem = new ToolStripMenuItem
				{
					Text = @"S&top Broadcasting",
					Tag = level,
					Enabled = ((Channel)level).Enabled
				};
				stopBroadcastingMenuItem.Click += LevelStopBroadcastingMenuItem_Click;
				treeGridContextMenu.Items.Add(stopBroadcastingMenuItem);
			}
		}

		private void AddSendCommandMenuItem(ILevel level)
		{
			// Accepts a Company, a Location, or a Machine whose DeploymentType is neither Wifi nor
			// CloudWifi. For example, a CloudWifi machine gets no Send Command item.
			switch (level)
			{
				case Company _:
				case Location _:
				case Machine { DeploymentType: not MachineDeploymentType.Wifi and not MachineDeploymentType.CloudWifi }:
					break;
				default:
					return;
			}

			var sendCommandMenuItem = new ToolStripMenuItem("&Send Command...")
			{
				Tag = level
			};
			sendCommandMenuItem.Click += SendCommandMenuItem_Click;
			treeGridContextMenu.Items.Add(sendCommandMenuItem);
		}

		/// <summary>
		/// Disabled while impersonating. Shift is read only at click time in
		/// DeployToDiskMenuItem_Click, not when the item is built.
		/// </summary>
		private void AddDeployToDiskMenuItem(Machine machine)
		{
			var item = new ToolStripMenuItem
			{
				Enabled = !DataProvider.IsImpersonating,
				Text = @"Deploy to Dis&k...",
				Tag = machine,
			};
			item.Click += DeployToDiskMenuItem_Click;
			treeGridContextMenu.Items.Add(item);
		}

		private void AddCutCopyPasteMenuItems(ILevel level, bool canDelete)
		{
			// Items are gathered here first so the method knows whether any exist before it
			// decides on a leading separator.
			var items = new List<ToolStripMenuItem>();

			// CanCutOrCopy is called on the type, while CanPaste below goes through the
			// _treeGridCutCopyPasteController instance and also receives DataProvider.
			if (TreeGridCutCopyPasteController.CanCutOrCopy(level))
			{
				// Cut is offered only when the caller reports the level as deletable. Copy needs
				// only CanCutOrCopy.
				if (canDelete)
				{
					var cutItem = new ToolStripMenuItem("Cut")
					{
						Tag = level,
						ShortcutKeys = Keys.Control | Keys.X,
						ShowShortcutKeys = true
					};
					// The handler reads its level back from the item's Tag rather than using the
					// method parameter.
					cutItem.Click += (_, _) =>
					{
						var level = (ILevel)cutItem.Tag;
						HandleCut(level);
					};
					items.Add(cutItem);
				}
				var copyItem = new ToolStripMenuItem("Copy")
				{
					Tag = level,
					ShortcutKeys = Keys.Control | Keys.C,
					ShowShortcutKeys = true
				};
				copyItem.Click += (_, _) =>
				{
					var level = (ILevel)copyItem.Tag;
					HandleCopy(level);
				};
				items.Add(copyItem);
			}
			if (_treeGridCutCopyPasteController.CanPaste(level, DataProvider, out var multiplePaste))
			{
				// When multiplePaste is set, two items replace the single Paste: Paste Into uses
				// Ctrl+V and PasteMenuItem_Click, and Paste Below uses Ctrl+Shift+V and
				// PasteBelowMenuItem_Click.
				if (multiplePaste)
				{
					var pasteIntoItem = new ToolStripMenuItem("Paste Into")
					{
						Tag = level,
						ShortcutKeys = Keys.Control | Keys.V,
						ShowShortcutKeys = true
					};
					pasteIntoItem.Click += PasteMenuItem_Click;
					items.Add(pasteIntoItem);
					var pasteBelowItem = new ToolStripMenuItem("Paste Below")
					{
						Tag = level,
						ShortcutKeys = Keys.Control | Keys.Shift | Keys.V,
						ShowShortcutKeys = true
					};
					pasteBelowItem.Click += PasteBelowMenuItem_Click;
					items.Add(pasteBelowItem);
				}
				else
				{
					var menuItem = new ToolStripMenuItem("Paste")
					{
						Tag = level,
						ShortcutKeys = Keys.Control | Keys.V,
						ShowShortcutKeys = true
					};
					menuItem.Click += PasteMenuItem_Click;
					items.Add(menuItem);
				}
			}

			// A separator is added only when there is something to separate. If no items were
			// built, or the menu is still empty, none is added, so the menu never starts with a
			// separator.
			if (items.Count > 0 && treeGridContextMenu.Items.Count > 0)
			{
				var separator = new ToolStripSeparator();
				treeGridContextMenu.Items.Add(separator);
			}

			foreach (var item in items)
			{
				treeGridContextMenu.Items.Add(item);
			}
		}

		private void AddDeleteMenuItem(ILevel level)
		{
			// Unlike the cut/copy/paste group, Delete always adds its item, so this check only
			// guards against a leading separator.
			if (treeGridContextMenu.Items.Count > 0)
			{
				var separator = new ToolStripSeparator();
				treeGridContextMenu.Items.Add(separator);
			}

			var item = new ToolStripMenuItem("&Delete")
			{
				Tag = level
			};
			item.Click += TreeItemDeleteClick;
			treeGridContextMenu.Items.Add(item);
		}

		private void AddPluginMenuItems(ILevel level)
		{
			// The first matching case wins. A level matching none of these types adds no plugin
			// items.
			switch (level)
			{
				case ScheduledCategory sc:
					AddPluginMenuItemsForScheduledCategory(sc);
					break;
				case ScheduledFormatTemplateRegion sr:
					AddPluginMenuItemsForScheduledRegion(sr);
					break;
				case ScheduledFormatTemplate st:
					AddPluginMenuItemsForScheduledTemplate(st);
					break;
				case ScheduledContent ss:
					AddPluginMenuItemsForScheduledContent(ss);
					break;
				case Channel c:
					AddPluginMenuItemsForChannel(c);
					break;
				case Company co:
					AddPluginMenuItemsForCompany(co);
					break;
				case Location l:
					AddPluginMenuItemsForLocation(l);
					break;
			}
		}

		private void AddPluginMenuItemsForScheduledContent(ScheduledContent scheduledContent)
		{
			// The model object is wrapped in a plugin-facing adapter. The helper returns tuples of
			// plugin, adapter and command, and each tuple becomes one item captioned from the
			// command.
			var pScheduledContent = new PluginScheduledContent(scheduledContent);
			var pluginUiHelper = new PluginUiHelper(_pluginManager);
			var commandInfos = pluginUiHelper.ScheduledContentCommandInfos(pScheduledContent);
			// With no commands, the method returns before adding a separator, so no separator is
			// left dangling.
			if (commandInfos.Count <= 0) return;

			if (treeGridContextMenu.Items.Count > 0)
				treeGridContextMenu.Items.Add(new ToolStripSeparator());

			foreach (var tuple in commandInfos)
			{
				var menuItem = new ToolStripMenuItem(tuple.Item3.Caption) { Tag = tuple };
				menuItem.Click += TreeItemPluginScheduledContentCommandClick;
				treeGridContextMenu.Items.Add(menuItem);
			}
		}

		/// <summary>
		/// Static because all it needs travels in the Tag. The cast must match the tuple type
		/// stored by AddPluginMenuItemsForScheduledContent, or it throws InvalidCastException.
		/// </summary>
		private static void TreeItemPluginScheduledContentCommandClick(object sender, EventArgs e)
		{
			var tuple = (Tuple<INetworkTreePlugin, PluginScheduledContent, CommandInfo>)((ToolStripMenuItem)sender).Tag;
			INetworkTreePlugin plugin = tuple.Item1;
			IScheduledContent sc = tuple.Item2;
			CommandInfo commandInfo = tuple.Item3;
			plugin.ExecuteScheduledContentCommand(sc, commandInfo);
		}

		/// <summary>
		/// Works the same way as the scheduled-content version, but uses the category adapter and
		/// ScheduledCategoryCommandInfos.
		/// </summary>
		private void AddPluginMenuItemsForScheduledCategory(ScheduledCategory scheduledCategory)
		{
			var pScheduledCategory = new PluginScheduledCategory(scheduledCategory);
			var pluginUiHelper = new PluginUiHelper(_pluginManager);
			var commandInfos = pluginUiHelper.ScheduledCategoryCommandInfos(pScheduledCategory);
			if (commandInfos.Count <= 0) return;

			if (treeGridContextMenu.Items.Count > 0)
				treeGridContextMenu.Items.Add(new ToolStripSeparator());

			foreach (var tuple in commandInfos)
			{
				var menuItem = new ToolStripMenuItem(tuple.Item3.Caption) { Tag = tuple };
				menuItem.Click += TreeItemPluginScheduledCategoryCommandClick;
				treeGridContextMenu.Items.Add(menuItem);
			}
		}

		private static void TreeItemPluginScheduledCategoryCommandClick(object sender, EventArgs e)
		{
			// Unpacks the tuple stored by AddPluginMenuItemsForScheduledCategory and passes the
			// adapter to the plugin as IScheduledCategory.
			var tuple = (Tuple<INetworkTreePlugin, PluginScheduledCategory, CommandInfo>)((ToolStripMenuItem)sender).Tag;
			INetworkTreePlugin plugin = tuple.Item1;
			IScheduledCategory sc = tuple.Item2;
			CommandInfo commandInfo = tuple.Item3;
			plugin.ExecuteScheduledCategoryCommand(sc, commandInfo);
		}

		/// <summary>
		/// Works the same way for template regions: the region is wrapped in PluginScheduledRegion
		/// and its commands come from ScheduledRegionCommandInfos.
		/// </summary>
		private void AddPluginMenuItemsForScheduledRegion(ScheduledFormatTemplateRegion scheduledRegion)
		{
			var pScheduledRegion = new PluginScheduledRegion(scheduledRegion);
			var pluginUiHelper = new PluginUiHelper(this._pluginManager);
			var commandInfos = pluginUiHelper.ScheduledRegionCommandInfos(pScheduledRegion);
			if (commandInfos.Count <= 0) return;

			if (treeGridContextMenu.Items.Count > 0)
				treeGridContextMenu.Items.Add(new ToolStripSeparator());

			foreach (var tuple in commandInfos)
			{
				var menuItem = new ToolStripMenuItem(tuple.Item3.Caption) { Tag = tuple };
				menuItem.Click += TreeItemPluginScheduledRegionCommandClick;
				treeGridContextMenu.Items.Add(menuItem);
			}
		}

		private static void TreeItemPluginScheduledRegionCommandClick(object sender, EventArgs e)
		{
			// The tuple type here must stay in step with what ScheduledRegionCommandInfos returns.
			var tuple = (Tuple<INetworkTreePlugin, PluginScheduledRegion, CommandInfo>)((ToolStripMenuItem)sender).Tag;
			INetworkTreePlugin plugin = tuple.Item1;
			IScheduledRegion sc = tuple.Item2;
			CommandInfo commandInfo = tuple.Item3;
			plugin.ExecuteScheduledRegionCommand(sc, commandInfo);
		}

		/// <summary>
		/// Works the same way for scheduled templates, using PluginScheduledTemplate and
		/// ScheduledTemplateCommandInfos.
		/// </summary>
		private void AddPluginMenuItemsForScheduledTemplate(ScheduledFormatTemplate scheduledTemplate)
		{
			var pScheduledTemplate = new PluginScheduledTemplate(scheduledTemplate);
			var pluginUiHelper = new PluginUiHelper(this._pluginManager);
			var commandInfos = pluginUiHelper.ScheduledTemplateCommandInfos(pScheduledTemplate);
			if (commandInfos.Count <= 0) return;

			if (treeGridContextMenu.Items.Count > 0)
				treeGridContextMenu.Items.Add(new ToolStripSeparator());

			foreach (var tuple in commandInfos)
			{
				var menuItem = new ToolStripMenuItem(tuple.Item3.Caption) { Tag = tuple };
				menuItem.Click += TreeItemPluginScheduledTemplateCommandClick;
				treeGridContextMenu.Items.Add(menuItem);
			}
		}

		private static void TreeItemPluginScheduledTemplateCommandClick(object sender, EventArgs e)
		{
			// Unpacks the stored tuple and runs the command on the plugin with the template
			// adapter passed as IScheduledTemplate.
			var tuple = (Tuple<INetworkTreePlugin, PluginScheduledTemplate, CommandInfo>)((ToolStripMenuItem)sender).Tag;
			INetworkTreePlugin plugin = tuple.Item1;
			IScheduledTemplate sc = tuple.Item2;
			CommandInfo commandInfo = tuple.Item3;
			plugin.ExecuteScheduledTemplateCommand(sc, commandInfo);
		}

		/// <summary>
		/// A Channel is exposed to plugins as a scheduled player, so its commands come from
		/// ScheduledPlayerCommandInfos.
		/// </summary>
		private void AddPluginMenuItemsForChannel(Channel channel)
		{
			var pScheduledPlayer = new PluginScheduledPlayer(channel);
			var pluginUiHelper = new PluginUiHelper(this._pluginManager);
			var commandInfos = pluginUiHelper.ScheduledPlayerCommandInfos(pScheduledPlayer);
			if (commandInfos.Count <= 0) return;

			if (treeGridContextMenu.Items.Count > 0)
				treeGridContextMenu.Items.Add(new ToolStripSeparator());

			foreach (var tuple in commandInfos)
			{
				var menuItem = new ToolStripMenuItem(tuple.Item3.Caption) { Tag = tuple };
				menuItem.Click += TreeItemPluginScheduledPlayerCommandClick;
				treeGridContextMenu.Items.Add(menuItem);
			}
		}

		private static void TreeItemPluginScheduledPlayerCommandClick(object sender, EventArgs e)
		{
			// The Tag holds a PluginScheduledPlayer tuple built from a Channel. The adapter is
			// passed on as IScheduledPlayer.
			var tuple = (Tuple<INetworkTreePlugin, PluginScheduledPlayer, CommandInfo>)((ToolStripMenuItem)sender).Tag;
			INetworkTreePlugin plugin = tuple.Item1;
			IScheduledPlayer sc = tuple.Item2;
			CommandInfo commandInfo = tuple.Item3;
			plugin.ExecuteScheduledPlayerCommand(sc, commandInfo);
		}

		/// <summary>
		/// Works the same way for locations, with PluginLocation and LocationCommandInfos.
		/// AddPluginMenuItems has a Company case, but its helper is not among these methods.
		/// </summary>
		private void AddPluginMenuItemsForLocation(Location location)
		{
			var pLocation = new PluginLocation(location);
			var pluginUiHelper = new PluginUiHelper(this._pluginManager);
			var commandInfos = pluginUiHelper.LocationCommandInfos(pLocation);
			if (commandInfos.Count <= 0) return;

			if (treeGridContextMenu.Items.Count > 0)
				treeGridContextMenu.Items.Add(new ToolStripSeparator());

			foreach (var tuple in commandInfos)
			{
				var menuItem = new ToolStripMenuItem(tuple.Item3.Caption) { Tag = tuple };
				menuItem.Click += TreeItemPluginLocationCommandClick;
				treeGridContextMenu.Items.Add(menuItem);
			}
		}

		private static void TreeItemPluginLocationCommandClick(object sender, EventArgs e)
		{
			// Unpacks the stored tuple and passes the location adapter to ExecuteLocationCommand
			// as ILocation.
			var tuple = (Tuple<INetworkTreePlugin, PluginLocation, CommandInfo>)((ToolStripMenuItem)sender).Tag;
			INetworkTreePlugin plugin = tuple.Item1;
			ILocation loc = tuple.Item2;
			CommandInfo commandInfo = tuple.Item3;
			plugin.ExecuteLocationCommand(loc, commandInfo);
		}
	}
}
