/*
 * Shows deployment and app-publishing dialogs for the deployment logic, mostly parented to the
 * main form passed in. Each DeploymentDialog is paired with its own DeploymentController in a
 * dictionary. The SingleDeploymentDialog uses the one Controller property. In both cases the close
 * handler unsubscribes itself and calls NotifyDeploymentCompleted. The publish dialogs build or
 * return a view model and report whether the user confirmed. Invoke runs asynchronous work on the
 * main form's thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Apps;
using ContentManager.UI.Forms;
using ContentManager.UI.Forms.Deployment;
using ContentManager.UI.Settings;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Cloud.Apps;
using ContentManager.UI.Wpf.Deployment;
using ZalvaTro.Base;
using ZalvaTro.Deploy;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf;
using MainForm = ContentManager.UI.MainForm;
using UiUtil = ContentManager.UI.Utilities.UiUtil;

namespace ContentManager.UI.Deployment
{
	public class DeploymentDialogDispatcher : IDeploymentDialogDispatcher, IErrorMessageBoxDispatcher
	{
		public DeploymentDialogDispatcher(MainForm owner, DeploymentMode deploymentMode)
		{
			Owner = owner;
			DeploymentMode = deploymentMode;
		}

		/// <summary>
		/// Fixed at construction and passed into both deployment dialogs.
		/// </summary>
		private DeploymentMode DeploymentMode { get; }

		public bool ShowFolderBrowserDialog(string description, bool showNewFolderButton, string selectedPath, out string path)
		{
			return ContentManager.UI.Forms.DialogHelper.ShowFolderBrowserDialog(description, showNewFolderButton, selectedPath, Owner, out path);
		}

		public bool SaveFile(string filter, string defaultExt, string title, string fileName, out string saveFilepath)
		{
			return DialogHelper.SaveFile(filter, defaultExt, title, fileName, Owner, out saveFilepath);
		}

		public void ShowDeploymentDialog(IDataProviderHelper dataHelper, ILevel levelToDeploy, DeploymentOptions options, string deploymentId, MachineDeploymentType[] originalDeploymentTypes, DeploymentController controller)
		{
			// Each modeless dialog keeps its own controller, so a second deployment started before
			// the first closes does not disturb the first.
			var dlg = new DeploymentDialog(dataHelper, deploymentId, levelToDeploy, options, originalDeploymentTypes, DeploymentMode, new UserSettings());
			// Keyed by dialog instance so DeploymentDialog_FormClosed can notify the matching
			// controller.
			deploymentControllers[dlg] = controller;
			dlg.FormClosed += DeploymentDialog_FormClosed;
			dlg.Show(Owner);
			// Centres the dialog over the owner after showing it. For example, an owner at (100,
			// 50) sized 800x600 with a 400x300 dialog gives (100 + 200, 50 + 150) = (300, 200).
			dlg.Location = new System.Drawing.Point(Owner.Location.X + (Owner.Width - dlg.Width) / 2, Owner.Location.Y + (Owner.Height - dlg.Height) / 2);
		}

		public void ShowSingleDeploymentDialog(IDataProviderHelper dataHelper, Channel channel, DeploymentOptions options, string deploymentId, MachineDeploymentType originalDeploymentType, DeploymentController controller)
		{
			// Only one single-deployment controller is held at a time;
			// SingleDeploymentDialog_Closed notifies it and then clears it.
			Controller = controller;
			var dlg = new SingleDeploymentDialog(new ContentManager.UI.ViewModels.Deployment.DeploymentDialogViewModel(dataHelper, deploymentId, channel, options, originalDeploymentType, DeploymentMode));

			dlg.Closed += SingleDeploymentDialog_Closed;
			dlg.ShowDialogFromWinForms(Owner);
		}

		/// <summary>
		/// Returns true, with the dialog's view model, only when the result is OK; otherwise
		/// viewModel stays null. The using block disposes the dialog after the result is read.
		/// </summary>
		public bool ShowPublishAppDialog(IPlayerContext context, out PublishAppViewModel viewModel)
		{
			viewModel = null;
			var success = false;

			using (var dlg = new PublishAppDialog { Context = context, Owner = Owner, StartPosition = FormStartPosition.CenterParent })
			{
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					success = true;
					viewModel = dlg.ViewModel;
				}
				return success;
			}
		}

		/// <summary>
		/// The view model is assigned before the dialog opens, so the caller receives it even when
		/// this returns false. Name, description and condition come from defaultMachine and are
		/// null when it is null. A null dialog result counts as false.
		/// </summary>
		public bool ShowPublishCloudAppDialog(IPlayerContext context, IDataProviderHelper dataHelper, IAccessTokenContainer tokenContainer, Machine defaultMachine, out PublishCloudAppViewModel viewModel)
		{
			var settings = new CloudAccessSettings
			{
				BaseUrl = UiUtil.GetZalvatroCloudUrl(),
				TokenContainer = tokenContainer,
				CompanyId = dataHelper.Settings.ZalvatroCloudCompanyId
			};
			viewModel = new PublishCloudAppViewModel(settings, dataHelper.Settings.UploadConnectionProperties, context)
			{
				Name = defaultMachine?.Name,
				Description = defaultMachine?.Description,
				ConditionText = defaultMachine?.ConditionText
			};

			return new PublishCloudAppDialog(viewModel).ShowDialogFromWinForms(Owner) ?? false;
		}

		/// <summary>
		/// The view model reads cloudApp before the dialog opens, using Guid.Empty as the owner
		/// when there is no current user. Publish history is fetched through
		/// dataHelper.FindAllAppPublishHistory.
		/// </summary>
		public bool ShowPublishConfigurableCloudAppDialog(IPlayerContext context, IDataProviderHelper dataHelper, IAccessTokenContainer tokenContainer, CloudApp cloudApp, out ConfigurableCloudAppViewModel viewModel)
		{
			var cloudAccessSettings = new CloudAccessSettings
			{
				BaseUrl = UiUtil.GetZalvatroCloudUrl(),
				TokenContainer = tokenContainer,
				CompanyId = dataHelper.Settings.ZalvatroCloudCompanyId
			};

			var settings = new CloudAppSettings(cloudAccessSettings, dataHelper.Settings.UploadConnectionProperties, context, new UserSettings(), cloudApp)
			{
				GetHistory = dataHelper.FindAllAppPublishHistory
			};

			viewModel = new ConfigurableCloudAppViewModel(settings);
			var ownerId = dataHelper.User?.UniqueId ?? System.Guid.Empty;
			viewModel.Read(cloudApp, ownerId);

			return new ConfigurableCloudAppDialog(viewModel, Owner).ShowDialogFromWinForms(Owner) ?? false;
		}

		private void DeploymentDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			(sender as DeploymentDialog).FormClosed -= DeploymentDialog_FormClosed;
			// The dialog's controller is recorded when the dialog opens and is expected here.
			var controller = deploymentControllers[(DeploymentDialog)sender];
			// Dropping the entry releases the dictionary's reference to the closed dialog.
			deploymentControllers.Remove((DeploymentDialog)sender);
			controller.NotifyDeploymentCompleted();
		}

		/// <summary>
		/// Clearing Controller after notifying means the next ShowSingleDeploymentDialog call
		/// stores a fresh one.
		/// </summary>
		private void SingleDeploymentDialog_Closed(object sender, EventArgs e)
		{
			(sender as SingleDeploymentDialog).Closed -= SingleDeploymentDialog_Closed;
			Controller.NotifyDeploymentCompleted();
			Controller = null;
		}

		/// <summary>
		/// Returns the chosen interruption and playback settings on OK, and null for any other
		/// result.
		/// </summary>
		public DeploymentOptions ShowDeploymentAdvancedDialog()
		{
			using (var dlg = new DeploymentAdvancedDialog())
			{
				DeploymentOptions options = null;
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					options = new DeploymentOptions
					{
						InterruptionBehavior = dlg.InterruptionBehavior,
						PlayContentImmediately = dlg.PlayContentImmediately,
						PlayContentWhen = dlg.PlayContentWhen,
					};
				}
				return options;
			}
		}

		public void ShowErrorMessage(string message, string caption)
		{
			DialogHelper.ShowErrorMessage(message, caption, Owner);
		}

		private MainForm Owner { get; }
		private DeploymentController Controller { get; set; }
		private readonly Dictionary<DeploymentDialog, DeploymentController> deploymentControllers = new Dictionary<DeploymentDialog, DeploymentController>();

		/// <summary>
		/// Control.Invoke runs the delegate on the thread that owns the main form and waits for the
		/// delegate to return. The Task it produces is not kept, so work after its first await
		/// continues without this call waiting.
		/// </summary>
		public void Invoke(Func<System.Threading.Tasks.Task> action)
		{
			Owner.Invoke(action);
		}
	}
}
