/*
 * Runs one deployment behind a dialog. The constructor builds a DeploymentPublisher and subscribes
 * to its events. StartAsync runs Publisher.Deploy on a thread-pool task, and the event handlers
 * turn publisher states into Message, Progress and status rows that the view binds to.
 * SynchronizeContext must be set before StartAsync, because AddStatusItem uses it to move
 * collection changes onto the UI thread. After Cancel, the _canceled flag turns every handler into
 * a no-op, and _handledError lets the cloud-app error callback run at most once across the error,
 * cancel and stop paths.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Settings;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Deploy;
using ZalvaTro.Download;
using ZalvaTro.UtilWpf;
using ZALVATRO.ContentManagerShared.NetworkMonitor;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Signage;

using DeploymentMode = ZalvaTro.Deploy.DeploymentMode;

namespace ContentManager.UI.Deployment
{
	public class DeploymentDialogViewModel : ViewModelBase
	{
		#region Constructors

		public DeploymentDialogViewModel(
			IDataProviderHelper dataHelper,
			string deploymentId,
			Channel channel,
			DeploymentOptions options,
			MachineDeploymentType originalDeploymentType,
			DeploymentMode mode)
		{
			// A manifest name, when present, takes precedence over the channel name in the window
			// title.
			ChannelName = options.AppManifest?.Name ?? channel.Name;

			var downloadService = Signage.Settings.DownloadService;
			// The publisher gets a one-element array holding only the original deployment type.
			Publisher = new DeploymentPublisher(
				dataHelper,
				deploymentId,
				channel,
				downloadService,
				options,
				null,
				new[]
				{
					originalDeploymentType,
				},
				mode)
			{
				Builder = new DeploymentDataBuilder(dataHelper),
				ContentChecker = new UnsupportedContentChecker()
			};
			Publisher.Completed += Publisher_Completed;
			Publisher.DeploymentComplete += Publisher_DeploymentComplete;
			Publisher.Error += Publisher_Error;
			Publisher.FileTransferProgress += Publisher_FileTransferProgress;
			Publisher.ProblemProgress += Publisher_ProblemProgress;
			Publisher.ProblemsFound += Publisher_ProblemsFound;
			Publisher.Progress += Publisher_Progress;
			// The Cancel button goes through Close, which cancels first and then raises
			// CloseRequested with false.
			CancelCommand = new RelayCommand(Close);
		}

		#endregion


		#region Properties

		/// <summary>
		/// Synchronization context for thread-safe GUI operations. May be null.
		/// </summary>
		public ISynchronizeContext SynchronizeContext
		{
			get;
			set;
		}

		/// <summary>
		/// Publisher being used by this dialog.
		/// </summary>
		private DeploymentPublisher Publisher
		{
			get;
		}

		/// <summary>
		/// Name of channel being deployed.
		/// </summary>
		private string ChannelName
		{
			get;
		}

		/// <summary>
		/// Title associated with the deployment
		/// </summary>
		public string Title => $"Publishing '{ChannelName}' to Cloud";

		/// <summary>
		/// Status items added.
		/// </summary>
		public ObservableCollection<DeploymentStatusItemViewModel> StatusItems { get; } =
			new ObservableCollection<DeploymentStatusItemViewModel>();

		/// <summary>
		/// Message.
		/// </summary>
		private string _message;
		public string Message
		{
			get => _message;
			set => Set(ref _message, value);
		}

		/// <summary>
		/// Flag indicating if an error occurred.
		/// </summary>
		private bool _isError = false;
		public bool IsError
		{
			get => _isError;
			set => Set(ref _isError, value);
		}

		/// <summary>
		/// Flag indicating if any warnings occurred.
		/// </summary>
		private bool _hasWarnings = false;
		public bool HasWarnings
		{
			get => _hasWarnings;
			set => Set(ref _hasWarnings, value);
		}

		/// <summary>
		/// Indicates the progress of the operation in percent.
		/// </summary>
		private double _progress = 0;
		public double Progress
		{
			get => _progress;
			set => Set(ref _progress, value);
		}

		/// <summary>
		/// Command to close the window.
		/// </summary>
		public ICommand CancelCommand
		{
			get;
		}

		/// <summary>
		/// Name to display on the Cancel button.
		/// </summary>
		private string _cancelName = "Cancel";
		public string CancelName
		{
			get => _cancelName;
			set => Set(ref _cancelName, value);
		}

		/// <summary>
		/// Flag that indicates whether the Cancel button should be shown.
		/// </summary>
		private bool _cancelShown = false;
		public bool CancelShown
		{
			get => _cancelShown;
			set => Set(ref _cancelShown, value);
		}

		#endregion


		#region Events

		/// <summary>
		/// Raised once when the dialog should close.
		/// </summary>
		public event EventHandler<FieldEventArgs<bool>> CloseRequested;

		protected void OnCloseRequested(FieldEventArgs<bool> e)
		{
			CloseRequested?.Invoke(this, e);
		}

		public event EventHandler<FieldEventArgs<string>> Error;

		protected virtual void OnError(FieldEventArgs<string> e)
		{
			Error?.Invoke(this, e);
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Synchronously reports any error.
		/// </summary>
		private void OnError(Exception ex)
		{
			// The cloud-app callback runs before logging and before the Error event is raised. The
			// full exception goes only to the log, and the user sees generic text.
			HandleErrorOrCancel();
			Logging.Logger.Error("Deployment error.", ex);
			OnError(FieldEventArgs.Create("Unexpected error. See log for details."));
		}

		private void HandleErrorOrCancel()
		{
			// Stop(true), Cancel and OnError can all reach this method; the flag keeps the
			// callback to a single invocation.
			if (_handledError)
			{
				return;
			}
			if (Publisher.Mode == DeploymentMode.CloudApp)
			{
				Publisher.Options.CloudAppErrorCallback?.Invoke();
			}
			_handledError = true;
		}

		/// <summary>
		/// Starts deployment. This method returns immediately and performs deployment asynchronously.
		/// </summary>
		public async Task StartAsync()
		{
			// This throws before any work starts, since AddStatusItem dereferences
			// SynchronizeContext without a null check.
			if (SynchronizeContext == null)
			{
				throw new InvalidOperationException($"{nameof(SynchronizeContext)} must be set.");
			}
			// Deploy runs off the UI thread. Any exception it throws is caught and reported
			// through OnError, so the returned task completes normally instead of faulting.
			await Task.Run(() =>
				{
					try
					{
						RegistryTweaks.CheckForCustomDeploymentPath();
						Message = "Processing...";

						Publisher.Deploy();
					}
					catch (Exception ex)
					{
						OnError(ex);
					}
				}
			);
		}

		private bool _canceled = false;
		private bool _handledError = false;

		public void Cancel()
		{
			// Both the Cancel button (via Close) and the window's Closing event call this method,
			// so the guard makes the second call return at once.
			if (_canceled)
			{
				return;
			}
			_canceled = true;

			#region Cancelation

			Publisher.Cancel();

			HandleErrorOrCancel();
			Cleanup();

			#endregion
		}

		/// <summary>
		/// Clean up and close the dialog.
		/// </summary>
		private void Close()
		{
			Cancel();
			OnCloseRequested(FieldEventArgs.Create(false));
		}

		private void Publisher_Completed(object sender, EventArgs e)
		{
			if (_canceled)
			{
				return;
			}
		}

		private void Publisher_DeploymentComplete(object sender, DeploymentCompleteEventArgs e)
		{
			if (_canceled)
			{
				return;
			}
			// Only an error-free completion is shown as success; failures are reported through the
			// Error and ProblemsFound handlers.
			if (e.Error == null)
			{
				Stop(false);
			}
		}

		private void Publisher_Error(object sender, DeploymentErrorEventArgs e)
		{
			if (_canceled)
			{
				return;
			}
			// The row's detail text is the exception message, or null when the event carries no
			// exception.
			AddStatusItem(DeploymentStatusLevel.Error, e.Message, e.Error?.Message);

			// A recoverable error only adds a row and lets the deployment continue; only an error
			// that cannot continue stops it.
			if (!e.CanContinue)
			{
				Stop(true);
			}
		}

		private void Publisher_FileTransferProgress(object sender, DeploymentFileTransferProgressEventArgs e)
		{
			if (_canceled)
			{
				return;
			}

			// During Export, file-transfer progress fills the upper half of the bar. For example,
			// PercentComplete 40 gives 50 + 20 = 70, and 100 gives 100.
			if (Publisher.CurrentState == DeploymentState.Export)
			{
				Progress = ExportStartPercent + e.PercentComplete / 2;
			}
		}

		private void Publisher_ProblemProgress(object sender, DeploymentProblemProgressEventArgs e)
		{
			if (_canceled)
			{
				return;
			}
		}

		private void Publisher_ProblemsFound(object sender, DeploymentProblemsFoundEventArgs e)
		{
			if (_canceled)
			{
				return;
			}

			// A single severity applies to the whole batch: one fatal or intervention-required
			// flag marks every problem in it as an error.
			var level = e.FatalError || e.UserInterventionRequired ? DeploymentStatusLevel.Error : DeploymentStatusLevel.Warning;
			foreach (var problem in e.DeploymentProblems)
			{
				AddStatusItem(level, problem.Description, problem.SourceText);
			}

			if (e.FatalError || e.UserInterventionRequired)
			{
				Stop(true);
			}
		}
		/// <summary>
		/// The progress value at which export begins; Publisher_FileTransferProgress adds half of
		/// the transfer percentage to it.
		/// </summary>
		private const double ExportStartPercent = 50;

		private void Publisher_Progress(object sender, DeploymentProgressEventArgs e)
		{
			if (_canceled)
			{
				return;
			}

			// Progress milestones are 10 after channel checks, 25 when packaging has prepared
			// channels, 50 when export has prepared them, and then transfer-driven up to 100,
			// which Stop also sets.
			if (e.CurrentState == DeploymentState.ChannelCheck)
			{
				Message = "Performing system checks...";
			}
			else if (e.CurrentState == DeploymentState.ChannelCheckDone)
			{
				Progress = 10;
			}
			else if (e.CurrentState == DeploymentState.Package)
			{
				if (e.StatusEvent == DeploymentProgressEvent.ChannelsPrepared)
				{
					Progress = 25;
					// The "accessible" row is added only if no warning or error row exists yet.
					if (!HasWarnings)
					{
						AddStatusItem(DeploymentStatusLevel.Success, "Content is accessible", null);
					}
				}
				Message = "Packaging...";
			}
			else if (e.CurrentState == DeploymentState.Export)
			{
				if (e.StatusEvent == DeploymentProgressEvent.BeforePackageUpload)
				{
					Message = "Uploading...";
				}
				else if (e.StatusEvent == DeploymentProgressEvent.ChannelsPrepared)
				{
					Progress = ExportStartPercent;

					if (Publisher.Mode == DeploymentMode.CloudApp)
					{
						// A missing thumbnail file adds no row at all, and the control-types row
						// is added regardless.
						if (System.IO.File.Exists(Publisher.Options.CloudAppThumbnailPath))
						{
							AddStatusItem(DeploymentStatusLevel.Success, "Thumbnail image OK", null);
						}
						AddStatusItem(DeploymentStatusLevel.Success, "Control types are valid", null);
					}
				}
			}
		}

		/// <summary>
		/// Adds a new item to the <see cref="StatusItems"/> collection.
		/// </summary>
		/// <param name="level">Severity level.</param>
		/// <param name="message">Message to add.</param>
		/// <param name="fullMessage">Additional details.</param>
		private void AddStatusItem(DeploymentStatusLevel level, string message, string fullMessage = null)
		{
			// When called off the UI thread, the method re-invokes itself through the context and
			// returns, so the Add below always runs on the UI thread.
			if (SynchronizeContext.InvokeRequired)
			{
				SynchronizeContext.Invoke(new Action(() => AddStatusItem(level, message, fullMessage)), Array.Empty<object>());
				return;
			}
			StatusItems.Add(
				new DeploymentStatusItemViewModel
				{
					Level = level,
					Message = message,
					FullMessage = fullMessage,
				}
			);
			// HasWarnings becomes true for error rows as well as warning rows, and nothing resets
			// it.
			if (level == DeploymentStatusLevel.Error || level == DeploymentStatusLevel.Warning)
			{
				HasWarnings = true;
			}
		}

		/// <summary> 
		/// References successful or failed state of Deployment
		/// </summary>
		/// <param name="isError">
		/// receives value to indicate failure or success
		/// </param>		
		private void Stop(bool isError)
		{
			// Setting _handledError on success stops a later close or Cancel from firing the
			// cloud-app error callback.
			if (!isError)
			{
				_handledError = true;
				AddStatusItem(DeploymentStatusLevel.Finale, "Congratulations! Publish completed. You may now close this window.");

				// Continuable errors leave Error rows behind, so a successful publish can still
				// report "with errors".
				bool hasErrors = StatusItems.Any(i => i.Level == DeploymentStatusLevel.Error);
				Message = $"Your app has been successfully published{(hasErrors ? " with errors" : "")}.";
			}
			else
			{
				HandleErrorOrCancel();
				Message = "Your app has failed to publish with errors.";
			}

			// When finished or just errored, display the Close button.
			IsError = isError;
			Progress = 100;
			CancelName = "Close";
			CancelShown = true;
		}

		#endregion
	}
}
